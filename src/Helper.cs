/*
 * Collects static helpers for an Android Unity game: device queries through Android Java calls,
 * BinaryFormatter serialization, TripleDES encryption of byte arrays, and DOTween-driven fades,
 * scaling and number counters on UI hierarchies. Encrypted text resources are read in three
 * chained steps: Resources.Load, then Decrypt with a passphrase built from DataManager.SL_VERSION,
 * then Deserialize back to a string. Any such asset must therefore have been produced by
 * SerializeToByteArray followed by Encrypt with the same passphrase. The number counters keep
 * their in-progress value on a temporary child object named "text_temp", which the update and
 * finish callbacks find again by name. The assert helpers log an exception with a trimmed stack
 * trace instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public static class Helper
{
    /// <summary>
    /// Reaches the Android TelephonyManager through the current Unity activity and returns the
    /// country code of the registered network, or an empty string when Android reports none.
    /// </summary>
    public static string get_country_code()
    {
        using (AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity"))
        {
            // TELEPHONY_SERVICE is read as a static string constant from the activity's class and
            // passed to getSystemService to get the telephony service.
            using (AndroidJavaObject telephonyManager = activity.Call<AndroidJavaObject>("getSystemService", activity.GetStatic<string>("TELEPHONY_SERVICE")))
            {
                string countryCode = telephonyManager.Call<string>("getNetworkCountryIso");

                if (!string.IsNullOrEmpty(countryCode))
                {
                    return countryCode;
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Treats a package as installed when Android returns a launch intent for it; a package with no
    /// launchable activity also yields null here and so counts as not installed.
    /// </summary>
    public static bool IsAppInstalled(string bundleID)
    {
        AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject ca = up.GetStatic<AndroidJavaObject>("currentActivity");

        AndroidJavaObject packageManager = ca.Call<AndroidJavaObject>("getPackageManager");

        AndroidJavaObject launchIntent = null;

        // An exception from the Java call is only logged, so launchIntent stays null and the
        // method returns false.
        try
        {
            launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleID);
        }
        catch (System.Exception e)
        {
            Debug.Log("exception" + e.Message);
        }

        if (launchIntent == null)
            return false;
        else
            return true;
    }

    /// <summary>
    /// Copies by serializing to memory and reading the bytes back, so obj and everything it
    /// references must be marked serializable or Serialize throws.
    /// </summary>
    public static T DeepCopy<T>(T obj)
    {
        System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        using (MemoryStream ms = new MemoryStream())
        {
            formatter.Serialize(ms, obj);
            // Serialize leaves the stream positioned at its end; without rewinding, Deserialize
            // would start reading past the data.
            ms.Position = 0;
            return (T)formatter.Deserialize(ms);
        }
    }

    /// <summary>
    /// Extension method on any object; null input yields null rather than an empty array.
    /// </summary>
    public static byte[] SerializeToByteArray(this object obj)
    {
        if (obj == null)
        {
            return null;
        }

        var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        using (var ms = new MemoryStream())
        {
            bf.Serialize(ms, obj);
            // ToArray returns the whole written buffer regardless of the current stream position.
            return ms.ToArray();
        }
    }

    /// <summary>
    /// Reverses SerializeToByteArray; the cast throws when the stored object is not a T, and null
    /// input returns null.
    /// </summary>
    public static T Deserialize<T>(this byte[] byteArray) where T : class
    {
        if (byteArray == null)
        {
            return null;
        }

        using (var memStream = new MemoryStream())
        {
            var binForm = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            memStream.Write(byteArray, 0, byteArray.Length);
            // Rewinds after Write so that deserialization reads from the first byte.
            memStream.Seek(0, SeekOrigin.Begin);
            var obj = (T)binForm.Deserialize(memStream);
            return obj ;
        }
    }

    /// <summary>
    /// Derives a 16-byte key by MD5-hashing the UTF-8 passphrase, which TripleDES takes as a
    /// two-part key, and encrypts the whole array in one call. With PKCS7 the output is the input
    /// length rounded up to the next multiple of 8, so 10 bytes become 16 and 8 bytes also become
    /// 16.
    /// </summary>
    public static byte[] Encrypt(byte[] _data, string _hash)
    {
        using (MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider())
        {
            byte[] key = md5CryptoServiceProvider.ComputeHash(System.Text.Encoding.UTF8.GetBytes(_hash));
            using (TripleDESCryptoServiceProvider tDESCryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                tDESCryptoServiceProvider.Key = key;
                tDESCryptoServiceProvider.Mode = CipherMode.ECB;
                tDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform cryptoTransform = tDESCryptoServiceProvider.CreateEncryptor())
                {
                    return cryptoTransform.TransformFinalBlock(_data, 0, _data.Length);
                }
            }
        }
    }

    /// <summary>
    /// Mirror of Encrypt with identical key derivation, mode and padding; the passphrase must match
    /// the one used to encrypt, character for character.
    /// </summary>
    public static byte[] Decrypt(byte[] _data, string _hash)
    {
        using (MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider())
        {
            byte[] key = md5CryptoServiceProvider.ComputeHash(System.Text.Encoding.UTF8.GetBytes(_hash));
            using (TripleDESCryptoServiceProvider tDESCryptoServiceProvider = new TripleDESCryptoServiceProvider())
            {
                tDESCryptoServiceProvider.Key = key;
                tDESCryptoServiceProvider.Mode = CipherMode.ECB;
                tDESCryptoServiceProvider.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform cryptoTransform = tDESCryptoServiceProvider.CreateDecryptor())
                {
                    return cryptoTransform.TransformFinalBlock(_data, 0, _data.Length);
                }
            }
        }
    }
    /// <summary>
    /// filename is a path under a Resources folder without extension; the method returns null when
    /// no TextAsset is found there.
    /// </summary>
    public static string getTextFromEncryptedResource(string filename, string key)
    {
        // Load our file
        TextAsset asset = Resources.Load<TextAsset>(filename);
        if (asset == null)
            return null;
        // The passphrase joins the literal prefix, DataManager.SL_VERSION, key and the literal
        // suffix, so assets encrypted for one version value decrypt only with that same value.
        string dec = Deserialize<string>(Decrypt(asset.bytes, "Event." + DataManager.SL_VERSION + key + "Happy~!"));

        return dec;

    }

    public static string getTextFromEncryptedResource2(string filename, string key)
    {
        // Load our file
        TextAsset asset = Resources.Load<TextAsset>(filename);
        if (asset == null)
            return null;
        // Differs from getTextFromEncryptedResource only in the prefix of the passphrase, so
        // assets made for one method cannot be read by the other.
        string dec = Deserialize<string>(Decrypt(asset.bytes, "Guest." + DataManager.SL_VERSION + key + "Happy~!"));

        return dec;
    }

	/// <summary>
	/// Evaluates a one-dimensional cubic Bezier in Bernstein form at t: t = 0 gives a, t = 1 gives
	/// d. For example a = 0, b = 0, c = 1, d = 1 at t = 0.5 gives 0.125·0 + 0.375·0 + 0.375·1 +
	/// 0.125·1 = 0.5.
	/// </summary>
	public static float bezierat_in(float a, float b, float c, float d, float t)
    {
        return Mathf.Pow((1 - t), 3) * a +
				3 * t * Mathf.Pow((1 - t), 2) * b +
				3 * Mathf.Pow(t, 2) * (1 - t) * c +
				Mathf.Pow(t, 3) * d;
    }
    /// <summary>
    /// Replaces only the alpha of every Image, RawImage, SpriteRenderer and legacy Text on trParent
    /// and its descendants, inactive ones included, keeping each RGB value.
    /// </summary>
    public static void set_cascade_opacity(Transform trParent, float fTo)
    {
        Image[] arrImage = trParent.GetComponentsInChildren<Image>(true);
        for (int i = 0; i < arrImage.Length; i++)
        {
            arrImage[i].color = new Color(arrImage[i].color.r, arrImage[i].color.g, arrImage[i].color.b, fTo);
        }

        RawImage[] arrRawImage = trParent.GetComponentsInChildren<RawImage>(true);
        for (int i = 0; i < arrRawImage.Length; i++)
        {
            arrRawImage[i].color = new Color(arrRawImage[i].color.r, arrRawImage[i].color.g, arrRawImage[i].color.b, fTo);
        }
        
        SpriteRenderer[] arrSpriteRenderer = trParent.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < arrSpriteRenderer.Length; i++)
        arrSpriteRenderer[i].color = new Color(arrSpriteRenderer[i].color.r, arrSpriteRenderer[i].color.g, arrSpriteRenderer[i].color.b, fTo);

        Text[] arrText = trParent.GetComponentsInChildren<Text>(true);
        for (int i = 0; i < arrText.Length; i++)
        {
            arrText[i].color = new Color(arrText[i].color.r, arrText[i].color.g, arrText[i].color.b, fTo);
        }
    }

    /// <summary>
    /// Starts one independent fade per component; with isLoop the loop count -1 repeats forever,
    /// going yoyo between each component's starting alpha and fTo. Tweens already running on the
    /// same components are not stopped first.
    /// </summary>
    public static void tween_cascade_opacity(Transform trParent, float fTo, float fDuration, bool isLoop = false)
    {
        Image[] arrImage = trParent.GetComponentsInChildren<Image>(true);

        for (int i = 0; i < arrImage.Length; i++)
        {
            if (isLoop)
                arrImage[i].DOFade(fTo, fDuration).SetLoops(-1, LoopType.Yoyo);
            else
                arrImage[i].DOFade(fTo, fDuration);
        }

        RawImage[] arrRawImage = trParent.GetComponentsInChildren<RawImage>(true);
        for (int i = 0; i < arrRawImage.Length; i++)
        {
            if (isLoop)
                arrRawImage[i].DOFade(fTo, fDuration).SetLoops(-1, LoopType.Yoyo);
            else
                arrRawImage[i].DOFade(fTo, fDuration);
        }

        SpriteRenderer[] arrSpriteRenderer = trParent.GetComponentsInChildren<SpriteRenderer>(true);
        for (int i = 0; i < arrSpriteRenderer.Length; i++)
        {
            if (isLoop)
                arrSpriteRenderer[i].DOFade(fTo, fDuration).SetLoops(-1, LoopType.Yoyo);
            else
                arrSpriteRenderer[i].DOFade(fTo, fDuration);
        }


        Text[] arrText = trParent.GetComponentsInChildren<Text>(true);
        for (int i = 0; i < arrText.Length; i++)
        {
            if (isLoop)
                arrText[i].DOFade(fTo, fDuration).SetLoops(-1, LoopType.Yoyo);
            else
                arrText[i].DOFade(fTo, fDuration);
        }
    }

    /// <summary>
    /// Snaps the uniform scale to fFrom before tweening to fTo, so the animation always starts from
    /// fFrom; the default OutBack ease briefly overshoots fTo before settling.
    /// </summary>
    public static void tween_scale(Transform trTarget, float fFrom, float fTo, float fDuration, Ease eEase = Ease.OutBack)
    {
        trTarget.transform.localScale = new Vector3(fFrom, fFrom, fFrom);
        trTarget.DOScale(fTo, fDuration).SetEase(eEase);
    }

    public static void tween_time_scale(int tweenId, float fTimeScale, bool playingTweensOnly = false)
    {
        // The null check covers the case where DOTween finds no tween with this id.
        List<Tween> tweenerList = DG.Tweening.DOTween.TweensById(tweenId, playingTweensOnly);
        if (null == tweenerList)
            return;

        for (int i = 0; i < tweenerList.Count; i++)
        {
            tweenerList[i].timeScale = fTimeScale;
        }
    }

    /// <summary>
    /// Counts the displayed number from `from` to `to` by tweening the world x position of a hidden
    /// child and printing that x on each update.
    /// </summary>
    public static void tween_number(Text targetText, long from, long to, float fDuration, string strPreFix = "", Ease easeType = Ease.Linear)
    {
        if (null == targetText)
            return;

        Transform temp = targetText.transform.Find("text_temp");
        if (null != temp)
        {
            // Kills the previous counter without completing it, so its finish callback does not
            // overwrite the text. Detaching matters because Destroy only takes effect at frame end
            // and Find would otherwise still return the old child.
            temp.DOKill(false);
            temp.parent = null;
            GameObject.Destroy(temp.gameObject);
        }

        GameObject objTemp = new GameObject("text_temp");
        objTemp.transform.SetParent(targetText.transform, false);
        // The value passes through a float position, so values above 16,777,216 show in rounded
        // steps while tweening; the final text is set exactly from `to`.
        objTemp.transform.position = new Vector3(from, 0, 0);

        objTemp.transform.DOMoveX(to, fDuration).OnUpdate(() => {
            cb_update_number(targetText, strPreFix);
        }).SetEase(easeType).OnComplete(() => {
            cb_number_finish(targetText, to, strPreFix);
        });
    }

    static void cb_update_number(Text objText, string strPreFix)
    {
        if (null == objText)
            return;

        // Truncates x to a long and formats with "n0", e.g. prefix "$" and x = 1234.7 display as
        // "$1,235"? No: truncation gives 1234, shown as "$1,234".
        objText.text = string.Format("{0}{1}", strPreFix, ((long)objText.transform.Find("text_temp").transform.position.x).ToString("n0"));
    }

    static void cb_number_finish(Text objText, long to, string strPreFix)
    {
        if (null == objText)
            return;

        // Writes the exact target value, then removes the helper child that carried the tween.
        objText.text = string.Format("{0}{1}", strPreFix, to.ToString("n0"));
        GameObject.Destroy(objText.transform.Find("text_temp").gameObject);
    }

    /// <summary>
    /// Same counter as the Text overload, for TextMeshPro text, with the same temporary child and
    /// callbacks.
    /// </summary>
    public static void tween_number(TextMeshProUGUI targetText, long from, long to, float fDuration, string strPreFix = "", Ease easeType = Ease.Linear)
    {
        if (null == targetText)
            return;

        Transform temp = targetText.transform.Find("text_temp");
        if (null != temp)
        {
            temp.DOKill(false);
            temp.parent = null;
            GameObject.Destroy(temp.gameObject);
        }

        GameObject objTemp = new GameObject("text_temp");
        objTemp.transform.SetParent(targetText.transform, false);
        objTemp.transform.position = new Vector3(from, 0, 0);

        objTemp.transform.DOMoveX(to, fDuration).OnUpdate(() => {
            cb_update_number(targetText, strPreFix);
        }).SetEase(easeType).OnComplete(() => {
            cb_number_finish(targetText, to, strPreFix);
        });
    }

    static void cb_update_number(TextMeshProUGUI objText, string strPreFix)
    {
        if (null == objText)
            return;

        objText.text = string.Format("{0}{1}", strPreFix, ((long)objText.transform.Find("text_temp").transform.position.x).ToString("n0"));
    }

    static void cb_number_finish(TextMeshProUGUI objText, long to, string strPreFix)
    {
        if (null == objText)
            return;

        objText.text = string.Format("{0}{1}", strPreFix, to.ToString("n0"));
        GameObject.Destroy(objText.transform.Find("text_temp").gameObject);
    }

    /// <summary>
    /// Rotates the vector by Euler angles in degrees; Unity applies z, then x, then y. For example
    /// (1, 0, 0) rotated by y = 90 gives (0, 0, -1).
    /// </summary>
    public static Vector3 Rotate(this Vector3 vector, float x, float y, float z)
    {
        return Quaternion.Euler(x, y, z) * vector;
    }

    public static Vector3 Rotate(this Vector3 vector, Vector3 eulerAngles)
    {
        return Quaternion.Euler(eulerAngles) * vector;
    }

    /// <summary>
    /// Adds a listener to every Button under objParent, inactive ones included, that passes that
    /// button to callback. Existing listeners are kept, so calling this twice registers callback
    /// twice.
    /// </summary>
    public static void alloc_callback(GameObject objParent, UnityEngine.Events.UnityAction<UnityEngine.UI.Button> callback)
    {
        Button[] btnAll = objParent.GetComponentsInChildren<Button>(true);
        for (int i = 0; i < btnAll.Length; i++)
        {
            // Copying into a variable declared inside the loop gives each lambda its own button;
            // capturing i would make every listener read the final index.
            Button btn = btnAll[i];
            btn.onClick.AddListener(() => { callback(btn); });
        }
    }

    internal static readonly string assertPrefix = "[ASSERT] ";

    /// <summary>
    /// Drops the first skipLine lines from the current stack trace; once no newline remains, the
    /// remaining iterations leave the text unchanged.
    /// </summary>
    public static string build_stack_trace(int skipLine)
    {
        string stack = UnityEngine.StackTraceUtility.ExtractStackTrace();
        for(;skipLine > 0; --skipLine)
        {
            int newLineIdx = stack.IndexOf(Environment.NewLine);
            if (newLineIdx != -1)
            {
                stack = stack.Substring(newLineIdx + 1);
            }
        }
        return stack;
    }

    /// <summary>
    /// Logs an exception carrying the "[ASSERT] " prefix and the stack trace but does not throw, so
    /// the caller keeps running after a failed condition.
    /// </summary>
    public static void assert(bool condition)
    {
        if (condition)
            return;

        // Skipping 2 removes the frames of build_stack_trace and assert so that the trace starts
        // at the caller.
        string stackTrace = build_stack_trace(2);

        UnityEngine.Debug.LogException(new System.Exception(assertPrefix + stackTrace));
    }

    public static void assert(bool condition, string message)
    {
        if (condition)
            return;

        string stackTrace = build_stack_trace(2);

        // The message is placed between the prefix and the trace, on its own line.
        UnityEngine.Debug.LogException(new System.Exception(assertPrefix + message + Environment.NewLine + stackTrace));
    }
}
