// Stand-in for Unity's UI, events and event system, written for this build: buttons with their
// click events, texts, images, the event trigger's pointer entries and the event system: the UI
// objects under the pointer, and PointerDown and PointerUp to the event trigger pressed. Nothing
// is drawn; the driver (Host) presses buttons and moves the pointer.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        public void RemoveAllListeners() => listeners.Clear();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg)
        {
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem shared;
        EventTrigger pressed;
        /// <summary>The scene's event system (the last one enabled; one is made when the scene has none).</summary>
        public static EventSystem current
        {
            get
            {
                if (shared == null) shared = Host.Prefab("EventSystem").AddComponent<EventSystem>();
                return shared;
            }
        }
        void OnEnable() => shared = this;

        /// <summary>The active UI objects under a screen point, the last drawn first: each with an
        /// enabled Graphic (Image, Text) on a RectTransform under a Canvas whose rectangle on screen
        /// (its position the centre in pixels, sizeDelta by its scale) holds the point.</summary>
        static List<GameObject> Under(Vector2 p)
        {
            bool OnCanvas(Transform t) => t != null && (t.GetComponent<Canvas>() != null || OnCanvas(t.parent));
            return Host.AllSceneObjects().Where(g => g.activeInHierarchy && g.transform is RectTransform r
                && g.GetComponent<UI.Graphic>() is UI.Graphic graphic && graphic.enabled && OnCanvas(r)
                && Math.Abs(p.x - r.position.x) * 2 < r.sizeDelta.x * Math.Abs(r.lossyScale.x)
                && Math.Abs(p.y - r.position.y) * 2 < r.sizeDelta.y * Math.Abs(r.lossyScale.y)).Reverse().ToList();
        }

        public bool IsPointerOverGameObject(int pointerId) => Under(Input.mousePosition).Count > 0;
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) =>
            raycastResults.AddRange(Under(eventData.position).Select(g => new RaycastResult { gameObject = g }));

        /// <summary>The input module's work: a press over UI sends PointerDown to the nearest
        /// EventTrigger on the object under it or its parents, its release PointerUp to the same.</summary>
        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                pressed = null;
                for (Transform t = Under(Input.mousePosition).FirstOrDefault()?.transform; t != null && pressed == null; t = t.parent)
                    pressed = t.GetComponent<EventTrigger>();
                pressed?.Execute(EventTriggerType.PointerDown);
            }
            if (Input.GetMouseButtonUp(0) && pressed != null)
            {
                EventTrigger up = pressed;
                pressed = null;
                up.Execute(EventTriggerType.PointerUp);
            }
        }
    }

    public enum EventTriggerType { PointerDown, PointerUp }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }
        public List<Entry> triggers = new List<Entry>();

        internal void Execute(EventTriggerType type)
        {
            foreach (Entry e in triggers.ToArray())
                if (e.eventID == type) e.callback.Invoke(new PointerEventData(EventSystem.current));
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}
