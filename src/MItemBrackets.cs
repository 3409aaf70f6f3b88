/*
 * Enumerates three bracket states, numbered zero to two: none, invisible, visible.
 */
namespace SyLib{
	public enum MItemBrackets{
		None = 0,
		Invisible = 1,
		Visible = 2
	}
}
