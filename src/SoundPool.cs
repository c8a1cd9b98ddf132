/*
 * Plays sound effects and music through two shared audio sources, caching clips by name from the
 * inspector lists and from Resources. The instance registers itself in Awake, and every play call
 * first checks the global sound or music switch. Effects are deduplicated by name: starting one
 * launches a coroutine that marks the name busy until the clip's length has passed in game time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class SoundPool : MonoBehaviour {

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; instance() returns null outside that span.
	/// </summary>
	static private SoundPool s_instance = null;

	static public SoundPool instance()
	{
		return s_instance;
	}

	// 자주 사용되는 UI용 클립
	public AudioClip[] m_clipUI;
	public AudioClip[] m_clipEtc;

	public AudioSource m_source2D;
	public AudioSource m_source3D;

	Dictionary<string, bool>			m_dicAudioPlaying	= new Dictionary<string, bool>();
	Dictionary<string, AudioClip>		m_soundPool			= new Dictionary<string, AudioClip>();

	// Use this for initialization
	void Awake () {
		s_instance = this;
	}

	void Start()
	{
		// Preloads inspector clips keyed by clip name; on a shared name the later entry wins, so
		// m_clipEtc overrides m_clipUI.
		for( int i = 0; i < m_clipUI.Length; i++)
		{
			if( m_clipUI[i] )
			{
				m_soundPool[m_clipUI[i].name] = m_clipUI[i];
			}
		}
		for( int i = 0; i < m_clipEtc.Length; i++)
		{
			if( m_clipEtc[i] )
			{
				m_soundPool[m_clipEtc[i].name] = m_clipEtc[i];
			}
		}
	}


	void OnDestroy()
	{
		s_instance = null;
	}

	public AudioClip get_audio_clip(string _name)
	{
		if( m_soundPool.ContainsKey(_name) )
		{
			return m_soundPool[_name];
		}
		// Clips missing from the cache are loaded from Resources under common/Sound; a failed load
		// is not cached, so the lookup repeats on every call.
		AudioClip t = Resources.Load<AudioClip>("common/Sound/" + _name);
		if( t )
		{
			m_soundPool[_name] = t;
		}
		return t;
	}

	public void load_audio_clip(string _name)
	{
		if( m_soundPool.ContainsKey(_name) )
		{
			return;
		}
		AudioClip t = Resources.Load<AudioClip>("common/Sound/" + _name);
		if( t )
		{
			m_soundPool[_name] = t;
		}
	}

	public void play_sound(string _name, Transform _playPoint = null, float _volume = 1.0f)
	{
		if( !Globals.instance().soundOn )
		{
			return;
		}

		// A clip of the same name is skipped while its earlier play is still marked busy by
		// co_audio_play.
		if( is_playing_audio(_name) )
		{
			return;
		}

		AudioClip t = get_audio_clip(_name);
		if( null == t )
		{
			return;
		}

		// With a play point the 3D source is moved there; otherwise the 2D source follows the main
		// camera.
		if( null != _playPoint)
		{
			// 3D Sound
			m_source3D.transform.position = _playPoint.position;
            m_source3D.volume = _volume;
			m_source3D.PlayOneShot(t);
		}
		else
		{
            // 배경음
			m_source2D.transform.position = Camera.main.transform.position;
            m_source2D.volume = _volume;
			m_source2D.PlayOneShot(t);
        }

		StartCoroutine(co_audio_play(_name, t.length));
	}

	public void play_sound(AudioClip _clip, Transform _playPoint = null, float _volume = 1.0f)
	{
		if( !Globals.instance().soundOn )
		{
			return;
		}

		if( null == _clip)
		{
			return;
		}

		if( is_playing_audio(_clip.name) )
		{
			return;
		}

		if( null != _playPoint)
		{
			// 3D Sound
			m_source3D.transform.position = _playPoint.position;
            m_source3D.volume = _volume;
            m_source3D.PlayOneShot(_clip);
		}
		else
		{
            // 배경음
			m_source2D.transform.position = Camera.main.transform.position;
            m_source2D.volume = _volume;
			m_source2D.PlayOneShot(_clip);
        }

		StartCoroutine(co_audio_play(_clip.name, _clip.length));
	}

	public void play_music(string _name, float _volume = 1.0f)
	{
		if( !Globals.instance().musicOn )
		{
			return;
		}

		// Music has no busy check and shares the 2D source with non-positional sound effects.
		AudioClip t = get_audio_clip(_name);
		if( null == t )
		{
			return;
		}

        // 배경음
        m_source2D.transform.position = Camera.main.transform.position;
        m_source2D.volume = _volume;
		m_source2D.PlayOneShot(t);
	}

    public void stop_music()
    {
        // Stops the shared 2D source, which also carries non-positional sound effects.
        if( m_source2D )
	    {
		    m_source2D.Stop();
	    }
    }

	private IEnumerator co_audio_play(string _name, float _duration)
	{
		m_dicAudioPlaying[_name] = true;

		while( KgGameLogic.is_game_paused() )
		{
			yield return null;
		}

		// The busy time runs in game time: each frame subtracts deltaTime times game speed and
		// pauses freeze the countdown, e.g. a 2 s clip at speed 2 frees its name after about 1
		// real second.
		while(_duration > 0.0f)
		{
			yield return null;
			_duration -= Time.deltaTime * KgGameLogic.get_game_speed();
			while( KgGameLogic.is_game_paused() )
			{
				yield return null;
			}
		}

		m_dicAudioPlaying[_name] = false;
	}

	private bool is_playing_audio(string _name)
	{
		if(m_dicAudioPlaying.ContainsKey(_name))
		{
			return m_dicAudioPlaying[_name];
		}
		return false;
	}
}
