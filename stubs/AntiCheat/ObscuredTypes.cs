// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): obscured values as plain serializable value types.
using System;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		/// <summary>
		/// This stub keeps the value in plain form in a public field, unlike Anti-Cheat Toolkit,
		/// whose obscured types hold it encrypted under a crypto key in memory.
		/// </summary>
		public int value;

		public ObscuredInt(int v) { value = v; }

		public static implicit operator ObscuredInt(int v) { return new ObscuredInt(v); }
		public static implicit operator int(ObscuredInt o) { return o.value; }
		public static ObscuredInt operator ++(ObscuredInt o) { return new ObscuredInt(o.value + 1); }
		public static ObscuredInt operator --(ObscuredInt o) { return new ObscuredInt(o.value - 1); }

		public bool Equals(ObscuredInt other) { return value == other.value; }
		public override bool Equals(object obj) { return obj is ObscuredInt o && o.value == value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
		public string ToString(string format) { return value.ToString(format); }
	}

	[Serializable]
	public struct ObscuredFloat : IEquatable<ObscuredFloat>
	{
		public float value;

		public ObscuredFloat(float v) { value = v; }

		public static implicit operator ObscuredFloat(float v) { return new ObscuredFloat(v); }
		public static implicit operator float(ObscuredFloat o) { return o.value; }
		public static ObscuredFloat operator ++(ObscuredFloat o) { return new ObscuredFloat(o.value + 1f); }
		public static ObscuredFloat operator --(ObscuredFloat o) { return new ObscuredFloat(o.value - 1f); }

		public bool Equals(ObscuredFloat other) { return value.Equals(other.value); }
		public override bool Equals(object obj) { return obj is ObscuredFloat o && o.value.Equals(value); }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }
		public string ToString(string format) { return value.ToString(format); }
	}

	/// <summary>A string with value semantics; the default value holds null, like an unset reference.</summary>
	[Serializable]
	public struct ObscuredString : IEquatable<ObscuredString>
	{
		public string value;

		public ObscuredString(string v) { value = v; }

		public static implicit operator ObscuredString(string v) { return new ObscuredString(v); }
		public static implicit operator string(ObscuredString o) { return o.value; }

		public bool Equals(ObscuredString other) { return string.Equals(value, other.value); }
		public override bool Equals(object obj) { return obj is ObscuredString o && string.Equals(o.value, value); }
		public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
		public override string ToString() { return value; }
	}
}
