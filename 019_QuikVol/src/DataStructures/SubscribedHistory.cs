namespace QuikVol.DataStructures
{
    /// <summary>
    /// A request made to the quote service: the spread (or symbol) and the start and end it was
    /// asked with, which the answer carries back.
    /// </summary>
    public class SubscribedHistory
    {
        public string SpreadName { get; set; }
        public int StartTime { get; set; }
        public int EndTime { get; set; }
    }
}
