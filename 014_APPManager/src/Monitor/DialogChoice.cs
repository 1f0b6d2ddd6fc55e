namespace APPManager.Monitor
{
    /// <summary>DialogWindow types the monitor settings open.</summary>
    public static class DialogChoice
    {
        /// <summary>The notice shown when the remote-help program is not installed.</summary>
        public const int TeamViewer = 36;
    }
}
