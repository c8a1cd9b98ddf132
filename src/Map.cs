/*
 * AStarNode links nodes through _prev for path search; PathLink stores an index and linked
 * destination transforms.
 */
using UnityEngine;

public class AStarNode
{
    public _PathNode    _node;
    public Vector3      _pos;
	public int 	        _index;
	public float 		_f;
	public float 		_g;
	public float 		_h;

    public _AStarState  _state;

	public AStarNode 	_prev;
}

public class PathLink : MonoBehaviour
{
    public Transform[]     m_to;
    public int      m_index;
}
