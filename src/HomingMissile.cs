/*
 * Steers a Rigidbody2D missile toward a target on each physics step. It can first fly toward a
 * path dummy and switch to the main target after a delay. init must run before it moves, because
 * OnEnable parks it in the destroyed state. Losing a live target or a trigger contact with the
 * target ends it through destroy_missile, where a retargeting callback can keep it alive.
 */
using UnityEngine;

public class HomingMissile : MonoBehaviour
{
    public GameObject m_explosionPrefab;
    
    public float m_initialTargetChangeTimer = 0.25f;
    public float m_speed = 300f;
    public float m_rotatingSpeed = 100f;
    
    public GameObject m_target;
    public GameObject m_mainTarget;
    public bool m_isTrackingInitialTarget;
    
    private float m_targetChangeTimer;
    private bool m_isDestoryed;

    private CheckDelegate m_retarketing;
    
    [HideInInspector] public Bullet m_bullet;
    
    private Rigidbody2D m_rb;

    private void Awake()
    {
        m_rb = GetComponent<Rigidbody2D>();
        m_bullet = GetComponent<Bullet>();
    }

    private void OnEnable()
    {
        m_targetChangeTimer = m_initialTargetChangeTimer;
        m_isDestoryed = true;
    }

    void FixedUpdate()
    {
        if (m_isDestoryed)
        {
            return;
        }
        
        if (m_isTrackingInitialTarget)
        {
            // Time.deltaTime inside FixedUpdate is the fixed step. At a 0.02 step, the 0.25 timer
            // reaches -0.01 after 13 steps and the switch happens on the 14th.
            if (m_targetChangeTimer >= 0)
            {
                m_targetChangeTimer -= Time.deltaTime;
            }
            else
            {
                m_targetChangeTimer = m_initialTargetChangeTimer;
                m_target = m_mainTarget;
                m_isTrackingInitialTarget = false;
            }
        }
        
        if (m_target)
        {
            // Liveness is judged by the Bullet component's target, not m_target, so a missile
            // without a Bullet ends on its first step.
            if (null == m_bullet || null == m_bullet.m_target || m_bullet.m_target.is_dead())
            {
                destroy_missile();
                return;
            }
            
            Vector2 targetVector = transform.position - m_target.transform.position;
            targetVector.Normalize();
            // targetVector points from the target to the missile. Its cross with the heading is
            // zero when aimed straight on and at most 1 at 90 degrees, so turning peaks at
            // m_rotatingSpeed and its sign turns the missile toward the target.
            float rotateAmount = Vector3.Cross(targetVector, transform.right).z;

            m_rb.angularVelocity = m_rotatingSpeed * rotateAmount;
            m_rb.velocity = transform.right * m_speed;
        }
        else {
            destroy_missile();
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject == m_target)
        {
            destroy_missile(false);
        }
    }

    public void init(GameObject _pathDummy, GameObject _target, CheckDelegate _retargeting = null)
    {
        if (_pathDummy)
        {
            m_target = _pathDummy;
            m_mainTarget = _target;
            m_isTrackingInitialTarget = true;
        }
        else
        {
            m_target = _target;
            m_mainTarget = null;
            m_isTrackingInitialTarget = false;
        }

        m_retarketing = _retargeting;

        Vector3 vDir = m_target.transform.position - transform.position;
        float angle = Mathf.Atan2(vDir.y, vDir.x) * Mathf.Rad2Deg;
        transform.eulerAngles = new Vector3(0, 0, angle);

        m_isDestoryed = false;
    }

    public void destroy_missile(bool _bRetargeting = true)
    {
        if (_bRetargeting && m_retarketing != null)
        {
            // A true result leaves the missile flying untouched; a trigger hit passes false to
            // skip this check.
            if (m_retarketing())
            {
                return;
            }
        }
        m_retarketing = null;
        
        m_isDestoryed = true;
        if (null != GetComponent<AudioSource>())
        {
            SoundPool.instance().play_sound(GetComponent<AudioSource>().clip, transform);
        }

        if (m_explosionPrefab != null)
        {
            GameObject explosionInstance = Instantiate(m_explosionPrefab, transform.position, Quaternion.identity);
        }
        if (m_bullet)
        {
            m_bullet.on_finalize();
        }
        else
        {
            // Children are unparented first so Destroy does not take them along.
            transform.DetachChildren();
            Destroy(gameObject);
        }
    }
}
