using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// One slot of the first-seven-days list; PopupDailyReward fills the texts and icon and toggles
/// select, cover and check.
/// </summary>
public class Menu7DaysItem : MonoBehaviour
{
    public TextMeshProUGUI m_title;
    public TextMeshProUGUI m_desc;
    public RawImage m_icon;
    public GameObject m_select;
    public GameObject m_cover;
    public GameObject m_check;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
