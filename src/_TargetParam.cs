/*
 * Holds target-selection filters (types, counts, fly, ground, move and side flags, fRx values,
 * named parameters) alongside current targets and positions.
 */
using System.Collections.Generic;
using UnityEngine;

public struct _TargetParam{
	public string id;
	public string[] type;
	public int[] nCount;
	public bool isFly;
	public bool isGround;
	public bool isMove;
	public bool isKeepTarget;
	public bool mySide;
	public float[] fRx;
	public string key;
	
	public Dictionary<string, string[]> param;
	
	public List<Agent> curTarget;
	public List<Vector3> curPos;
	
	/// <summary>
	/// Clears only the current targets and positions; the filter fields keep their values.
	/// </summary>
	public void init(){
		curTarget = null;
		curPos = null;
		
	}
	
}
