/*
 * Drives a slider in whole-number steps and shows one background and one cover image for each step
 * below the maximum.
 */
using UnityEngine;

using UnityEngine.UI;

public class SliderWholeNumber : MonoBehaviour {
    private Slider m_slider;

    public Image[] m_imageBackgrounds;
    public Image[] m_imageCovers;

    private int m_max;

    void Start() {
        m_slider = GetComponent<Slider>();
        
        set_value(m_max);
    }

    void OnEnable() 
    {
    }
	
    public void init_slider(int _max)
    {
        m_max = _max;

        // With _max 5, background and cover slots 0–3 stay active and the slider is set to 4.
        _max = _max - 1;
       
        for (int i = 0; i < m_imageBackgrounds.Length; i++)
        {
            m_imageBackgrounds[i].gameObject.SetActive(i < _max);
            m_imageCovers[i].gameObject.SetActive(i < _max);
        }

        set_value(_max);
    }

    public void set_value(int _value)
    {
        // Until Start has cached the slider this call does nothing; Start then applies m_max
        // itself.
        if (m_slider == null) {
            return;
        }

        if (_value > m_max)
        {
            _value = m_max;
        }

        m_slider.value = _value;
    }

}
