namespace APPManager
{
    /// <summary>Why MainContent.ProcessRunning checks an app's processes (its actionType: 1 start, 2 stop).</summary>
    public enum AlertMode
    {
        Update = 2,
    }
}
