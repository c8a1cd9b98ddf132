/*
 * Searches the flat node graph of AMap for a route between two positions with A*, using
 * straight-line distances for both step cost and estimate. Each search first matches both
 * positions to their nearest nodes and adds them as extra start and target nodes, then repeatedly
 * expands the cheapest open node until the target is taken. find_path returns the target node,
 * whose _prev chain leads back to the start, and get_path turns that chain into positions. init
 * must be called once the map is set.
 */
using UnityEngine;
using System.Collections.Generic;



public class AStar : MonoBehaviour {

	/// <summary>
	/// Slots 0 to m_maxPoint-1 mirror AMap hero nodes by index, slot m_maxPoint holds the target
	/// and m_maxPoint+1 the start; nodes are created lazily and reused across searches.
	/// </summary>
	private AStarNode[] m_pool;
	
	/// <summary>
	/// The open list is kept sorted by descending _f, so the cheapest node is always taken from the
	/// end.
	/// </summary>
	private List<AStarNode>	m_open	= null;
	private List<AStarNode> m_close	= null;

	private Vector3 m_target;
	private int		m_maxPoint;



	public void init()
	{
		// Reads the hero node count, so it must run after AMap.set_map_path, and again after a map
		// reload to resize the pool.
		m_maxPoint	= AMap.instance().m_aHeroPath.Length;

		m_pool = new AStarNode[m_maxPoint + 2];
	}

    public AStarNode find_path(Vector3 _start, Vector3 _target, bool _far = false)
	{
		//출발점이랑 목표점이 같은 곳에 찍었으면 pass
		if( _start == _target )
		{
			return null;
		}

		m_open	= new List<AStarNode>();
		m_close = new List<AStarNode>();

		m_target = _target;

		// The target always sits in the slot right after the real nodes.
		int idxTarget = m_maxPoint;	// target index

		AStarNode node;
		AStarNode result = null;

		node = set_end_point(_start, _target, _far);
        if (node == null)
        {
            return null;
        }

        node._g = 0;
		node._h = Vector2.Distance(_start, m_target);
		node._f = node._h;

		node._state = _AStarState.Open;
		node._prev = null;

		while( node != null )
		{
			result = node;

			if( node._index == idxTarget )
			{
				return result;
			}

			spread_node(node);

			// Emptiness is checked after expanding, so null here means the target cannot be
			// reached from the start.
			if( m_open.Count == 0 )
			{
				m_close.Clear();
				return null;
			}

			node._state = _AStarState.Close;
			m_close.Add(node);

			// The last entry has the lowest _f because of the descending sort.
			node = m_open[m_open.Count-1];
			m_open.Remove(node);
		}
		m_open.Clear();
		m_close.Clear();

		return node;
	}

	public void print_path(AStarNode _node)
	{
	}

	public Vector3[] get_path(AStarNode _node)
	{
        //result
        int cnt = 0;
		// Walks the _prev chain twice, first to count and then to fill from the back, so entry 0
		// is the start position and the last entry the target position, with scaled map nodes
		// between.
		AStarNode cur = _node;
		while (cur != null)
		{
			cnt++;
			cur = cur._prev;
		}

		Vector3[] _path = new Vector3[cnt];

		int idx = cnt - 1;
		while( _node != null )
		{
			_path[idx]	= _node._pos;

			idx--;

			_node = _node._prev;
		}

		return _path;
	}

