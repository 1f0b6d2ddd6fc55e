/*
 * Kinds of tree node, with fixed values: none (0), exchange (1), class (2).
 */
namespace SymbolPicker.ViewModels
{
    internal enum NodeTypeEnum
    {
        None = 0,
        Exchange = 1,
        Class = 2
    }
}
