using UnityEngine;

/// <summary>
/// Plays its clip through the SoundPool, e.g. when the button it sits on is pressed.
/// </summary>
public class PlaySound : MonoBehaviour
{
    public AudioClip m_clip;

    public void Play()
    {
        SoundPool.instance().play_sound(m_clip);
    }
}
