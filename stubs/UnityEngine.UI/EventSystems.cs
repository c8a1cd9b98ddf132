// Stand-in for Unity UI's UnityEngine.EventSystems: UIBehaviour, EventSystem, event data and raycast results.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        // Called by the engine when the object's RectTransform changes size.
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem s_Current;

        public int pixelDragThreshold { get; set; } = 10;

        // The scene's EventSystem; a scene built without one gets a blank one, as the real scenes have it.
        public static EventSystem current
        {
            get
            {
                if (s_Current == null)
                    s_Current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return s_Current;
            }
        }

        void OnEnable()
        {
            if (s_Current == null) s_Current = this;
        }

        void OnDisable()
        {
            if (ReferenceEquals(s_Current, this)) s_Current = null;
        }
    }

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
        public BaseRaycaster module;
        public Vector2 screenPosition;
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}
