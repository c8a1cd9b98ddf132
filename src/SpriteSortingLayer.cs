/*
 * Puts every listed sprite renderer on one sorting layer and gives them consecutive sorting orders
 * in array order.
 */
using UnityEngine;

public class SpriteSortingLayer : MonoBehaviour
{
    public SpriteRenderer[] m_spriteRenderers;

    public void set_layer(string _layer)
    {
        for (int i = 0; i < m_spriteRenderers.Length; i++)
        {
            m_spriteRenderers[i].sortingLayerName = _layer;
        }
    }

    public void set_order(int _order)
    {
        for (int i = 0; i < m_spriteRenderers.Length; i++)
        {
            // Each renderer draws above the one before it, so a base of 10 gives 10, 11, 12.
            m_spriteRenderers[i].sortingOrder = _order + i;
        }
    }
}
