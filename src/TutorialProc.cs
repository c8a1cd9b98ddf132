/*
 * Drives a step-numbered tutorial whose progress is saved in PlayerPrefs under "TutStep". point
 * shows a fading pointer for a later step, next advances without one, hide fades the pointer out
 * and clears it, and fin marks the tutorial done. Steps only move forward, and nothing advances
 * while a pointer is still shown.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class TutorialProc : MonoBehaviour
{
	private static TutorialProc		s_instance = null;
	/// <summary>
	/// Returns null before Awake and after OnDestroy.
	/// </summary>
	public static TutorialProc instance()
	{
		return s_instance;
	}
	public  enum STEP
	{
		INIT
		, STORY_1
		, BUILD_TOWER
		, PNT_CALL_WAVE
		, PNT_REINFORCE_BTN
		, PLACE_REINFORCE
		, PNT_MASS_ARCHER_BTN
		, ATTACK_MASS_ARCHER

		, FIN
	};
	public	GameObject	m_pointerToLeft;
	public	GameObject	m_pointerToRight;
	public	FollowLayer	m_follow;

	[HideInInspector]
	public	bool		m_isTurorial	= false;
	public	bool		m_isMovable		= false;
	private	STEP		m_eCurStep;
	private	GameObject	m_curPointer;
	private	float		m_orgAlpha		= 0.0f;
	private Vector3		m_vOrgFingerPos;

	public STEP getCurStep()
	{
		return m_eCurStep;
	}
	void Awake()
	{
		s_instance		= this;
	}
    void Start()
    {
		// A missing key reads as 0, which is INIT.
		m_eCurStep 		= (STEP)PlayerPrefs.GetInt("TutStep");
    }
	void OnDestroy()
	{
		s_instance		= null;
	}
	public void point( Vector3 vPos, STEP eStep, bool _isMovable = false, bool _isFollow = false )
	{
		if( STEP.FIN <= m_eCurStep || null != m_curPointer )
			return;
		
		// running only step order
		if( m_eCurStep >= eStep )
			return;
		
		// save progress
		m_eCurStep			= eStep;
		PlayerPrefs.SetInt("TutStep", (int)m_eCurStep);
		PlayerPrefs.Save();
		
		// setup cam
		if(m_follow != null)
		{
			m_follow.init( _isFollow );
		}

		// pop pointer
		m_curPointer		= vPos.x > 0.0f ? m_pointerToLeft : m_pointerToRight ;
		m_curPointer.SetActive(true);
		m_curPointer.transform.position	= vPos;
		// The image alpha is captured once, from the first pointer shown.
		if( m_orgAlpha < 0.0001f )
		{
			m_orgAlpha		= m_curPointer.GetComponent<Image>().color.a;
		}
		m_curPointer.GetComponent<Image>().color	= new Color( 0, 0, 0, m_orgAlpha );
		// Child opacity drops to zero, then the image fades back to the saved alpha over 0.5
		// seconds.
		Helper.set_cascade_opacity(m_curPointer.transform , 0.0f);

		m_curPointer.GetComponent<Image>().DOFade( m_orgAlpha , 0.5f );
		
		m_isMovable			= _isMovable;
		m_isTurorial		= true;
	}
	public void next(STEP eStep)
	{
		if( STEP.FIN <= m_eCurStep || null != m_curPointer )
			return;
		
		// running only step order
		if( m_eCurStep >= eStep )
			return;
		
		// save progress
		m_eCurStep			= eStep;
		PlayerPrefs.SetInt("TutStep", (int)m_eCurStep);
		PlayerPrefs.Save();
		
		// hide screen
		m_isTurorial		= false;
		if(m_follow != null)
		{
			m_follow.init( false );
		}
	}

	public void hide()
	{
		m_isTurorial		= false;
		if(m_follow != null)
		{
			m_follow.init( false );
		}
		if(null == m_curPointer )
			return;
		
		// cb_hide clears m_curPointer only after the fade, which unblocks point and next.
		m_curPointer.GetComponent<Image>().DOFade( 0.0f , 0.3f ).OnComplete( () => {
			cb_hide();
		});
	}
	public void fin()
	{
		if( STEP.FIN <= m_eCurStep )
			return;
		
		m_eCurStep			= STEP.FIN;
		PlayerPrefs.SetInt("TutStep", (int)m_eCurStep);
		PlayerPrefs.Save();
	}

	private void cb_hide(){ // hide_cur_step
		m_curPointer.transform.GetChild(0).DOKill();
		m_curPointer.SetActive(false);
		m_curPointer		= null;
	}
}
