using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Holds references only; assigned in the Inspector, filled and toggled by the reward screen.
/// </summary>
public class MenuDailyReward : MonoBehaviour {

    public TextMeshProUGUI m_title;
    public RawImage m_icon;
    public GameObject m_select;
    public GameObject m_check;

	// Use this for initialization
	void Start () {

        
    }

    // Update is called once per frame
    void Update () {
		
	}
}
