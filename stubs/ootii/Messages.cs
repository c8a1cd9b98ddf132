// Stand-in for ootii Message Dispatcher (com.ootii.Messages): the game names the namespace in a using line but
// calls nothing from it; a namespace needs a type to exist in the stand-in assembly.
namespace com.ootii.Messages
{
	internal static class MessagesNamespace { }
}
