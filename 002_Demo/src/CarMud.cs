/*
 * Triggers MudCarManager's car shake once, when the local height first drops below 2.5.
 */
using UnityEngine;

public class CarMud : MonoBehaviour {
    bool shake;
    void Update()
    {
        if(!shake &&transform.localPosition.y<2.5f)
        {
            MudCarManager.Instance.CarShake();
            shake = true;
        }
    }
}
