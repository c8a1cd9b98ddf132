// Stand-in for Unity UI Extensions (UnityEngine.UI.Extensions): the game's scripts import the namespace but call nothing in it.
namespace UnityEngine.UI.Extensions
{
    internal static class Namespace { }
}
