using System.Collections;
#if (UNITY_ANDROID || UNITY_IPHONE || UNITY_IOS || UNITY_STANDALONE_WIN || UNITY_STANDALONE_OSX) && !DISABLE_GOOGLE_SERVICE
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.OurUtils;
#endif
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PopupReward : PopupBase
{
	public Text m_text;
	public GameObject m_wait;
	public GameObject m_button;
	public Transform m_root;
	// Use this for initialization
	void Start()
	{
	}

	// Update is called once per frame
	void Update()
	{
	}

	void OnEnable()
	{
		StartCoroutine(co_start());
	}

	IEnumerator co_start()
	{
		m_button.SetActive(true);
		m_wait.SetActive(false);
		yield return null;
	}

	public void on_btn_ok()
	{
		StartCoroutine(co_check_reward());
	}

	IEnumerator co_check_reward()
	{
		m_button.SetActive(false);
		m_wait.SetActive(true);
		yield return null;

		// reward
		WWWForm form = new WWWForm();
		string idx = DataManager.instance().m_secureData.name;
		form.AddField("idx", idx.Substring(4));
		form.AddField("gameid", "1301");

		UnityWebRequest request = UnityWebRequest.Post("http://rewards.example:33364/GameData/GameReward.aspx", form);
		yield return request.Send();
		if (request.isError)
		{
            Debug.Log(request.error);
			m_button.SetActive(true);
			m_wait.SetActive(false);
			yield break;
        }
        else
		{
            Debug.Log(request.downloadHandler.text);
			{
				int result;
				int.TryParse(request.downloadHandler.text, out result);
				if (result > 0)
				{
					Globals G = Globals.instance();
					G.curGems += result;

					string title = LocalTextLoader.instance().get_string("ui_success");
                    string item = LocalTextLoader.instance().get_string("ui_gem");
                    string desc = string.Format(LocalTextLoader.instance().get_string("ui_reward_desc"), item, result);
                    desc = string.Format(LocalTextLoader.instance().get_string("ui_first7day_received"), desc);
					PopupManager.instance().on_add_popup("popupItemInfo");
					PopupManager.instance().curPopup.GetComponent<PopupItemInfo>().set_key(title, desc, "icon_Gem", m_root, false);
					while (PopupManager.instance().curPopup && PopupManager.instance().curPopup.name == "popupItemInfo")
					{
						yield return null;
					}
				}
				else
				{
					PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("ui_support_fail"), this.gameObject, false, "supportFail", m_root);
					while (PopupOkCancel.instance().isOn())
					{
						yield return null;
					}
				}
			}
		}
		m_button.SetActive(true);
		m_wait.SetActive(false);
	}

	public void on_btn_cancel()
	{
		PopupManager.instance().on_close_one_popup(false);
	}
}
