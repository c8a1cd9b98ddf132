/*
 * A LineRenderer beam whose start follows this object every frame. Its end tracks the target, a 2D
 * raycast hit, or a point 5000 units out. init resets the width and inc_width thickens it in
 * steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Draws a line from this object to the target, or along transform.right when there is none.
/// </summary>
public class BltLaser : MonoBehaviour
{
    public Agent    m_target;

    private LineRenderer    m_lineRenderer;

    public float            m_width = 20f;
    public float            m_incWidth = 4f;
    private float           m_curWidth = 20f;

    private void Awake() 
    {
        m_lineRenderer = GetComponent<LineRenderer>();
    }

    private void Update() 
    {
        m_lineRenderer.SetPosition(0, transform.position);

        if (m_target)
        {
            m_lineRenderer.SetPosition(1, m_target.transform.position);
        } 
        else 
        {
            // There is no layer mask, so the first collider of any layer along transform.right
            // stops the beam.
            RaycastHit2D rayHit2d = Physics2D.Raycast(transform.position, transform.right);
            if (rayHit2d && rayHit2d.collider)
            {
                m_lineRenderer.SetPosition(1, rayHit2d.point);
            }
            else
            {
                m_lineRenderer.SetPosition(1, transform.position + transform.right * 5000);
            }
        }
    }

    private void OnEnable() 
    {
    }

    /// <summary>
    /// Resets the width to m_width, so later inc_width calls start again from the base: with the
    /// defaults, 20, then 24, then 28.
    /// </summary>
    public void init(Agent _target)
    {
        m_target = _target;
        m_lineRenderer.startWidth = m_width;
        m_lineRenderer.endWidth = m_width;
        m_curWidth = m_width;
    }

    public void inc_width()
    {
        m_curWidth += m_incWidth;
        m_lineRenderer.startWidth = m_curWidth;
        m_lineRenderer.endWidth = m_curWidth;
    }

    private IEnumerator co_enbale() 
    {
        // Swaps the start and end colour gradient every second, with red and white trading ends,
        // until the game is over or the component is disabled.
        while (!KgGameLogic.s_isGameOver && isActiveAndEnabled)
        {
            m_lineRenderer.DOColor(new Color2(Color.white, Color.red), new Color2(Color.red, Color.white), 1f);
            yield return StartCoroutine(KgGameLogic.co_wait_for_time(1f));
            m_lineRenderer.DOColor(new Color2(Color.red, Color.white), new Color2(Color.white, Color.red), 1f);
            yield return StartCoroutine(KgGameLogic.co_wait_for_time(1f));
        }
    }
}
