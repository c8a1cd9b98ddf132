/*
 * Lets the player enter a 16-character coupon code, posts it to a coupon server and, on a reply of
 * "OK" followed by a known group key, grants that group's package from the "Coupon" item list,
 * saves the code under the group, and shows the rewards in a popupItemInfo. While a request runs,
 * input mode is off, the OK button is hidden and a wait indicator is shown; every finished path
 * except a transport error returns the screen to input mode at the end of co_check_coupon. Error
 * messages go through the shared PopupOkCancel, anchored at m_root.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;


public class PopupCoupon : PopupBase
{
    public InputField m_text;
    public GameObject m_wait;
    public GameObject m_button;
    public Transform m_root;

    /// <summary>
    /// While true, Update ties the OK button to the input length; co_check_coupon turns it off for
    /// the duration of a request so Update does not show the button again mid-request.
    /// </summary>
    private bool m_inputMode = true;
    /// <summary>
    /// Maps the text the server sends after "OK" to a group letter, used as the key the code is
    /// saved under, and an index into the "Coupon" item list; e.g. "02" grants entry 0 and stores
    /// the code under "Coupon_A".
    /// </summary>
    private Dictionary<string, CouponGroupM> m_coupon = new Dictionary<string, CouponGroupM>()
    {
        { "01", new CouponGroupM() { group = "D", index = 3 } },
        { "02", new CouponGroupM() { group = "A", index = 0 } },
        { "03", new CouponGroupM() { group = "B", index = 1 } },
        { "04", new CouponGroupM() { group = "C", index = 2 } },
    };
    private bool m_bLoad;

    // Start is called before the first frame update
    void Start()
    {
        m_inputMode = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_inputMode)
        {
            // Shown only at exactly 16 characters; 15 or 17 both hide it.
            m_button.SetActive(m_text.text.Length == 16);
        }
    }
    void OnEnable()
    {
        StartCoroutine(co_start());
    }
    IEnumerator co_start()
    {
        m_text.text = string.Empty;
        m_inputMode = true;
        m_wait.SetActive(false);
        m_button.SetActive(true);
        yield return null;
    }
    public void on_btn_ok()
    {
        // The length is checked again here because co_start shows the button regardless of the
        // text; the "coupon16" message is anchored at m_root.
        if (m_text.text == string.Empty || m_text.text.Length < 16)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("coupon_code_16"), this.gameObject, false, "coupon16", m_root);
            return;
        }
        StartCoroutine(co_check_coupon());
    }
    IEnumerator co_check_coupon()
    {
        m_inputMode = false;
        m_button.SetActive(false);
        m_wait.SetActive(true);
        // Waits one frame so the wait indicator is drawn before the request starts.
        yield return null;

        WWWForm form = new WWWForm();
        form.AddField("coupon", m_text.text);
        UnityWebRequest www = UnityWebRequest.Post("http://coupon.example:33364/GameData/CouponCheck.aspx", form);
        yield return www.Send();
        // On a transport error the screen is restored and the typed code is kept, so the player
        // can retry.
        if (www.isError)
        {
            Debug.Log(www.error);
            m_inputMode = true;
            m_button.SetActive(true);
            m_wait.SetActive(false);
            yield break;
        }
        Debug.Log(www.downloadHandler.text);
        string result = www.downloadHandler.text;
        // A reply is either "OK" plus a group key or text starting with "ERR"; any other reply, or
        // an "OK" with an unknown key, returns to input mode with no message.
        if (result.StartsWith("OK", System.StringComparison.Ordinal))
        {
            string key = result.Substring(2);
            if (m_coupon.ContainsKey(key))
            {
                CouponGroupM cGroup = m_coupon[key];
                _ItemInfo oPkg = ItemInfoLoader.instance().m_items["Coupon"][cGroup.index];
                List<ItemUserData> list = oPkg.get_reward();
                DataManager.instance().m_userData.add_item(list);
                DataManager.instance().save_etc();
                // One stored code per group, so a later code in the same group overwrites the
                // earlier entry.
                DataManager.instance().m_userData.m_coupon["Coupon_"+cGroup.group] = m_text.text;
                DataManager.instance().save_etc_data4();
                string title = LocalTextLoader.instance().get_string("ui_reward");
                string desc = string.Empty;
                // One formatted line per reward, joined with ",\n" except after the last; two
                // rewards give "line1,\nline2".
                for (int j = 0; j < list.Count; j++)
                {
                    int cnt = (int)list[j].cnt;
                    string name = LocalTextLoader.instance().get_item_name(list[j].id.ToString(), list[j].type);
                    if (j == list.Count - 1)
                    {
                        desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt);
                    }
                    else
                    {
                        desc += string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), name, cnt) + ",\n";
                    }
                }
                desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);

                PopupManager.instance().on_add_popup("popupItemInfo");
                PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, oPkg.strPicFile, m_root);
                // Holds the coroutine, wait indicator still up, until the reward popup is no
                // longer the current popup; the field is cleared only after that.
                while (PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupItemInfo")
                {
                    yield return null;
                }

                m_text.text = string.Empty;
            }
        }
        else if (result.StartsWith("ERR", System.StringComparison.Ordinal))
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("not_match_coupon"), this.gameObject, false, "notMatchCoupon", m_root);
        }
        m_inputMode = true;
        m_button.SetActive(true);
        m_wait.SetActive(false);
    }
    public void on_btn_cancel()
    {

    }
}
