/*
 * Limits UI raycast hits on this element to the shape of its 2D collider: the screen point is
 * projected onto the rect's plane, and a hit counts only if that point lies inside the collider.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Collider2D))]
public class Collider2DRaycastFilter : MonoBehaviour, ICanvasRaycastFilter {

	private Collider2D myCollider = null;
	private RectTransform rectTransform = null;


	private void Awake()
	{
		this.myCollider   = GetComponent<Collider2D>();
		this.rectTransform = GetComponent<RectTransform>();
	}

	public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
	{
		Vector3 worldPoint = Vector3.zero;
		bool isInside = RectTransformUtility.ScreenPointToWorldPointInRectangle(this.rectTransform, screenPos, eventCamera, out worldPoint);
		if(isInside)
		{
			isInside = this.myCollider.OverlapPoint(worldPoint);
		}

		return isInside;
	}
}
