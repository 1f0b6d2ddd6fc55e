namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// What a position update carries, stored as int in Position.iUpdateType: the trade client's
    /// account data type the order service read it as (33 exchange totals, 14 closed detail,
    /// 6 open detail, 7 summary).
    /// </summary>
    public enum RtnPosiType
    {
        Sim = 33,
        Base = 14,
        Position = 6,
        Review = 7
    }
}
