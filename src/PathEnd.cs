/*
 * Component that only stores three public integers, m_id, m_dx and m_dy, with no behaviour.
 */
using UnityEngine;

public class PathEnd : MonoBehaviour {

    public int m_id;
    public int m_dx;
    public int m_dy;

    
}
