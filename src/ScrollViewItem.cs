/*
 * Per-item data: an index defaulting to -1 and a count kept as an ObscuredInt.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class ScrollViewItem : MonoBehaviour
{
    public int m_index = -1;
    public ObscuredInt m_count = 0;
}
