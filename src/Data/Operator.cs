/*
 * Comparison operators: equal, greater-or-equal and lower-or-equal, numbered from zero.
 */
namespace DormeVex.Data
{
    public enum Operator
    {
        equal = 0,
        greaterEqual = 1,
        lowerEqual = 2,
    }
}
