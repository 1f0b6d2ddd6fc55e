namespace I4Framework.SelfManage
{
    /// <summary>
    /// The lParam of the launcher's "AppManager_Command" topic to a running app: 1 carries
    /// {"appid", "ver"} of an app with an update; codes past these (6 system update, 7 close) are
    /// handed on as framework messages.
    /// </summary>
    public enum LocalAppActionType
    {
        OPEN_APP = 0,
        FOCUS_APP = 1,
        RESTORE = 2,
        MINIMIZE = 3
    }
}
