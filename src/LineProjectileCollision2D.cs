using UnityEngine;

/// <summary>
/// The magic tower's beam: a line whose width grows each time the beam deals its damage again.
/// </summary>
public class LineProjectileCollision2D : MonoBehaviour
{
    public float m_widthStep = 0.5f;

    public void inc_width()
    {
        LineRenderer line = GetComponent<LineRenderer>();
        line.startWidth += m_widthStep;
        line.endWidth += m_widthStep;
    }
}
