// Stands in for the trading server's client library TCommonCSharpAPILib (not served here):
// written from this program's one caller (001's MainControl), which only keeps lists of it.
namespace TCommonCSharpAPILib
{
    /// <summary>An alert's colour setting; the caller reads none of its fields.</summary>
    public class AlertColorData
    {
    }
}
