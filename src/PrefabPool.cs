/*
 * Keeps one object pool per prefab key so GameObjects are reused instead of being created again.
 * init_pool registers a pool whose factory loads the prefab through BundleManager, hides it and
 * parents it under m_poolHolder. pop_unit takes an object from a pool and creates the pool on
 * first use of a key. return_to_pool hides the object and pushes it back, either at once or after
 * a delay. Start registers a fixed battle set one frame after startup when KgGameLogic has an
 * instance, and then calls delete_last on every pool every 10 seconds; callers reach the component
 * through the static instance set in Awake.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;

public class PrefabPool : MonoBehaviour
{
    /// <summary>
    /// Parent of every pooled object while it is unused. It must be assigned before any factory or
    /// return runs, because both reparent objects under it.
    /// </summary>
    public GameObject m_poolHolder;

    /// <summary>
    /// Pools keyed by the name given to init_pool. The first registration of a key fixes its count,
    /// max and load path.
    /// </summary>
    private Dictionary<string, BaseObjectPool<GameObject>> m_namePool = new Dictionary<string, BaseObjectPool<GameObject>>();

    static private PrefabPool s_instance        = null;
    /// <summary>
    /// Tween id put on delayed returns, so set_update_speed can retime all of them together.
    /// </summary>
    private int m_tagTween;

    public static PrefabPool instance()
    {
        return s_instance;
    }

    void Awake()
    {
        s_instance = this;
    }

	IEnumerator Start()
	{
		// Setup waits one frame. It then registers the battle prefabs only when KgGameLogic has an
		// instance; the trimming loop starts either way.
		yield return null;
		
		m_tagTween = KgGameLogic.generate_tween_tag();
		
		if (KgGameLogic.instance() != null)
		{
			init_pool("sprGold", 3, 3, "s_play", "/Prefabs/");
			init_pool("Eff_Build", 2, 3, "tower"); // 타워 생성 이펙트

			init_pool("AT_1", 2, 3, "tower"); // 타워
			init_pool("blt_arrow_1", 3, 3, "prefab", "/Bullet/"); // 총알
			init_pool("Eff_Hit_Arrow", 3, 3, "prefab", "/Effect/"); // 타격 이펙트
			init_pool("Eff_DeathByArcher", 3, 3, "prefab", "/Effect/"); // 사망시 이펙트

			init_pool("BT_1", 2, 3, "tower");
			init_pool("war1", 3, 3, "avatar", "/Warrior/");
			init_pool("CT_1", 2, 3, "tower");
			init_pool("blt_bomb_1", 3, 3, "prefab", "/Bullet/");
			init_pool("Eff_Cannon_Crack", 3, 3, "prefab", "/Effect/");
			init_pool("Eff_DeathByCannon", 3, 3, "prefab", "/Effect/");
				
			init_pool("MT_1", 2, 3, "tower");
			init_pool("blt_magic_1", 3, 3, "prefab", "/Bullet/");
			init_pool("Eff_Hit_Magic", 3, 3, "prefab", "/Effect/");
			init_pool("Magic_Explosion", 3, 3, "prefab", "/Effect/");
			init_pool("Eff_DeathByMagic", 3, 3, "prefab", "/Effect/");
		
			init_pool("EFF_Click", 2, 3, "prefab", "/Effect/");
			init_pool("EFF_LvUP_02", 2, 3, "prefab", "/Effect/");
			init_pool("EFF_Heal", 3, 3, "prefab", "/Effect/");
			init_pool("EFF_Blood", 3, 3, "prefab", "/Effect/");
		}
		
        StartCoroutine(co_check_pool());
    }

    IEnumerator co_check_pool()
    {
        // Runs until the component is destroyed, calling delete_last on every pool every 10
        // seconds.
        while (true)
        {
            yield return StartCoroutine(KgGameLogic.co_wait_for_time(10.0f));
            foreach (KeyValuePair<string, BaseObjectPool<GameObject>> pair in m_namePool)
            {
                pair.Value.delete_last();
            }
        }
    }


    void OnDestroy()
    {
        StopAllCoroutines();

        s_instance      = null;
    }

    public GameObject pop_unit(string _type, int _count = 3)
    {
        // instantiate 할 때 형판으로 넣어준 모이름과 _type이 다르다면 획일성을 가지지 못해요..ㅠㅠ
        if(!m_namePool.ContainsKey(_type))
        {
            // An unknown key gets a pool with the default "prefab" path and a max of 3, so the key
            // must match the prefab's resource name.
            init_pool(_type, _count);
        }

        BaseObjectPool<GameObject> _pool = m_namePool[_type];
        if (_pool == null)
            return null;

        return _pool.pop();
    }

    public GameObject pop_unit(string _type, string _path, string _pathMid = null)
    {
        if (!m_namePool.ContainsKey(_type))
        {
            // A first-time key uses _path and _pathMid to find the prefab; a known key ignores
            // both.
            init_pool(_type, 3, 3, _path, _pathMid);
        }

        BaseObjectPool<GameObject> _pool = m_namePool[_type];
        if (_pool == null)
            return null;

        return _pool.pop();
    }

    public void return_to_pool(string _type, GameObject _unit, float _delay = 0.0f)
    {
        // A return is dropped after the singleton is gone or for an unregistered key, and the unit
        // is left as it is.
        if (null == s_instance) return;
        if (!m_namePool.ContainsKey(_type))
        {
            return;
        }

        BaseObjectPool<GameObject> _pool = m_namePool[_type];
        if (_pool == null) return;

        if (_delay > 0)
        {
			// The delayed call ignores Unity's time scale and uses the game speed as its own
			// timeScale, and it carries m_tagTween. The Unity null check skips the return if this
			// component was destroyed in the meantime.
			DOVirtual.DelayedCall(_delay, delegate()
			{
				if (null != this)
                    StartCoroutine(co_return_to_pool(_pool, _unit));
				
            }, true).SetId(m_tagTween).timeScale = KgGameLogic.get_game_speed();
        }
        else
        {
            StartCoroutine(co_return_to_pool(_pool, _unit));
        }
    }

    IEnumerator co_return_to_pool(BaseObjectPool<GameObject> _pool, GameObject _unit)
    {
        // A unit that was already destroyed is skipped. Otherwise it is hidden and reparented at
        // once, but it is only pushed, and so can be popped again, after 0.125 seconds of scaled
        // time.
        if (_unit == null) yield break;

        _unit.SetActive(false);
        _unit.transform.SetParent(m_poolHolder.transform, false);

        yield return new WaitForSeconds(0.125f);

        _pool.push(_unit);
    }

	public void set_update_speed(float _timeScale)
	{
		Helper.tween_time_scale(m_tagTween, _timeScale, true);
	}

    public void init_pool(string _type, int _count = 3, int _max = 3, string _path="prefab", string _pathMid = null)
    {
        // An existing key returns early, so a later call with a different count or path changes
        // nothing.
        if (m_namePool.ContainsKey(_type)) return;

        m_namePool[_type] = new BaseObjectPool<GameObject>(_count, delegate()
        {
            GameObject _instance = BundleManager.instance().instantiate_resource<GameObject>(_path, _type, _pathMid);
			_instance.SetActive(false);
            _instance.transform.SetParent(m_poolHolder.transform, false);

            // Stamps the key on KgUnit.m_prefabType, so a unit can name its own pool when it is
            // returned.
            KgUnit _kgUnit = _instance.GetComponent<KgUnit>();
            if (null != _kgUnit)
            {
                _kgUnit.m_prefabType = _type;
            }
            
            return _instance;
        }, _max) { m_strKey = _type };
    }
}
