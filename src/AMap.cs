/*
 * Builds and queries a walk graph from point objects placed under a background's imgBG and
 * heroPath children, kept as a lazily created single instance. set_map_path must run first: it
 * numbers every point through its PathLink, stores the imgBG groups as point lists, and flattens
 * all points into scaled nodes whose links hold the linked points' numbers. The nearest-point
 * queries then match a position to a group point or a flat node, and reject it when the closer of
 * the lines through that point and its neighbours lies over 100 units away.
 */
using UnityEngine;



public class AMap : MonoBehaviour
{
	/// <summary>
	/// Holds every point under both roots in one flat array; an entry's index equals the m_index
	/// that set_map_path gave its PathLink, so _links index straight into this array.
	/// </summary>
	[HideInInspector] 
	public _PathNode[]	m_aHeroPath;	// 서브네비게이션용 Path 정점.
	/// <summary>
	/// Holds one entry per group under imgBG, with that group's point transforms in child order.
	/// </summary>
	[HideInInspector] 
	public _Path[]		m_aPath;		// 출입구 찾기용

	private static AMap s_instance = null;

	/// <summary>
	/// Builds a GameObject carrying this component the first time it is needed; OnDestroy clears
	/// the reference, so the next call builds a fresh instance with no paths.
	/// </summary>
	public static AMap instance()
	{
		if( null == s_instance)
		{
			GameObject g = new GameObject();
			g.name = "AMap";
			s_instance = g.AddComponent(typeof(AMap)) as AMap;
		}
		
		return s_instance;
	}

	void OnDestroy()
	{
		s_instance = null;
	}





	public _PathNode get_hero_point(int index)
	{
		return m_aHeroPath[index];
	}

	/// <summary>
	/// An index past the end falls back to the last group, e.g. 5 with 3 groups returns group 2's
	/// points.
	/// </summary>
	public Transform[] get_path_points(int index)
	{
		if( index >= m_aPath.Length )
		{
			return m_aPath[m_aPath.Length-1]._points;
		}

		return m_aPath[index]._points;
	}

	/// <summary>
	/// Returns 0 before set_map_path has run.
	/// </summary>
	public int max_path()
	{
		if(null == m_aPath)
		{
			return 0;
		}
		return m_aPath.Length;
	}

	public void set_map_path(Transform _rootBG)
	{
        //출입구
        Transform pathRoot = _rootBG.Find("imgBG");
        //경로
        Transform heroRoot = _rootBG.Find("heroPath");

        // idxPoint numbers points in one running sequence, imgBG groups first and then heroPath
        // groups; the fill loops below walk the same order, so m_aHeroPath[n] is the point
        // numbered n.
        int			idxPoint	= 0;
		int			totalCount	= 0;

		m_aPath	= new _Path[pathRoot.childCount];
		for( int i = 0; i < pathRoot.childCount; i++ )
		{
			Transform t			= pathRoot.GetChild(i);
			m_aPath[i]._points	= new Transform[t.childCount];
			for( int k = 0; k < t.childCount; k++ )
			{
				Transform trsPoint		= t.GetChild(k);		 
				PathLink	link	= trsPoint.GetComponent<PathLink>();
				link.m_index = idxPoint++;
				m_aPath[i]._points[k] = trsPoint;
			}
			totalCount += t.childCount;
		}


		Transform trsHero = heroRoot;
		for( int i = 0; i < trsHero.childCount; i++ )
		{
			Transform t	= trsHero.GetChild(i);
			for( int k = 0; k < t.childCount; k++ )
			{
				Transform trsPoint		= t.GetChild(k);
				PathLink	link	= trsPoint.GetComponent<PathLink>();
				link.m_index = idxPoint++;
			}
			totalCount += t.childCount;
		}
		m_aHeroPath = new _PathNode[totalCount];

		// Links are read only now because a PathLink's m_to may name a point that comes later in
		// the walk, and its index must already be assigned.
		int idx = 0;
		for( int i = 0; i < pathRoot.childCount; i++ )
		{
			Transform t	= pathRoot.GetChild(i);
			for( int k = 0; k < t.childCount; k++ )
			{
				Transform trsPoint		= t.GetChild(k);
                // Positions are scaled by 1.25; the queries scale group points the same way, so
                // positions passed to them must be in this scaled space.
                m_aHeroPath[idx]._point	= trsPoint.localPosition * 1.25f;
				PathLink	link	= trsPoint.GetComponent<PathLink>();
				m_aHeroPath[idx]._links= new int[link.m_to.Length];
				for( int a = 0; a < link.m_to.Length; a++ )
				{
					m_aHeroPath[idx]._links[a] = link.m_to[a].GetComponent<PathLink>().m_index;
				}
				idx++;
			}
		}



		for( int i = 0; i < trsHero.childCount; i++ )
		{
			Transform t	= trsHero.GetChild(i);
			for( int k = 0; k < t.childCount; k++ )
			{
				Transform trsPoint		= t.GetChild(k);
                m_aHeroPath[idx]._point	= trsPoint.localPosition * 1.25f;
				PathLink	link	= trsPoint.GetComponent<PathLink>();
				m_aHeroPath[idx]._links= new int[link.m_to.Length];
				for( int a = 0; a < link.m_to.Length; a++ )
				{
					m_aHeroPath[idx]._links[a] = link.m_to[a].GetComponent<PathLink>().m_index;
				}
				idx++;
			}
		}
    }


