// Stand-in for Unity's Android bridge (UnityEngine.AndroidJavaClass/AndroidJavaObject): a plain device with no
// network country (GAME_COUNTRY names one, e.g. de) and no other apps installed. Objects asked for are blank; strings are empty.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		readonly string m_name;
		public AndroidJavaObject(string name, params object[] args) { m_name = name; }

		public T GetStatic<T>(string field) => Answer<T>(field);
		public T Call<T>(string method, params object[] args) => method == "getLaunchIntentForPackage" ? default(T)
			: method == "getNetworkCountryIso" ? (T)(object)(Environment.GetEnvironmentVariable("GAME_COUNTRY") ?? "") : Answer<T>(method);
		public void Call(string method, params object[] args) { }

		static T Answer<T>(string name)
		{
			if (typeof(T) == typeof(string)) return (T)(object)"";
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(name);
			return default(T);
		}

		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string name) : base(name) { }
	}
}
