/*
 * On Start, sets the attached Text to Utils.LoadText for TID.
 */
using UnityEngine;
using UnityEngine.UI;

public class New_Text : MonoBehaviour
{
    [SerializeField] private string TID;
    private void Start()
    {
        GetComponent<Text>().text = Utils.LoadText(TID);
    }
}
