// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat): ObscuredPrefs, values XOR'ed with CryptoKey over UnityEngine.PlayerPrefs.
using System;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		const string Tag = "acs1:";

		public static string CryptoKey = "e806f6";
		/// <summary>Raised when a stored value does not decode with CryptoKey.</summary>
		public static Action onAlterationDetected;
		/// <summary>Kept for the game's hook; this stand-in has no device lock, so it is never raised.</summary>
		public static Action onPossibleForeignSavesDetected;

		public static void SetInt(string key, int value) { SetString(key, value.ToString(CultureInfo.InvariantCulture)); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			string s = Read(key);
			int v;
			if (s != null && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v))
				return v;
			if (s != null) Altered();
			return defaultValue;
		}

		public static void SetString(string key, string value)
		{
			PlayerPrefs.SetString(key, Convert.ToBase64String(Xor(Encoding.UTF8.GetBytes(Tag + value))));
		}

		public static string GetString(string key, string defaultValue = "")
		{
			string s = Read(key);
			return s ?? defaultValue;
		}

		public static void Save() { PlayerPrefs.Save(); }

		// Decoded value, or null when the key is missing or the stored text was not written with CryptoKey.
		static string Read(string key)
		{
			if (!PlayerPrefs.HasKey(key)) return null;
			try
			{
				string s = Encoding.UTF8.GetString(Xor(Convert.FromBase64String(PlayerPrefs.GetString(key, ""))));
				if (s.StartsWith(Tag, StringComparison.Ordinal)) return s.Substring(Tag.Length);
			}
			catch (FormatException) { }
			Altered();
			return null;
		}

		static void Altered()
		{
			if (onAlterationDetected != null) onAlterationDetected();
		}

		static byte[] Xor(byte[] data)
		{
			byte[] k = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(CryptoKey) ? "k" : CryptoKey);
			for (int i = 0; i < data.Length; i++) data[i] ^= k[i % k.Length];
			return data;
		}
	}
}

namespace CodeStage.AntiCheat.Storage
{
	// The game names this namespace in a using line but uses nothing from it; a namespace needs a type to exist.
	internal static class StorageNamespace { }
}
