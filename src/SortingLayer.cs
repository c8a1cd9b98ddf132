/*
 * Applies one sorting layer name and a sequence of sorting orders to the listed mesh renderers.
 */
using UnityEngine; 

public class SortingLayer : MonoBehaviour {

    public MeshRenderer[] m_meshRenderers;

    public void set_layer(string _layer) {
        for (int i = 0; i < m_meshRenderers.Length; ++i) {
			m_meshRenderers[i].sortingLayerName = _layer;
		}
	}
	
	public void set_order(int _order) {
		for(int i = 0; i < m_meshRenderers.Length; ++i) {
			// The orders are consecutive, so with _order 5 and three renderers the orders are 5, 6
			// and 7.
			m_meshRenderers[i].sortingOrder = _order+i;
		}
	}
}
