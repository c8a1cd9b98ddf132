/*
 * Lazily creates one iOS_Delegate on a new GameObject and calls native functions linked into the
 * iOS player through __Internal, exposing the device country code and a display scale factor.
 */
using UnityEngine;
using System.Runtime.InteropServices;   //For DllImport
using System;

public class iOS_Delegate : StaticObject 
{
    #region Declaration
    static private iOS_Delegate s_instance;
    static private bool s_appIsQuitting = false;

    #endregion

    #region Callback
    delegate void NativeDelegateNotification(string param);
    #endregion

    #region Native Plugin
    [System.Runtime.InteropServices.DllImport("__Internal")]
    private static extern void RequestToNativeiOS(iOS_Delegate.NativeDelegateNotification callback);
    #endregion

    #region Singleton
    static public iOS_Delegate instance()
    {
        // Once the singleton has been destroyed, instance returns null so that nothing recreates
        // it during shutdown.
        if (s_appIsQuitting)
        {
            return null;
        }

        if (null == s_instance)
        {
            GameObject go = new GameObject();
            go.name = "iOS_Delegate";

            s_instance = go.AddComponent(typeof(iOS_Delegate)) as iOS_Delegate;
        }

        return s_instance;
    }
    
    void OnDestroy()
    {
        // Only destroying the live singleton sets the flag; other copies leave it alone.
        if (s_instance == this)
            s_appIsQuitting = true;
    }
    
    #endregion

    #region MonoPInvokeCallback
    [MonoPInvokeCallbackAttribute(typeof(NativeDelegateNotification))]
    static public void DelegateFromNativeiOS(string param)
    {
    }
    #endregion

    #region Access Native Plugin

    //ios country code
    [DllImport("__Internal")]
    private static extern System.IntPtr Native_GetCountryCode();

    public string GetDeviceCountryCode()
    {
        // Reads the native C string as ANSI text into a managed string.
        return Marshal.PtrToStringAnsi(Native_GetCountryCode());
    }

	// Apple display property
	public int scaleFactor
	{
		get
		{
			// Always 1 in this getter.
			int result = 1;

			return result;
		}
	}
    #endregion
}
