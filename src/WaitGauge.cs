/*
 * Spins the bar about Z forever at one full turn per second, each turn adding onto the last.
 */
using UnityEngine;
using DG.Tweening;

public class WaitGauge : MonoBehaviour
{
    public Transform m_bar;
    void Start()
    {

        m_bar.DORotate(new Vector3(0, 0, 360), 1, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental);
    }
}
