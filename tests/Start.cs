using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the start (example/) on an input script, as a fresh program each time: the game, the stand-ins and
/// the start load into their own context, so every static begins anew, and the player's files live in the
/// given folder. Returns what the run printed.
/// </summary>
public static class Start
{
	class Fresh : AssemblyLoadContext
	{
		public Fresh() : base(true) { }
		protected override Assembly Load(AssemblyName name)
		{
			string file = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
			// BinaryFormatter too: its type cache would hand a restart the last run's types for the saved player.
			return new[] { "Game", "Stubs", "Example", "System.Runtime.Serialization.Formatters" }.Contains(name.Name) ? LoadFromAssemblyPath(file) : null;
		}
	}

	public static string NewDataDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>A data folder whose player has already been made by a first run. A new player seeds Random from the
	/// clock (DataManager); a returning one keeps the engine's fixed seed, so a battle plays the same every time.</summary>
	public static string ReturningPlayer()
	{
		string dir = NewDataDir();
		Run(dir, "wait 1");
		return dir;
	}

	public static string Run(string dataDir, params string[] script) { return Run(dataDir, null, script); }

	/// <summary>As Run, but first runs the test's own code in the fresh context: it gets that context's stand-ins
	/// (e.g. to flip a stand-in's test-only switch there). The start itself never calls such a switch.</summary>
	public static string Run(string dataDir, Action<Assembly> inContext, params string[] script)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		TextWriter old = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		Exception error = null;
		// On a thread of its own, so a run that never ends fails its test instead of holding up the others.
		var run = new System.Threading.Thread(() =>
		{
			try
			{
				// Numbers print the same on every machine ("n0" gives 100,100,100).
				System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
				var context = new Fresh();
				using (context.EnterContextualReflection())
				{
					Assembly start = context.LoadFromAssemblyName(new AssemblyName("Example"));
					inContext?.Invoke(context.LoadFromAssemblyName(new AssemblyName("Stubs")));
					start.GetType("Program").GetMethod("Run").Invoke(null, new object[] { script });
				}
			}
			catch (Exception e) { error = e; }
		}) { IsBackground = true };
		try
		{
			run.Start();
			if (!run.Join(TimeSpan.FromMinutes(3))) throw new TimeoutException("The run did not end. It printed:\n" + output);
		}
		finally { Console.SetOut(old); }
		if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
		return output.ToString();
	}

	/// <summary>The start's printed values ("[start] X.y -> v" lines), each after the one before; the game's own log
	/// lines may come between them.</summary>
	public static void InOrder(string log, params string[] lines)
	{
		int at = 0;
		foreach (string line in lines) { at = log.IndexOf("[start] " + line + "\n", at); Assert.True(at >= 0, line + "\n" + log); at++; }
	}

	/// <summary>The whole numbers printed for a member, in order.</summary>
	public static int[] Values(string log, string member) => log.Split('\n').Where(l => l.StartsWith("[start] " + member + " -> "))
		.Select(l => int.Parse(l.Split(" -> ")[1])).ToArray();
}