    //////////////////////////////////////////////////////////////////////////
    public Vector2 get_intersect_point( Vector2 vA, Vector2 vB, Vector2 vO)
    {
        // Returns the foot of the perpendicular from vO onto the infinite line through vA and vB;
        // the result is not clamped to the segment.
        float fMa = vB.x - vA.x;
        float fMb = vB.y - vA.y;

        // Vertical and horizontal lines are handled apart because their slope or the perpendicular
        // slope would divide by zero.
        if (0.0f == fMa)
        {
            return new Vector2(vA.x, vO.y);
        }
        if (0.0f == fMb)
        {
            return new Vector2(vO.x, vA.y);
        }

        float fA = fMb / fMa;
        float fB = -fMa / fMb;

        //fAx+C;
        float fC = vA.y - fA*vA.x;
        //fBx+d;
        float fD = vO.y - fB*vO.x;

        // Solves fA*x+fC = fB*x+fD; e.g. A(0,0), B(2,2), O(0,2) gives fA=1, fB=-1, fC=0, fD=2, so
        // x=1 and the result is (1,1).
        float x = (fC-fD)/(fB-fA);
        return new Vector2(x, fA*x+fC);
    }

    public int get_available_path( Vector3 pos, ref int idxGroup )
    {
        // Finds the nearest point over all groups, then measures pos to the lines through that
        // point and its previous and next point in the same group.
        float		fDist	= 1000000.0f;

        idxGroup = -1;
        int idx = -1;
        int count = max_path();
        for (int j = 0; j < count; j++)
        {
            for (int i = 0; i < m_aPath[j]._points.Length; i++)
            {
                float fD = Vector2.Distance(pos, m_aPath[j]._points[i].localPosition * 1.25f);
                if (fDist > fD)
                {
                    fDist = fD;
                    idxGroup = j;
                    idx = i;
                }
            }
        }

        float fDistPrev = fDist;
        if (idx > 0)
        {
            fDistPrev = Vector2.Distance(pos, get_intersect_point(m_aPath[idxGroup]._points[idx].localPosition*1.25f, m_aPath[idxGroup]._points[idx - 1].localPosition*1.25f, pos));
        }

        float fDistNext = fDist;
        if (m_aPath[idxGroup]._points.Length - 1 > idx)
        {
            fDistNext = Vector2.Distance(pos, get_intersect_point(m_aPath[idxGroup]._points[idx].localPosition*1.25f, m_aPath[idxGroup]._points[idx + 1].localPosition*1.25f, pos));
        }

        // Keeps the smaller line distance; at either end of a group only one neighbour exists, and
        // the missing side stays at the direct point distance.
        fDist = fDistPrev;

        if( fDistPrev > fDistNext )
        {
            fDist = fDistNext;
        }

		// Beyond 100 units the position counts as off the paths; otherwise idxGroup holds the
		// group and the return value is the index inside it.
		if( fDist > 100.0f ) //비정상 연결.
        {
            return -1;
        }

        return idx;
    }


    public int get_available_hero_path(Vector3 pos, bool _far = false)
    {
        if( null == m_aHeroPath )
        {
            return -1;
        }

        // Runs the same search over the flat node array, but here the neighbours are the adjacent
        // array entries, which at a group boundary belong to another group. With _far set the
        // 100-unit limit is skipped, so the nearest node is always accepted once the array exists.
        int idx = -1;
        float fDist = 1000000.0f;
        int count = m_aHeroPath.Length;
        for (int i = 0; i < count; i++)
        {
            float fD = Vector2.Distance(pos, m_aHeroPath[i]._point);
            if (fDist > fD)
            {
                fDist = fD;
                idx = i;
            }
        }

        float fDistPrev = fDist;
        if (idx > 0)
        {
            fDistPrev = Vector2.Distance(pos, get_intersect_point(m_aHeroPath[idx]._point, m_aHeroPath[idx - 1]._point, pos));
        }

        float fDistNext = fDist;
        if (count - 1 > idx)
        {
            fDistNext = Vector2.Distance(pos, get_intersect_point(m_aHeroPath[idx]._point, m_aHeroPath[idx + 1]._point, pos));
        }

        fDist = fDistPrev;

        if (fDistPrev > fDistNext)
        {
            fDist = fDistNext;
        }

        if (false == _far && fDist > 100.0f) //비정상 연결.
        {
            idx = -1;
        }

        return idx;
    }
}
