namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>Order sides as reports carry them (ExecutionReport.Side): 1 buy, 2 sell.</summary>
    public enum OrderBs
    {
        Buy = 1,
        Sell = 2
    }
}
