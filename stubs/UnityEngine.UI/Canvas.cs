// Stand-in for Unity UI: Canvas, ICanvasRaycastFilter, RectTransformUtility (UnityEngine) and CanvasScaler, GraphicRaycaster (UnityEngine.UI).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    public sealed class RectTransformUtility
    {
        // The point where the screen ray hits the rect's plane. With no camera (an overlay canvas)
        // screen pixels are world units; with one, the orthographic camera maps them.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            Vector3 p = cam == null ? new Vector3(screenPoint.x, screenPoint.y, 0f)
                                    : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
            worldPoint = new Vector3(p.x, p.y, rect.position.z);
            return true;
        }

        internal static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 world;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out world)) return false;
            Vector3 local = rect.InverseTransformPoint(world);
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        [SerializeField] ScreenMatchMode m_ScreenMatchMode;

        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        // Hits every active, enabled Graphic under this canvas whose rect holds the point
        // and whose filters (ICanvasRaycastFilter on it or its parents) accept it; topmost first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic g = graphics[i];
                if (!g.isActiveAndEnabled) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, null)) continue;
                if (!PassesFilters(g.transform, eventData.position)) continue;
                resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, module = this, screenPosition = eventData.position });
            }
        }

        bool PassesFilters(Transform t, Vector2 position)
        {
            for (; t != null; t = t.parent)
            {
                foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
                {
                    ICanvasRaycastFilter filter = mb as ICanvasRaycastFilter;
                    if (filter != null && mb.isActiveAndEnabled && !filter.IsRaycastLocationValid(position, null)) return false;
                }
                if (t == transform) break;
            }
            return true;
        }
    }
}
