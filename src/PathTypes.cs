// Map path records: exit paths, the hero path graph and A* node states (AMap, AStar, Map).
using UnityEngine;

/// One exit path: its points in walking order.
public struct _Path
{
	public Transform[] _points;
}

/// One point of the hero path graph and the indices of the points it links to.
public struct _PathNode
{
	public Vector3 _point;
	public int[] _links;
}

/// Pool is the default: a node not yet reached in the current search.
public enum _AStarState
{
	Pool,
	Open,
	Close,
}
