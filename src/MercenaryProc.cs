using System.Collections;
using UnityEngine;

/// <summary>
/// A mercenary summoned onto the map from its slot (side 0). It fights like a soldier around the
/// point it was called to, with the growth of its level in the hero room, and leaves (falls) when
/// its life time is up.
/// </summary>
public class MercenaryProc : WarriorProc
{
	/// <summary>
	/// Stands at _vStandByPos from the start; _lifeTime is how many seconds of game time it stays
	/// (0 or less: until it is killed).
	/// </summary>
	public void init(BarrackLauncher _launcher, Vector3 _vStandByPos, Vector3[] _points, int _posIndex, string _strKey, float _lifeTime)
	{
		_vStandByPos.z = transform.localPosition.z;
		transform.localPosition = _vStandByPos;

		base.init(_launcher, _vStandByPos, _points, _posIndex, _strKey, 0.0f);
		m_unitType = E_UNIT_TYPE.MERCENARY;

		if (_lifeTime > 0.0f)
		{
			StartCoroutine(co_life_time(_lifeTime));
		}
	}

	public override void init_data(string strKey, bool _simulate = false)
	{
		// Mercenary levels start at 1 in the hero room; growth counts from 0, as the room shows it.
		m_nGrowthLevel = 0;
		int idx;
		if (strKey.StartsWith("mer") && int.TryParse(strKey.Substring(3), out idx))
		{
			UnitUserData userData = DataManager.instance().get_unit_user_data(idx, "Mercenary");
			if (null != userData && userData.gLv > 1)
			{
				m_nGrowthLevel = userData.gLv - 1;
			}
		}

		base.init_data(strKey, _simulate);
		add_body_growth();
	}

	private IEnumerator co_life_time(float _lifeTime)
	{
		// Counted in game time, so it runs out even while the mercenary is stunned.
		yield return StartCoroutine(co_wait_for_time(_lifeTime, true));

		if (false == is_dead())
		{
			dead();
		}
	}
}
