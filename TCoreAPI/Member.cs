namespace TCoreAPI
{
    /// <summary>
    /// The signed-in member of the trading server.
    /// </summary>
    public static class Member
    {
        /// <summary>
        /// Member ID of the current sign-in, "" until the member login reports a connected
        /// member. Orders carry it (UserKey1) to tell who sent them.
        /// </summary>
        public static string MemberID = "";
    }
}
