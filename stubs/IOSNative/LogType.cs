// Stand-in for UnityEngine.LogType (Unity core enum), which only the game's iOS payment code names, through ISN_Logger.
namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }
}
