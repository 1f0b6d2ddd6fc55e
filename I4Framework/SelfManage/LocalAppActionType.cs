namespace I4Framework.SelfManage
{
    /// <summary>
    /// The lParam of the launcher's "AppManager_Command" topic to a running app. FOCUS_APP is its
    /// forced update (2), which carries {"appid", "ver"}: the app it names is covered until it is
    /// replaced. Its other codes (1 an update notice, 3 language, 4, 6 system update, 7 close) are
    /// handed on as framework messages. The launcher in this source sends no RESTORE or MINIMIZE,
    /// so they take codes it does not use.
    /// </summary>
    public enum LocalAppActionType
    {
        OPEN_APP = 0,
        FOCUS_APP = 2,
        RESTORE = 8,
        MINIMIZE = 9
    }
}