	private AStarNode set_end_point(Vector3 _start, Vector3 _target, bool _far = false)
	{
		// Resets the state of reused real nodes; their _g and _prev are overwritten once a node is
		// reached again.
		for( int i = 0; i < m_maxPoint; i++ )
		{
			if( null != m_pool[i] )
			{
				m_pool[i]._state = _AStarState.Pool;
			}
		}

		int idxTarget = AMap.instance().get_available_hero_path( _target, _far );
		if( -1 == idxTarget)
		{
			return null;
		}

		m_pool[m_maxPoint]		= new AStarNode();
		m_pool[m_maxPoint]._node	= AMap.instance().get_hero_point(idxTarget);
		m_pool[m_maxPoint]._pos		= _target;
		m_pool[m_maxPoint]._index	= m_maxPoint;
		m_pool[m_maxPoint]._state	= _AStarState.Pool;

		// m_targetLink lists every real node allowed to step onto the target: the nearest node's
		// own links plus the nearest node itself.
		m_targetLink.Clear();

		// start(target) point와 연결 점 저장.
		for( int i = 0; i < m_pool[m_maxPoint]._node._links.Length; i++ )
		{
			m_targetLink.Add(m_pool[m_maxPoint]._node._links[i], m_maxPoint);
		}


		// target과 가장 가까운 path 점도 target과 연결 정보에 추가
		m_targetLink.Add(idxTarget, m_maxPoint);


		// target point & target link
        // start(target) point와 연결 점 넣어줘야 한다.
        int idxStart = m_maxPoint + 1;
		int idxPoint = AMap.instance().get_available_hero_path( _start, _far );
		if( -1 == idxPoint)
		{
			return null;
		}
		// The start node copies its nearest node and adds one link back to that node, so the
		// search can leave through it or its neighbours without changing the shared map data.
		m_pool[idxStart]	= new AStarNode();
		_PathNode pathNode = AMap.instance().get_hero_point(idxPoint);
		m_pool[idxStart]._node = new _PathNode();
		m_pool[idxStart]._node._point = pathNode._point;
		m_pool[idxStart]._node._links = new int[pathNode._links.Length + 1];
		for (int i = 0; i < pathNode._links.Length; i++)
		{
			m_pool[idxStart]._node._links[i] = pathNode._links[i];
		}
		m_pool[idxStart]._node._links[pathNode._links.Length] = idxPoint;
		m_pool[idxStart]._pos		= _start;
		m_pool[idxStart]._index		= idxStart;
        //시작지점은 OPEN된 것 으로 친다.
        m_pool[idxStart]._state		= _AStarState.Open;

		return m_pool[idxStart];
	}

	private Dictionary<int, int> m_targetLink = new Dictionary<int, int>();

	/// <summary>
	/// A negative index yields null; real nodes take their position from the map, while the two end
	/// slots already exist from set_end_point and are returned as built.
	/// </summary>
	private AStarNode get_node(int _index)
	{
        if (_index < 0)
        {
            return null;
        }

		if( null == m_pool[_index] )
		{
			m_pool[_index]			= new AStarNode();
			m_pool[_index]._node	= AMap.instance().get_hero_point(_index);
			if( _index < m_maxPoint )
			{
				m_pool[_index]._pos		= m_pool[_index]._node._point;
			}
			m_pool[_index]._index	= _index;
		}

		return m_pool[_index];
	}

	private void spread_node(AStarNode node)
	{
		for( int i = 0; i < node._node._links.Length; i++)
		{
			spread_sub(node, node._node._links[i]);
		}

		// Real nodes reach the target only through m_targetLink, since map links never name the
		// target slot.
		if( true == m_targetLink.ContainsKey(node._index) )
		{
			spread_sub(node, m_maxPoint);
		}
	}

	private void spread_sub(AStarNode _prev, int _index)
	{
        if( _prev == null )
        {
            return;
        }
        
		AStarNode aNode = get_node(_index);
        if( null == aNode )
        {
            return;
        }

        // 이전 거리 추가.
        float fLength = _prev._g + Vector2.Distance(_prev._pos, aNode._pos);

		// A cheaper route rewires _prev and _g; a closed node is updated this way but is not put
		// back on the open list.
		if( aNode._state == _AStarState.Open || aNode._state == _AStarState.Close )
		{
            //연결 되었거나, 닫힌 상태일때.
            //비용 비교.
            if ( aNode._g > fLength )
			{
                //연결 노드를 바꿔준다.
				aNode._g	= fLength;
				aNode._f	= aNode._h + aNode._g;
				aNode._prev	= _prev;

				if( aNode._state == _AStarState.Open )
				{
					m_open.Sort( delegate(AStarNode a, AStarNode b)
					                      {
						if(a._f > b._f)
						{
							return -1;
						}
						else if(a._f < b._f)
						{
							return 1;
						}
						else
						{
							return 0;
						}
					});
				}
			}
		}
		else
		{

			aNode._prev	= _prev;
			aNode._g	= fLength;
			aNode._h	= Vector2.Distance(aNode._pos, m_target);
			aNode._f	= fLength + aNode._h;
			aNode._state= _AStarState.Open;

			m_open.Add(aNode);
			m_open.Sort(delegate(AStarNode a, AStarNode b)
						{
							if(a._f > b._f)
							{
								return -1;
							}
							else if(a._f < b._f)
							{
								return 1;
							}
							else
							{
								return 0;
							}
						});
		}
	}


}
