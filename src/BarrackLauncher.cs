/*
 * Keeps one warrior alive for a single slot of a barrack tower. init takes a warrior for the
 * current level from the pool, chooses waypoints that lead it around the tower to its stand-by
 * point, and hands both to WarriorProc. When that warrior dies, on_warrior_dead schedules a tween
 * tagged with m_tagActRegen. After the reload delay, that tween replays the tower's attack
 * animation and calls init again with the stored level, point and slot. set_stand_by_pos updates
 * the stored point for later respawns and redirects a living warrior, and OnDestroy ends both the
 * warrior and any pending respawn.
 */
using UnityEngine;
using DG.Tweening;

public class BarrackLauncher : MonoBehaviour
{	
	/// <summary>
	/// Stand-by point in battle-local space. Awake seeds it from this object's local position, init
	/// and set_stand_by_pos replace it, and every respawn reuses it.
	/// </summary>
	private	Vector3			m_vStandByPos;
	/// <summary>
	/// Reload time: the seconds between a warrior's death and its respawn.
	/// </summary>
	private	float			m_fDelay;
	private	BarrackTower	m_parentTower;

	[HideInInspector]
	public	GameObject		m_warrior;
	[HideInInspector]
	public bool				m_isSetWarrior;
	/// <summary>
	/// Tween id carried by the respawn call; set_speed rescales tweens with this id and OnDestroy
	/// kills them.
	/// </summary>
	private int				m_tagActRegen;
	private int				m_nLevel;
	private	int				m_idx;

	/// <summary>
	/// Horizontal shift of the left and right waypoints per slot, so slots 1 and 2 route 15 units
	/// to either side of slot 0; init indexes this with the slot, so only slots 0 to 2 are
	/// accepted.
	/// </summary>
	private int[] m_adjustPosX = new int[] { 0, -15, 15 };

    void Awake()
	{
		m_vStandByPos = transform.localPosition;

		m_tagActRegen = KgGameLogic.generate_tween_tag();
	}

	void OnDestroy()
	{
		if( null != m_warrior ) {
			// The warrior is reparented under the battle root in init rather than kept under this
			// object, so it has to be ended here or it would outlive its launcher.
			m_warrior.GetComponent<WarriorProc>().dead();
			m_warrior.GetComponent<WarriorProc>().release();
			m_warrior = null;
		}

		// Cancels a pending respawn so its callback cannot fire for a destroyed launcher.
		DOTween.Kill(m_tagActRegen);
	}
		
	public Agent get_tower()
	{
		return m_parentTower;
	}

