/*
 * Plays a scripted dialogue scene read from an XML resource. init parses the requested scene into
 * acts, hides the game canvases and starts co_act, which runs the acts in order. For each act,
 * co_act starts one co_ment per line and one co_avatar per avatar; each waits its own delay and
 * then updates the speech box or the left or right Spine avatar. An act ends when on_btn_next
 * clears m_waitNext, and m_actSerial grows by one per act so delayed coroutines from earlier acts
 * do nothing. clear_scene restores the canvases when the acts run out or on_btn_skip is pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

using Spine.Unity;
using TMPro;

/// <summary>
/// One act of a scene: its 1-based position, an optional name, and the lines and avatar changes
/// that all start together when the act begins.
/// </summary>
class StoryAct
{
    public int m_id;
    public string m_name;

    public List<StoryMent> m_ments;
    public List<StoryAvatar> m_avatars;
    public StoryAct()
    {
    }
}

/// <summary>
/// The scene id, which also prefixes the localized text keys, plus the parsed acts.
/// </summary>
class StoryScene
{
    public int m_id;
    public List<StoryAct> m_acts;
    public StoryScene()
    {
    }
}

/// <summary>
/// One spoken line; m_id and m_name are suffixes for localized text keys, and m_delayTime is the
/// number of seconds after the act starts.
/// </summary>
class StoryMent
{
    public string m_id;
    public string m_name;
    /// <summary>
    /// Any other value, including the default 0, puts the tail and the highlight on the right.
    /// </summary>
    public int m_tail; // 1: left speaker
    public float m_delayTime;
    public int m_clear;

    public StoryMent()
    {
    }
}

/// <summary>
/// One change to the left or right avatar slot: which Spine asset to load, its motion sequence and
/// when to apply it.
/// </summary>
class StoryAvatar
{
    public int m_pos; // 1: left
    public string m_id;
    /// <summary>
    /// Each entry is one comma-split motion attribute: a name, then an optional loop flag, a queue
    /// delay and a wait in seconds before the next entry is queued.
    /// </summary>
    public List<string[]> m_motions;
    public int m_x;
    public int m_y;
    public float m_delayTime;
    public float m_enterTime;
    public float m_leaveTime;
    /// <summary>
    /// Defaults to true at load; false hides the slot instead of loading an animation.
    /// </summary>
    public bool m_show;

    public StoryAvatar()
    {
    }
}

public class StoryTelling : MonoBehaviour
{
    public GameObject	m_canvas;
    public GameObject	m_canvasPopup;
	public GameObject	m_main;

	public SkeletonGraphic	m_spineAvatarLeft;
    public SkeletonGraphic	m_spineAvatarRight;
    public Image		m_mentBox;
    public Transform	m_mentBoxTail;
	public Text			m_name;
    public TextMeshProUGUI	m_ment;

	/// <summary>
	/// Records whether init started music, so that clear_scene stops it only in that case.
	/// </summary>
	private bool		m_music = false;
    /// <summary>
    /// True while the current act waits for the next button; on_btn_next sets it to false to
    /// advance.
    /// </summary>
    private bool 		m_waitNext = true;
    /// <summary>
    /// Grows by one per act; delayed coroutines compare it with the value they captured and drop
    /// their work when it differs.
    /// </summary>
    private int 		m_actSerial = 0;

    private StoryScene  m_story = new StoryScene();
	private static StoryTelling s_instance = null;

    public static StoryTelling instance()
    {
        return s_instance;
    }

    void Awake()
    {
        s_instance = this;
    }

    void Start()
    {
    }

	void OnDestroy()
	{
		s_instance = null;
	}

	/// <summary>
	/// Parses the scene before co_act needs it, hides the game canvases and enables this object's
	/// raycaster so the story buttons take input; a null _music leaves the current music alone.
	/// </summary>
	public void init(int _id, string _music = null)
	{
		load_xml(_id);
        m_canvas.SetActive(false);
        m_canvasPopup.SetActive(false);
		gameObject.transform.GetComponent<GraphicRaycaster>().enabled = true;
		
		m_main.SetActive(true);
		
		m_music = false;
		if (_music != null) {
			m_music = true;
			SoundPool.instance().play_music (_music, 1f);
		}

		StartCoroutine(co_act());
	}

    // Load the acts of one StoryScene from xml
    void load_xml(int _id)
    {
		// If the resource is missing, the document stays empty, the tag search below finds nothing
		// and no acts are loaded.
		XmlDocument xmlDoc = new XmlDocument();
		TextAsset xmlTxt = Resources.Load("common/Data/storyTelling") as TextAsset;
		if (xmlTxt != null) xmlDoc.LoadXml(xmlTxt.text);

        // The list is reused across calls, so a second init replaces the previous scene's acts.
        if (m_story.m_acts == null)
            m_story.m_acts = new List<StoryAct>();
        else
            m_story.m_acts.Clear();
		m_story.m_id = _id;

		// Only the first scene<id> element is used; when none exists, xnl stays the empty tag list
		// and the loop adds no acts.
		XmlNodeList xnl = xmlDoc.GetElementsByTagName("scene" + _id);
		if(xnl.Count > 0) {
            xnl = xnl[0].SelectNodes("act");
		}
		for(int i = 0; i < xnl.Count; i++)
		{
            StoryAct act = new StoryAct();
            // Act ids are 1-based and follow document order.
            act.m_id = i + 1;

            XmlNode actNode = xnl[i];
            XmlAttributeCollection attributes1 = actNode.Attributes;

            // Unknown attribute names are ignored, and missing ones keep their defaults: null
            // strings and zero numbers.
            for (int k = 0; k < attributes1.Count; k++)
            {
                XmlAttribute attribute = attributes1[k];
                if (attribute.Name == "name")
                {
                    act.m_name = attribute.InnerText;
                }
            }

            XmlNodeList mentsNodes = actNode.SelectNodes("ment");
            act.m_ments = new List<StoryMent>();
            for (int j = 0; j < mentsNodes.Count; j++)
            {
                StoryMent ment = new StoryMent();

                XmlNode info1 = mentsNodes[j];
                XmlAttributeCollection attributes = info1.Attributes;

                for (int k = 0; k < attributes.Count; k++)
                {
                    XmlAttribute attribute = attributes[k];

                    if (attribute.Name == "ment")
                    {
                        ment.m_id = attribute.InnerText;
                    }
                    else if (attribute.Name == "name")
                    {
                        ment.m_name = attribute.InnerText;
                    }
                    else if (attribute.Name == "tail")
                    {
                        ment.m_tail = int.Parse(attribute.InnerText);
                    }
                    else if (attribute.Name == "delay")
                    {
                        // Invariant culture makes "0.5" parse the same way under any device
                        // locale.
                        ment.m_delayTime = float.Parse(attribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (attribute.Name == "clear")
                    {
                        ment.m_clear = int.Parse(attribute.InnerText);
                    }
                }

                act.m_ments.Add(ment);
            }

            XmlNodeList avatarNodes = actNode.SelectNodes("avatar");
            act.m_avatars = new List<StoryAvatar>();
            for (int j = 0; j < avatarNodes.Count; j++)
            {
                StoryAvatar avatar = new StoryAvatar();
                avatar.m_motions = new List<string[]>();
                // Shown unless a show attribute is present; only the exact text "true" then keeps
                // it shown.
                avatar.m_show = true;

                XmlNode info1 = avatarNodes[j];
                XmlAttributeCollection attributes = info1.Attributes;

                for (int k = 0; k < attributes.Count; k++)
                {
                    XmlAttribute attribute = attributes[k];
                    if (attribute.Name == "pos")
                    {
                        avatar.m_pos = int.Parse(attribute.InnerText);
                    }
                    else if (attribute.Name == "id")
                    {
                        avatar.m_id = attribute.InnerText;
                    }
                    else if (attribute.Name == "x")
                    {
                        avatar.m_x = int.Parse(attribute.InnerText);
                    }
                    else if (attribute.Name == "y")
                    {
                        avatar.m_y = int.Parse(attribute.InnerText);
                    }
                    else if (attribute.Name == "delay")
                    {
                        avatar.m_delayTime = float.Parse(attribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (attribute.Name == "enter")
                    {
                        avatar.m_enterTime = float.Parse(attribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (attribute.Name == "leave")
                    {
                        avatar.m_leaveTime = float.Parse(attribute.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else if (attribute.Name == "show")
                    {
                        avatar.m_show = attribute.InnerText == "true";
                    }
                    else if (attribute.Name.Substring(0, 6) == "motion")
                    {
                        avatar.m_motions.Add(attribute.InnerText.Split(','));
                    }
                }

                act.m_avatars.Add(avatar);
            }

            m_story.m_acts.Add(act);
		}
	}

    IEnumerator co_ment(StoryMent _ment)
    {
        // Captures the act serial before the wait; if the player advanced or a new act began in
        // the meantime, the line is dropped.
        int serial = m_actSerial;
        yield return new WaitForSeconds(_ment.m_delayTime);
        if (m_waitNext == false || serial != m_actSerial) yield break;

        // Keys join the scene id and the line's fields; for example, scene 3 with name "a" gives
        // "sta_3_a".
        m_name.text = LocalTextLoader.instance().get_string(string.Concat("sta_", m_story.m_id, "_", _ment.m_name));
        m_ment.text = LocalTextLoader.instance().get_string(string.Concat("st_", m_story.m_id, "_", _ment.m_id));
        // A tail of 1 mirrors the box tail horizontally, highlights the left avatar and greys the
        // right one.
        m_mentBoxTail.localScale = new Vector3(_ment.m_tail == 1 ? -1 : 1, 1f);
        if (_ment.m_tail == 1)
        {
            m_spineAvatarLeft.color = Color.white;
            m_spineAvatarRight.color = Color.gray;
        }
        else
        {
            m_spineAvatarRight.color = Color.white;
            m_spineAvatarLeft.color = Color.gray;
        }
    }

    /// <summary>
    /// Uses the same stale-serial check as co_ment, then either hides the slot or loads
    /// I_&lt;id&gt; from the common bundle and plays its motions.
    /// </summary>
    IEnumerator co_avatar(StoryAvatar _avatar)
    {
        int serial = m_actSerial;
        yield return new WaitForSeconds(_avatar.m_delayTime);
        if (m_waitNext == false || serial != m_actSerial) yield break;

        if (_avatar.m_pos == 1)
        {
            if (_avatar.m_show)
            {
				m_spineAvatarLeft.gameObject.SetActive(true);

                string path = "I_" + _avatar.m_id;
                m_spineAvatarLeft.skeletonDataAsset = BundleManager.instance().instantiate_resource<SkeletonDataAsset>("common", path, "/Ani_Spine/UI/");
                m_spineAvatarLeft.Initialize(true);

                // The first motion replaces whatever is playing; it loops by default only when it
                // is the only motion, unless its loop flag, parsed with bool.Parse, says
                // otherwise.
                bool isLoop = _avatar.m_motions.Count == 1;
                string[] info = _avatar.m_motions[0];
                if (info.Length > 1)
                {
                    isLoop = bool.Parse(info[1]);
                }
                m_spineAvatarLeft.AnimationState.SetAnimation(0, info[0], isLoop);

                // Later motions are queued after the first one, and without flags only the last
                // one loops; for example, "a", "b", "c" play a once, b once, then c in a loop.
                for (int i = 1; i < _avatar.m_motions.Count; i++)
                {
                    info = _avatar.m_motions[i];
                    isLoop = false;
                    if (info.Length >= 2)
                    {
                        // Here only the exact lowercase "true" loops, whereas bool.Parse above
                        // accepts any casing.
                        isLoop = info[1] == "true";
                    }
                    else
                    {
                        isLoop = (i == _avatar.m_motions.Count - 1);
                    }

                    float delay = 0f;
                    if (info.Length >= 3)
                    {
                        delay = float.Parse(info[2], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    m_spineAvatarLeft.AnimationState.AddAnimation(0, info[0], isLoop, delay);
                    // A fourth field pauses this coroutine for that many seconds before it queues
                    // the next motion; otherwise it waits one frame.
                    if (info.Length == 4)
                    {
                        yield return new WaitForSeconds(float.Parse(info[3], System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                m_spineAvatarLeft.gameObject.SetActive(false);
            }
        }
        else
        {
            // Same steps as the left-slot branch, applied to the right avatar.
            if (_avatar.m_show)
            {
                m_spineAvatarRight.gameObject.SetActive(true);

                string path = "I_" + _avatar.m_id;
                m_spineAvatarRight.skeletonDataAsset = BundleManager.instance().instantiate_resource<SkeletonDataAsset>("common", path, "/Ani_Spine/UI/");
                m_spineAvatarRight.Initialize(true);

                bool isLoop = _avatar.m_motions.Count == 1;
                string[] info = _avatar.m_motions[0];
                if (info.Length > 1)
                {
                    isLoop = bool.Parse(info[1]);
                }
                m_spineAvatarRight.AnimationState.SetAnimation(0, info[0], isLoop);

                for (int i = 1; i < _avatar.m_motions.Count; i++)
                {
                    info = _avatar.m_motions[i];
                    isLoop = false;
                    if (info.Length >= 2)
                    {
                        isLoop = info[1] == "true";
                    }
                    else
                    {
                        isLoop = (i == _avatar.m_motions.Count - 1);
                    }

                    float delay = 0f;
                    if (info.Length >= 3)
                    {
                        delay = float.Parse(info[2], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    m_spineAvatarRight.AnimationState.AddAnimation(0, info[0], isLoop, delay);
                    if (info.Length == 4)
                    {
                        yield return new WaitForSeconds(float.Parse(info[3], System.Globalization.CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        yield return null;
                    }
                }
            }
            else
            {
                m_spineAvatarRight.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Waits one frame, then for each act starts its lines and avatars together and waits for
    /// on_btn_next; after the last act it clears the scene.
    /// </summary>
    IEnumerator co_act()
    {
        yield return null;

        if (m_story.m_acts == null)
            yield break;

        for (int i = 0; i < m_story.m_acts.Count; i++)
        {
            // Resetting the flag and then bumping the serial lets the new act's coroutines run,
            // while coroutines still waiting from the previous act fail the serial check.
            m_waitNext = true;
            m_actSerial++;

            StoryAct act = m_story.m_acts[i];
            if (act != null)
            {
                for (int j = 0; j < act.m_ments.Count; j++)
                {
                    if (m_waitNext == false) break;
                    StartCoroutine(co_ment(act.m_ments[j]));
                }

                for (int j = 0; j < act.m_avatars.Count; j++)
                {
                    if (m_waitNext == false) break;
                    StartCoroutine(co_avatar(act.m_avatars[j]));
                }
            }

            // One button press ends each act; with no acts, the loop is skipped and the scene
            // clears at once.
            while (m_waitNext == true)
            {
                yield return null;
            }
        }

        clear_scene();
    }

	/// <summary>
	/// Reverses init: hides the story, disables its raycaster, shows both game canvases and stops
	/// the music only if init started it.
	/// </summary>
	void clear_scene()
	{
        m_main.SetActive(false);
        gameObject.transform.GetComponent<GraphicRaycaster>().enabled = false;

        m_canvas.SetActive(true);
        m_canvasPopup.SetActive(true);

		if (m_music) {
			SoundPool.instance().stop_music();
		}
	}

	/// <summary>
	/// Ends the current act; that act's pending delayed lines and avatars then skip their work.
	/// </summary>
	public void	on_btn_next()
	{
		m_waitNext = false;
	}

	public void	on_btn_skip()
	{
        // Stopping every coroutine halts co_act and any pending delays before the canvases return,
        // so clear_scene runs once here and not again from co_act.
        this.StopAllCoroutines();

		clear_scene();
	}
}
