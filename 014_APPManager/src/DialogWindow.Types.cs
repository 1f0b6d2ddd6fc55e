namespace APPManager
{
    public partial class DialogWindow
    {
        /// <summary>Named DialogWindow types (the constructor takes the type as an int).</summary>
        public static class DialogType
        {
            /// <summary>"Closing system...", without buttons.</summary>
            public const int PopupMessageBox = 31;
            /// <summary>The member signed in elsewhere: a notice with one button.</summary>
            public const int LoginDuplicate = 24;
            /// <summary>"You are closing system", OK or Cancel.</summary>
            public const int ConfirmMessageBox = 17;
            /// <summary>The history downloader is open: close it now or cancel.</summary>
            public const int OnOff = 43;
            /// <summary>MultiCharts is running: kill the processes or cancel.</summary>
            public const int MCRunning = 42;
        }
    }

    public partial class DialogWindow
    {
        /// <summary>DialogWindow types named after their layout.</summary>
        public static class WindowType
        {
            /// <summary>A message (text3) with OK and Cancel.</summary>
            public const int Three = 3;
        }
    }

    /// <summary>DialogWindow types named after the text they show.</summary>
    public static class DialogWindowResourceString
    {
        /// <summary>The number of trade accounts reached the limit ([LIMIT] is the parameter).</summary>
        public const int ReLoginAndCheckTradeAccount = 84;
    }
}
