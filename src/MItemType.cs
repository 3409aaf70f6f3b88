/*
 * Enumerates item kinds: undefined, operand, operator, function or bracket, implicitly numbered
 * zero to four.
 */
namespace SyLib{
    public enum MItemType
    {
        Undefined,
        Operand,
        Operator,
        Function,
        Bracket
    }
}
