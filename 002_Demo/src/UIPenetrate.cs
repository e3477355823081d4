/*
 * Lets other code ask, through a singleton set in Awake, whether a screen position is over
 * anything the current EventSystem can hit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIPenetrate : MonoBehaviour
{
    private static UIPenetrate instance;
    public static UIPenetrate Instance
    {
        get { return instance; }
    }
    private void Awake()
    {
        instance = this;
    }
    public bool IsPointerOverUIObject(Vector2 screenPosition)
    {
        PointerEventData eventData = new PointerEventData(EventSystem.current);
        eventData.position = new Vector2(screenPosition.x, screenPosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        // A hit from any registered raycaster counts, not only UI elements.
        return results.Count > 0;
    }
}
