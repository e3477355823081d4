/*
 * Turns a short tap on a scene object into opening that object's panel. The press position is
 * stored when the button goes down. On release, if the pointer is not over UI and has moved at
 * most 3 pixels, a ray is cast into layer 10 and the result is routed by the hit object's name
 * prefix.
 */
using UnityEngine;
using DG.Tweening;

public class MouseDownManager : MonoBehaviour
{
    Vector3 mousePos = Vector3.zero;

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            mousePos = Input.mousePosition;
        }
        if(Input.GetMouseButtonUp(0))
        {
            if (UIPenetrate.Instance.IsPointerOverUIObject(Input.mousePosition) == false)
            {
                // A release more than 3 screen pixels from the press point is ignored, so only
                // taps open anything.
                if (Vector3.Distance(mousePos, Input.mousePosition) > 3f)
                {
                    return;
                }
                RaycastHit hit;
                // The mask 1 << 10 selects layer 10 only, and the ray reaches at most 1000 units.
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000, 1 << 10))
                {
                    string goName = hit.collider.gameObject.name;
                    if (goName.StartsWith("reception"))
                    {
                        OpenReception();
                    }
                    else if (goName.StartsWith("dressing"))
                    {
                        OpenDressing(false);
                    }
                    else if (goName.StartsWith("femaleDressing"))
                    {
                        OpenDressing(true);
                    }
                    else if (goName.StartsWith("parking"))
                    {
                        OpenParking();
                    } else if (goName.StartsWith("equipment"))
                    {
                        // Names are expected in the form equipment_2, which gives index 2. The
                        // text after the first underscore must parse as an integer.
                        string[] parts = goName.Split('_');
                        int index = int.Parse(parts[1]);
                        OpenEquipment(index);
                    }
                }
            }
        }
    }

    private void OpenReception()
    {
        ReceptionManager.Instance.OpenReception();
    }

    private void OpenDressing(bool female)
    {
        DressingManager.Instance.OpenDressing(female);
    }

    private void OpenParking()
    {
        ParkingManager.Instance.OpenParking();
    }

    private void OpenEquipment(int index)
    {
        EquipmentManager.Instance.OpenEquipment(index);
    }
}
