/*
 * Enumerates an item's origin: undefined, built in or user defined, numbered zero to two.
 */
namespace SyLib{
	public enum MItemOrigin{
		Undefined = 0,
		BuiltIn = 1,
		UserDefined = 2
	}
}
