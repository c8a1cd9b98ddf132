/*
 * Quit popup that shows a native ad over m_nativeExpressAdArea while it is open and hides the ad
 * on close, with buttons that open a store page or quit the application.
 */
using UnityEngine;

public class PopupQuit : PopupBase
{
	public RectTransform m_nativeExpressAdArea;

	void OnEnable()
	{
		GoogleAdMob.instance().RequestNativeExpressAdView((int)m_nativeExpressAdArea.rect.width, (int)m_nativeExpressAdArea.rect.height, (int)m_nativeExpressAdArea.position.x, (int)m_nativeExpressAdArea.position.y);
	}

	void OnDisable()
	{
		if (GoogleAdMob.instance())
		{
			GoogleAdMob.instance().HideNativeExpressAdView();
		}
	}

	public void on_btn_more_game()
	{
		Application.OpenURL("http://store.example/apps/dev?id=0000000000000000000");
	}

	public void on_btn_quit()
	{
		Application.Quit();
	}
}
