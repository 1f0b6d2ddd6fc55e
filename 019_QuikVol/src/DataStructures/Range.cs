namespace QuikVol.DataStructures
{
    /// <summary>
    /// The first and last X of a series' data.
    /// </summary>
    public class Range<TX, TY>
    {
        public TX minX;
        public TX maxX;
    }
}
