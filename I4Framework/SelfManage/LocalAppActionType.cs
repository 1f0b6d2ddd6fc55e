namespace I4Framework.SelfManage
{
    /// <summary>
    /// The lParam of the launcher's "AppManager_Command" topic to a running app: 1 carries
    /// {"appid", "ver"} of an app with an update; its other codes (2 forced update, 3 language,
    /// 4, 6 system update, 7 close) are handed on as framework messages. The launcher in this
    /// source sends no RESTORE or MINIMIZE, so they take codes it does not use.
    /// </summary>
    public enum LocalAppActionType
    {
        OPEN_APP = 0,
        FOCUS_APP = 1,
        RESTORE = 8,
        MINIMIZE = 9
    }
}
