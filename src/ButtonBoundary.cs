/*
 * Plain holder for a min and a max corner, both starting at zero.
 */
using UnityEngine;

public class ButtonBoundary
{
    public Vector2 min = Vector2.zero;
    public Vector2 max = Vector2.zero;
}