	public void init(int _level, Vector3 _ptStandByPos, float _fReloadTime, BarrackTower _tower, int _idx, BarrackTower _prevBarrack=null)
	{
		m_parentTower = _tower;
		// The level picks the prefab name war1 to war6; a grade of 8, for example, still spawns
		// war6.
		m_nLevel = Mathf.Clamp(_level, 1, 6);
		m_idx = _idx;
		m_fDelay = _fReloadTime;
		m_vStandByPos = _ptStandByPos;

		string barrackName = string.Empty;
		barrackName = string.Format("war{0}", m_nLevel);
		m_warrior = PrefabPool.instance().pop_unit( barrackName , (int)KgUnit.eTowerType.eTYPE_BARRACK );
		Vector3 vCenter = KgGameLogic.instance().local_position(_tower.transform.position);
		Vector3 vBarrack = KgGameLogic.instance().local_position(transform.position);

		// Four waypoints around the tower centre: left (-90), right (+80), below (-50) and above
		// (+60). For example, centre (0,0) with slot 1 gives (-105,0), (65,0), (0,-50) and (0,60).
		Vector3[] vAdjacencyPoints = new Vector3[4] { new Vector3(vCenter.x - 90 + m_adjustPosX[_idx], vCenter.y, 0),
														new Vector3(vCenter.x + 80 + m_adjustPosX[_idx], vCenter.y, 0),
														new Vector3(vCenter.x, vCenter.y - 50, 0),
														new Vector3(vCenter.x, vCenter.y + 60, 0)};

		// Stays null when the stand-by point needs no detour, for instance a point neither above
		// the top waypoint nor right of the right one.
		Vector3[] pointsToStandPoint = null;
		// Above the top waypoint there are three cases. Right of the right waypoint, left-then-top
		// is compared with bottom-then-right by summed length and the shorter route is kept, with
		// ties going left-then-top. Left of the left waypoint, the route goes straight via the
		// left waypoint. In between, the left waypoint alone is compared with bottom-then-right.
		if (vAdjacencyPoints[3].y < _ptStandByPos.y)
		{
			if (vAdjacencyPoints[1].x < _ptStandByPos.x)
			{
				// Distances use Vector2, so z is ignored. Example: launcher at (0,-20) and
				// stand-by at (100,100) with the points above. Left-then-top is about
				// 106.9+120.9+107.7=335.5 and bottom-then-right is about 30+82.0+105.9=217.9, so
				// bottom-then-right wins.
				float distance1 = Vector2.Distance(vBarrack, vAdjacencyPoints[0]) + (Vector2.Distance(vAdjacencyPoints[0], vAdjacencyPoints[3])) + (Vector2.Distance(vAdjacencyPoints[3], _ptStandByPos));
				float distance2 = Vector2.Distance(vBarrack, vAdjacencyPoints[2]) + (Vector2.Distance(vAdjacencyPoints[2], vAdjacencyPoints[1])) + (Vector2.Distance(vAdjacencyPoints[1], _ptStandByPos));

				if (distance1 > distance2)
				{
					pointsToStandPoint = new Vector3[2] { vAdjacencyPoints[2], vAdjacencyPoints[1] };
				}
				else
				{
					pointsToStandPoint = new Vector3[2] { vAdjacencyPoints[0], vAdjacencyPoints[3] };
				}
			}
			else if (vAdjacencyPoints[0].x > _ptStandByPos.x)
			{
				pointsToStandPoint = new Vector3[1] { vAdjacencyPoints[0] };
			}
			else
			{
				float distance1 = Vector2.Distance(vBarrack, vAdjacencyPoints[0]) + (Vector2.Distance(vAdjacencyPoints[0], _ptStandByPos));
				float distance2 = Vector2.Distance(vBarrack, vAdjacencyPoints[2]) + (Vector2.Distance(vAdjacencyPoints[2], vAdjacencyPoints[1])) + (Vector2.Distance(vAdjacencyPoints[1], _ptStandByPos));

				if (distance1 > distance2)
				{
					pointsToStandPoint = new Vector3[2] { vAdjacencyPoints[2], vAdjacencyPoints[1] };
				}
				else
				{
					pointsToStandPoint = new Vector3[1] { vAdjacencyPoints[0]};
				}
			}
		}
		else if (vAdjacencyPoints[2].y > _ptStandByPos.y)
		{
			if (vAdjacencyPoints[1].x < _ptStandByPos.x)
			{
				pointsToStandPoint = new Vector3[1] { vAdjacencyPoints[2] };
			}			
		}
		else
		{
			// Level with the tower, a point right of the right waypoint compares left-then-top
			// with the bottom waypoint alone; other points get no detour.
			if (vAdjacencyPoints[1].x < _ptStandByPos.x)
			{
				float distance1 = Vector2.Distance(vBarrack, vAdjacencyPoints[0]) + (Vector2.Distance(vAdjacencyPoints[0], vAdjacencyPoints[3])) + (Vector2.Distance(vAdjacencyPoints[3], _ptStandByPos));
				float distance2 = Vector2.Distance(vBarrack, vAdjacencyPoints[2]) + (Vector2.Distance(vAdjacencyPoints[2], _ptStandByPos));

				if (distance1 > distance2)
				{
					pointsToStandPoint = new Vector3[1] { vAdjacencyPoints[2]};
				}
				else
				{
					pointsToStandPoint = new Vector3[2] { vAdjacencyPoints[0], vAdjacencyPoints[3] };
				}
			}			
		}
		
		// Passing false keeps the warrior's local transform values instead of preserving its world
		// pose.
		m_warrior.transform.SetParent(KgGameLogic.instance().m_rootBattle , false);
		WarriorProc warrior = m_warrior.GetComponent<WarriorProc>();

		// When replacing a previous barrack, the warrior also receives that barrack's warrior and
		// assigned target for the same slot, indexed by _idx directly.
		if (_prevBarrack)
		{
			warrior.init(this, m_vStandByPos, pointsToStandPoint, _idx + 2, barrackName, 0.0f, _prevBarrack.m_warriors[_idx], _prevBarrack.m_assignedTargets[_idx]);
		}
		else
		{
			warrior.init(this, m_vStandByPos, pointsToStandPoint, _idx + 2, barrackName, 0.0f);
		}
	}

	public void set_speed(float _speed)
	{
		// Delegates to Helper for every tween carrying this launcher's id, which includes a
		// pending respawn.
		Helper.tween_time_scale(m_tagActRegen, _speed, true);
	}

	public void on_warrior_dead()
	{
		// Clearing the reference first makes set_stand_by_pos and OnDestroy treat the slot as
		// empty while the respawn waits.
		m_warrior = null;

		// Runs on scaled time (false) and takes the game speed at scheduling as its own timeScale;
		// the id lets set_speed and OnDestroy reach it later.
		DOVirtual.DelayedCall(m_fDelay, delegate 
									  			{
													m_parentTower.m_skeletonUnit.state.SetAnimation(0, "attack", false);
													m_parentTower.m_skeletonUnit.state.AddAnimation(0, "attack", false, 0);
													m_parentTower.m_skeletonUnit.state.AddAnimation(0, "idle", true, 0);

													// Unity's overloaded equality makes a destroyed
													// launcher compare equal to null, so no warrior is
													// spawned for it.
													if( null != this ) {
														// No previous barrack is passed, so a respawned
														// warrior starts without inherited warrior or
														// target.
														init(m_nLevel, m_vStandByPos, m_fDelay, m_parentTower, m_idx);
													}
									  			}, false).SetId(m_tagActRegen).timeScale = KgGameLogic.get_game_speed();
	}    

    public void set_stand_by_pos(Vector3 _vNewPos)
    {
        // Stored even when no warrior exists, so the next respawn goes to the new point.
        m_vStandByPos = _vNewPos;
        if(null == m_warrior)
        {
            return;
        }		

        m_warrior.GetComponent<WarriorProc>().move_to_stand_by_pos(_vNewPos);
    }
}
