using UnityEngine;

/// <summary>
/// A muzzle on a unit: fires the skill's projectile from where it stands. The skill's weapon picks
/// the projectile (Arrow, Bomb or Magic, pooled by the tower grade) and its launcher the flight; the
/// projectile hits back through its parent, the Agent that owns this launcher. A skill with no
/// known weapon hits its target at once.
/// </summary>
public class Launcher : MonoBehaviour
{
	[HideInInspector] public KgUnit m_bullet;	//<! 마지막으로 발사한 발사체

	private int m_nGrade = 1;
	private Agent m_parent;

	/// <summary>
	/// A falling magic object starts this far above the point it lands on.
	/// </summary>
	private const float c_fFallHeight = 300.0f;

	public void init(int _grade)
	{
		m_nGrade = _grade;
		m_parent = GetComponentInParent<Agent>();
	}

	/// <summary>
	/// Fires at the target; arrows, bombs and magic balls lead it themselves. _pos is the aim point
	/// for shots that need one (gun shots, death rays, falls).
	/// </summary>
	public void fire(Agent _target, ref _AgentSkill _skill, Vector3 _pos, int _posIndex = 0)
	{
		launch(_target, ref _skill, _pos, _posIndex, true);
	}

	/// <summary>
	/// Fires at a fixed point (a bomb lands on _pos, not on the target). _posIndex is the facing the
	/// shot leaves from, which shapes a bomb's arc.
	/// </summary>
	public void fire_pos(Agent _target, ref _AgentSkill _skill, Vector3 _pos, int _posIndex)
	{
		launch(_target, ref _skill, _pos, _posIndex, false);
	}

	private void launch(Agent _target, ref _AgentSkill _skill, Vector3 _pos, int _posIndex, bool _atTarget)
	{
		if (null == m_parent)
		{
			m_parent = GetComponentInParent<Agent>();
		}

		// The bullet names the hit func, and the hit code looks it up, so it is never left null.
		if (null == _skill.bullet)
		{
			_skill.bullet = string.Empty;
		}

		Vector3 vFrom = KgGameLogic.instance().local_position(transform.position);
		string strLauncher = (null == _skill.launcher) ? string.Empty : _skill.launcher;

		if ("Arrow" == _skill.weapon)
		{
			BltArrow arrow = pop_bullet("blt_arrow_", m_nGrade).GetComponent<BltArrow>();
			arrow.m_parent = m_parent;
			m_bullet = arrow;

			if ("gun_shot" == strLauncher)
			{
				arrow.fire_gun_shot(ref _skill, _target, vFrom, _pos);
			}
			else if ("big_shot" == strLauncher)
			{
				arrow.fire_big_shot(ref _skill, _target, vFrom, _pos);
			}
			else if ("arch" == strLauncher)
			{
				arrow.fire_arch(ref _skill, _target, vFrom, _pos);
			}
			else
			{
				arrow.fire(ref _skill, _target, vFrom, _pos);
			}
		}
		else if ("Bomb" == _skill.weapon)
		{
			// The grade 5 cannon shoots the grade 3 bomb and the grade 6 cannon the grade 5 one,
			// the bombs the stage pools for them.
			int nBomb = m_nGrade;
			if (nBomb >= 6)
			{
				nBomb = 5;
			}
			else if (nBomb == 5)
			{
				nBomb = 3;
			}

			BltBomb bomb = pop_bullet("blt_bomb_", nBomb).GetComponent<BltBomb>();
			bomb.m_parent = m_parent;
			m_bullet = bomb;

			if (_atTarget && Agent.is_valid(_target))
			{
				bomb.fire(ref _skill, m_nGrade, _posIndex, vFrom, _target);
			}
			else
			{
				bomb.fire(ref _skill, m_nGrade, _posIndex, vFrom, _pos);
			}
		}
		else if ("Magic" == _skill.weapon)
		{
			BltMagic magic = pop_bullet("blt_magic_", m_nGrade).GetComponent<BltMagic>();
			magic.m_parent = m_parent;
			m_bullet = magic;

			if ("magic_beam" == strLauncher)
			{
				magic.fire_magic_beam(ref _skill, _target, vFrom);
			}
			else if ("magic_fall" == strLauncher)
			{
				magic.fire_magic_fall(ref _skill, _target, _pos + new Vector3(0.0f, c_fFallHeight), _pos, _skill.bullet);
			}
			else if ("death_ray" == strLauncher)
			{
				magic.fire_magic_death_ray(ref _skill, _target, vFrom, _pos);
			}
			else
			{
				magic.fire_magic_ball(ref _skill, _target, vFrom);
			}
		}
		else
		{
			m_bullet = null;

			if (null != m_parent && null != _skill.funcs && _skill.funcs.ContainsKey(_skill.bullet))
			{
				_FuncParam func = _skill.funcs[_skill.bullet];
				m_parent.calc_damage(ref func, _target, _skill.mainTarget.isMove, _skill.growth, 1.0f, _skill.isCritical);
			}
		}
	}

	private GameObject pop_bullet(string _name, int _grade)
	{
		if (_grade < 1)
		{
			_grade = 1;
		}

		return PrefabPool.instance().pop_unit(_name + _grade, "prefab", "/Bullet/");
	}
}
