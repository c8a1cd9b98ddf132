/*
 * In Awake, copies the configured sorting layer name and order onto this object's TrailRenderer,
 * if one is attached.
 */
using UnityEngine;

public class TrailRendererLayer : MonoBehaviour {
	public string m_sortingLayer = "Default";
	public int m_sortingOrder = 1;

    void Awake() {
        TrailRenderer _trailRenderers = GetComponent<TrailRenderer>();

        if (_trailRenderers) {
            _trailRenderers.sortingLayerName = m_sortingLayer;
            _trailRenderers.sortingOrder = m_sortingOrder;
        }
    }
}
