// Stand-in for TBone Coroutines (TBoneCoroutines): the game names the namespace in a using line but calls nothing
// from it; a namespace needs a type to exist in the stand-in assembly.
namespace TBoneCoroutines
{
	internal static class TBoneCoroutinesNamespace { }
}
