// The packing step: each XML source in Resources/common/Data/src/<name>.xml becomes
// Resources/common/Data/<name>.bytes, made by the game's own Helper.SerializeToByteArray and
// Helper.Encrypt with the passphrase Helper.getTextFromEncryptedResource builds from <name>.
using System;
using System.IO;
using System.Runtime.CompilerServices;

static class Program
{
	static int Main()
	{
		string data = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source_path()), "..", "..", "Resources", "common", "Data"));
		string[] sources = Directory.GetFiles(Path.Combine(data, "src"), "*.xml");
		Array.Sort(sources, StringComparer.Ordinal);
		foreach (string source in sources)
		{
			string key = Path.GetFileNameWithoutExtension(source);
			byte[] bytes = Helper.Encrypt(Helper.SerializeToByteArray(File.ReadAllText(source)), "Event." + DataManager.SL_VERSION + key + "Happy~!");
			File.WriteAllBytes(Path.Combine(data, key + ".bytes"), bytes);
			Console.WriteLine("{0}.bytes  {1} bytes", key, bytes.Length);
		}
		return sources.Length > 0 ? 0 : 1;
	}

	// The folder of this file, so the step writes into the repository's Resources, not into a copy.
	static string source_path([CallerFilePath] string _path = "") { return _path; }
}
