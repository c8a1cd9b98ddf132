/*
 * Plays a frame-by-frame animation on a UI Image, or on a SpriteRenderer if the object has no
 * Image, using every Sprite loaded from one Resources path. Awake loads the frames and checks
 * whether their pivots differ. Each enable registers the instance and, one frame later, finds the
 * renderer and may start playback. trigger_ani restarts the single playback coroutine, whose
 * per-frame delay set_speed or the static set_update_speed can change while it runs. A DOTween
 * fade ends a non-looping run or a stop call.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class AtlasAnimator : MonoBehaviour {
    /// <summary>
    /// Holds every enabled animator so set_update_speed can reach them: entries are added in
    /// OnEnable and removed in OnDisable.
    /// </summary>
    public static List<AtlasAnimator> s_listAnims = new List<AtlasAnimator>();

    public string m_strAtlasPathName;

    public float m_fDelay = 0.2f;
    public bool m_bPlayOnAwake = true;
    public bool m_isLoop = true;

    private Sprite[] m_arrSprites = null;

    private int m_idxCurrent = 0;
    private bool m_bQuitAni = false;
    private Coroutine m_coAni = null;

    private int m_tagTween;
    private float m_fCurDelay;

    private bool m_isApplyPivot = false;

    private Image m_imgPic = null;
    private SpriteRenderer m_sprPic = null;

	void Awake () {
        m_tagTween = KgGameLogic.generate_tween_tag();

        m_fCurDelay = m_fDelay;
        m_arrSprites = Resources.LoadAll<Sprite>(m_strAtlasPathName);

        // The loop starts at 1 and compares each frame to frame 0, so 0 or 1 sprites never index
        // out of range and leave pivot handling off; one mismatch turns it on.
        for (int i = 1; i < m_arrSprites.Length; ++i) {
            if (false == m_arrSprites[0].pivot.Equals(m_arrSprites[i].pivot)) {
                m_isApplyPivot = true;
                break;
            }
        }
    }
    
    void OnDestroy() {
        DOTween.Kill(m_tagTween, false);
    }

	public void OnEnable () {
        s_listAnims.Add(this);

        StartCoroutine(_init());
    }

    public void OnDisable() {
        s_listAnims.Remove(this);
    }

    public void set_speed( float speed ) {
        // The delay is the base divided by the factor, e.g. base 0.2 at speed 2 gives 0.1 seconds
        // per frame.
        m_fCurDelay = m_fDelay / speed;
    }

    public static void set_update_speed( float speed ) {
        for (int i = 0; i < s_listAnims.Count; ++i) {
            s_listAnims[i].set_speed(speed);
        }
    }

    IEnumerator _init() {
        yield return null;

        m_imgPic = gameObject.GetComponent<Image>();
        if (null == m_imgPic) {
            m_sprPic = gameObject.GetComponent<SpriteRenderer>();
        }

		if (true == m_bPlayOnAwake) {
            trigger_ani(m_isLoop);
		}
    }

    public void trigger_ani( bool isLoop = false) {
        m_idxCurrent = 0;
        m_isLoop = isLoop;
        m_bQuitAni = false;
        
        if (null != m_imgPic) {
            m_imgPic.enabled = true;
            // Resets alpha to opaque, undoing any fade left by stop or a finished run.
            m_imgPic.color = Color.white;
        } else if (null != m_sprPic) {
            m_sprPic.enabled = true;
            m_sprPic.color = Color.white;
        }

        // Stopping the previous coroutine keeps one playback per animator, so two loops never
        // advance the shared frame index.
        if (null != m_coAni) {
            StopCoroutine(m_coAni);
        }
        m_coAni = StartCoroutine(co_trigger_ani());
    }

    public void stop() {

        if (null != m_imgPic) {
            m_imgPic.DOFade(0.0f, 0.3f).OnComplete(() => m_bQuitAni = true);
        } else {
            m_sprPic.DOFade(0.0f, 0.3f).OnComplete(() => m_bQuitAni = true);
        }
    }

    IEnumerator co_trigger_ani() {
        while (true) {
            // The flag is checked only at the top of each step, so after stop's 0.3 s fade the
            // renderer hides once the current frame's wait ends.
            if (true == m_bQuitAni) {
                if (null != m_imgPic) {
                    m_imgPic.enabled = false;
                } else {
                    m_sprPic.enabled = false;
                }
                yield break;
            }

            if (null != m_imgPic) {
                m_imgPic.sprite = m_arrSprites[m_idxCurrent];

                if (true == m_isApplyPivot)
                {
                    m_imgPic.SetNativeSize();
                    // Converts the sprite's pixel pivot to a normalized one, e.g. pivot (32, 16)
                    // in a 64x64 rect gives (0.5, 0.25), so frames with different pivots stay
                    // anchored.
                    m_imgPic.rectTransform.pivot = new Vector2( m_imgPic.sprite.pivot.x / m_imgPic.sprite.rect.width, m_imgPic.sprite.pivot.y / m_imgPic.sprite.rect.height );
                }
            } else {
                m_sprPic.sprite = m_arrSprites[m_idxCurrent];
            }

            ++m_idxCurrent;
            // With 4 frames, showing frame 3 makes the index 4: looping wraps it to 0, otherwise
            // the loop exits before waiting and the last frame starts fading at once.
            if (m_idxCurrent >= m_arrSprites.Length) {
                if (true == m_isLoop) {
                    m_idxCurrent %= m_arrSprites.Length;
                } else {
                    break;
                }
            }

            // A delay of 10 s or more, e.g. base 0.2 at speed 0.01 giving 20, holds the current
            // frame until the speed is raised.
            while( m_fCurDelay >= 10.0f )
            {
                yield return null;
            }

            yield return new WaitForSeconds( m_fCurDelay );
        }

        if (null != m_imgPic) {
            m_imgPic.DOFade(0.0f, 0.3f).OnComplete(()=> m_imgPic.enabled = false);
        } else {
            m_sprPic.DOFade(0.0f, 0.3f).OnComplete(()=> m_sprPic.enabled = false);
        }
    }
}
