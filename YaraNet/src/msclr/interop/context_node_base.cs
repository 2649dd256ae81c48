/*
 * Shared base for context nodes; its static _Needs_Context flag starts true.
 */
namespace msclr.interop
{
	// The base class of all types implementing context nodes.
	internal class context_node_base
	{
		public static bool _Needs_Context = true;

		public context_node_base()
		{
		}
	}
}
