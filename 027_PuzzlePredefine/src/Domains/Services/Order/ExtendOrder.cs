namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// A stop or other conditional order that the order service keeps by ReportID.
    /// </summary>
    public class ExtendOrder
    {
    }
}
