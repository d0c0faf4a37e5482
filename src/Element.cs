/*
 * Selectable strike elements, whose numeric values travel as ints in the spawn RPC.
 */
namespace MTClasses
{
    internal enum Element
    {
        Lightning = 0,
        Wind = 1,
        Fire = 2
    }
}
