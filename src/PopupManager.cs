/*
 * Keeps a stack of popup objects found by name under this object and opens and closes them in
 * last-in, first-out order. Awake publishes the instance, and Start builds the name lookup, so
 * opening by name only works after Start has run. Opening pushes and activates a popup and sets
 * its background, position and close buttons depending on whether it is first or stacked. Closing
 * pops the top entry, and when the stack becomes empty it hides the blocker, turns off the
 * remembered toggle and tells the play scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PopupManager : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake and null before it; if several managers wake, the last one is kept.
	/// </summary>
	private static PopupManager s_instance = null;
	public static PopupManager instance()
	{	return s_instance;
	}

	public GameObject m_blocker;
	public Toggle	m_defalut;

	private Toggle				m_curToggle;
	/// <summary>
	/// Filled in Start; a later object with the same name overwrites an earlier one.
	/// </summary>
	private Dictionary<string , GameObject> m_dicPopup = new Dictionary<string, GameObject>();


	/// <summary>
	/// The top entry is the popup in front; opening a name already on the stack pushes it again.
	/// </summary>
	private Stack<GameObject> m_stackPopup = new Stack<GameObject>();
	
	public GameObject curPopup 
	{
		get
		{
			if(m_stackPopup.Count > 0) return m_stackPopup.Peek();
			else return null;
		}
	}

	void	Awake () {
		s_instance = this;}

	// Use this for initialization
	void Start () 
	{
		// Only two levels are scanned: a direct child whose name contains "popup" (case-sensitive)
		// is registered and its own children are not searched, otherwise its children are checked.
		int	nChild = transform.childCount;
		for	(int i = 0 ; i < nChild ; i++)
		{
			Transform	child	= transform.GetChild(i);
			if (child.name . IndexOf("popup" , 0) >= 0)
				m_dicPopup [child.name ]	= child.gameObject;
			else
			{
				for	( int	j	= 0 ; j < child.transform.childCount ; j++	)
				{
					Transform childChild = child.transform.GetChild(j);
					if (childChild.name . IndexOf("popup" , 0) >= 0)
						m_dicPopup [childChild.name ]	= childChild.gameObject;
				}
			}
		}		
	}
	

	/// <summary>
	/// The close here may only close an active child panel and leave the popup on the stack, so the
	/// named popup is then stacked on top of it.
	/// </summary>
	public	void	on_popnadd_popup (string	_name )
	{
		on_close_one_popup (false );
		on_add_popup (_name );
	}
	public	void	on_add_popup (string	_name ) {
		// Unknown names do nothing.
		if (m_dicPopup.ContainsKey (_name ) )
		{
			GameObject	popup	= m_dicPopup [_name ];
			m_stackPopup.Push (popup );
			popup.SetActive (true );

			Transform	black	= popup.transform.Find("Black_BG");
			Transform	root	= popup.transform.Find("Root");

			// A count of 1 means this popup is the first: the shared blocker darkens the screen
			// instead of its Black_BG, it moves to (-58,-52) unless it is popupOption, and
			// Btn_Close0 replaces Btn_Close; stacked popups show their own Black_BG and Btn_Close
			// and keep their position.
			if (m_stackPopup.Count == 1 )
			{
				if (m_blocker != null )
					m_blocker.SetActive (true );
				if (black != null )
					black . gameObject . SetActive (false );

				if (root != null )
				{
					if (_name != "popupOption" )
					{
						root.localPosition	= new Vector3 (-58f , -52f );

						Transform RootRawRoot_Img_Ribbon = root.transform.Find("Raw_Root/Img_Ribbon");
						if (RootRawRoot_Img_Ribbon != null )
							RootRawRoot_Img_Ribbon.localPosition = new Vector3 (-273f , 291f );
					}
					Transform	RootRawRoot_Btn_Close	= root.transform.Find("Raw_Root/Btn_Close");
					if (RootRawRoot_Btn_Close != null )
						RootRawRoot_Btn_Close.gameObject.SetActive (false );

					Transform	RootRawRoot_Btn_Close0	= root.transform.Find("Raw_Root/Btn_Close0");
					if (RootRawRoot_Btn_Close0 != null )
						RootRawRoot_Btn_Close0.gameObject.SetActive (true );
				}
			}
			else
			{
				if (black != null )
					black . gameObject . SetActive (true );

				if (root != null )
				{
					Transform	RootRawRoot_Btn_Close	= root.transform.Find("Raw_Root/Btn_Close");
					if (RootRawRoot_Btn_Close != null )
						RootRawRoot_Btn_Close.gameObject.SetActive (true );

					Transform	RootRawRoot_Btn_Close0	= root.transform.Find("Raw_Root/Btn_Close0");
					if (RootRawRoot_Btn_Close0 != null )
						RootRawRoot_Btn_Close0.gameObject.SetActive (false );
				}
			}
		}
	}


	/// <summary>
	/// Pushes without any layout or blocker change.
	/// </summary>
	public	void	on_add_popup (GameObject _popup )
	{
		if (_popup == null )
			return;
		m_stackPopup.Push (_popup );
		_popup.SetActive (true );
	}
	/// <summary>
	/// Only a toggle switching on opens a popup, and its name is the lookup key; it is kept so the
	/// last close can switch it off.
	/// </summary>
	public void on_show_popup ( Toggle _toggle  ) {
		if (!_toggle.isOn )
			return;
		on_popnadd_popup (_toggle.name );
		m_curToggle = _toggle;
	}

	public	void	on_close_all_popup ()
	{
		while ( m_stackPopup.Count > 0 )
		{
			GameObject	popup	= m_stackPopup.Pop();
			if (PopupOkCancel . instance () != null && PopupOkCancel . instance () . curPopup () == popup )
				PopupOkCancel . instance () . on_hide_popup ();
			// Unity's bool conversion skips destroyed objects.
			if (popup )
				popup.SetActive (false );
		}
		if (m_blocker != null )
			m_blocker.SetActive (false );

		if (m_curToggle != null )
		{
			m_curToggle.isOn = false ;
			m_curToggle		= null ;
		}

		if (KgGameLogic . instance () != null )
			KgGameLogic . instance () . m_scenePlay . hide_popup (false );
	}

	/// <summary>
	/// If the top popup's PopupBase has an active child, only that child closes and the popup is
	/// pushed back, so a stack of [A] with a child open stays [A] and the blocker stays on.
	/// </summary>
	public	void	on_close_one_popup (bool _esc = false)
	{
		// 마지막꺼 하나만 사라짐, 없으면 다 사라짐
		if (m_stackPopup.Count > 0 )
		{
			GameObject	popup	= m_stackPopup.Pop ();
			if (popup != null )
			{
				if (PopupOkCancel . instance () != null && PopupOkCancel . instance () . curPopup () == popup )
					PopupOkCancel . instance () . on_hide_popup ();

				PopupBase	pb	= popup . GetComponent <PopupBase>();
				if (pb != null )
				{
					if (pb . m_curChild != null )
					{
						if (pb . m_curChild . activeSelf )
						{
							pb . on_close_child ();
							m_stackPopup.Push (popup ) ;
						}
						else
						{
							// A stale child reference is cleared and the dialog closes.
							pb . m_curChild	= null;
							popup.SetActive(false);
						}
					}
					else
						popup.SetActive(false);
				}
				else
					popup . SetActive ( false );
			}
		}

		//꺼짐
		if (m_stackPopup.Count == 0 )
		{
			// Also runs when nothing was open, so the blocker, toggle and scene are reset even
			// then.
			if (m_blocker != null )
				m_blocker.SetActive (false );

			if (m_curToggle != null )
			{
				m_curToggle.isOn = false ;
				m_curToggle		= null ;
			}

			if (KgGameLogic . instance () != null )
				KgGameLogic . instance () . m_scenePlay . hide_popup (_esc );
		}

	}

	/// <summary>
	/// Same steps as on_close_one_popup, but it returns the popped object only when it was hidden,
	/// otherwise null, and never notifies the play scene.
	/// </summary>
	public	GameObject	close_one_popup ()
	{
		GameObject	popup	= null;
		// 마지막꺼 하나만 사라짐, 없으면 다 사라짐
		if (m_stackPopup.Count > 0 )
		{
			popup	= m_stackPopup.Pop ();
			if (popup != null )
			{
				if (PopupOkCancel . instance () != null && PopupOkCancel . instance () . curPopup () == popup )
					PopupOkCancel . instance () . on_hide_popup ();

				PopupBase	pb	= popup . GetComponent <PopupBase>();
				if (pb != null )
				{
					if (pb . m_curChild != null )
					{
						if (pb . m_curChild . activeSelf )
						{
							pb . on_close_child ();
							m_stackPopup.Push (popup ) ;
							popup	= null;
						}
						else
						{
							pb . m_curChild	= null;
							popup.SetActive(false);
						}
					}
					else
						popup.SetActive(false);
				}
				else
					popup . SetActive ( false );
			}
		}

		//꺼짐
		if (m_stackPopup.Count == 0 )
		{
			if (m_blocker != null )
				m_blocker.SetActive (false );

			if (m_curToggle != null )
			{
				m_curToggle.isOn = false ;
				m_curToggle		= null ;
			}
		}

		return	popup ;
	}



	

	public	void	on_show_popup_single (string _name )
	{
		// Everything open is closed first, so this popup is the only entry, centred at (0,-32)
		// with the ribbon at (0,291), its own Black_BG plus the blocker, and Btn_Close shown.
		on_close_all_popup ();
		if (m_dicPopup.ContainsKey (_name ))
		{
			GameObject	popup	= m_dicPopup [_name ];
			m_stackPopup.Push (popup );
			popup.SetActive (true );

			Transform	black	= popup.transform.Find("Black_BG");
			if (black != null )
				black . gameObject . SetActive (true );

			Transform	root	= popup.transform.Find("Root");
			if (root != null )
			{
				root.localPosition	= new Vector3 (0f , -32f );

				Transform	RootRawRoot_Img_Ribbon	= root.transform.Find("Raw_Root/Img_Ribbon");
				if (RootRawRoot_Img_Ribbon != null )
					RootRawRoot_Img_Ribbon.localPosition = new Vector3 (0f , 291f );

				Transform	RootRawRoot_Btn_Close	= root.transform.Find("Raw_Root/Btn_Close");
				if (RootRawRoot_Btn_Close != null )
					RootRawRoot_Btn_Close.gameObject.SetActive (true );

				Transform	RootRawRoot_Btn_Close0	= root.transform.Find("Raw_Root/Btn_Close0");
				if (RootRawRoot_Btn_Close0 != null )
					RootRawRoot_Btn_Close0.gameObject.SetActive (false );
			}

			if (m_blocker != null )
				m_blocker.SetActive (true );
		}
	}

	public bool is_show_popup ()
	{
		// Stays true while a popup is kept on the stack after only its child closed.
		return m_stackPopup . Count > 0 ;
	}



}
