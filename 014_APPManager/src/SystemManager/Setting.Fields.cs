/*
 * Holds the shared static state of the Setting control: a static self reference, string-keyed
 * offset and order-security tables, alert text and timing settings, a sound player and timer for
 * quote alerts, readiness flags, and an execution-state flag enum.
 */
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    public partial class Setting : UserControl
    {
        /// <summary>
        /// Static, so every Setting instance and other class sees the same reference, which stays
        /// null until assigned.
        /// </summary>
        public static Setting self = null;

        public static Dictionary<string, double> systemSetting_offset = new Dictionary<string, double>();

        /// <summary>
        /// Each string key maps to a whole list of items, not a single item.
        /// </summary>
        public static Dictionary<string, List<TCTradeAdvAPILib.OrderSecurityItem>> dict_orderSecurityItem = new Dictionary<string, List<TCTradeAdvAPILib.OrderSecurityItem>>();

        public static bool flag_abort_db_move = false;

        private static string AlertAllCum = "";

        private static string AlertPartCum = "";

        private static string AlertAllCumSound = "";

        private static string AlertOrderFail = "";

        private static string AlertOrderFailSound = "";

        private static string AlertOrderSuccess = "";

        private static string AlertOrderSuccessSound = "";

        private static string AlertOrderNoResponse = "";

        /// <summary>
        /// Time settings start at zero and their unit is set by whatever code assigns them.
        /// </summary>
        private static int AlertOrderNoResponseTime = 0;

        private static string AlertMarketNoResponse = "";

        private static int AlertMarketNoResponseTime = 0;

        private static string AlertMessage = "";

        private static int AlertMessageTime = 0;

        private static string AlertMessageSound = "";

        private static string AlertMessageSoundFile = "";

        /// <summary>
        /// Both start null, so neither exists until code assigns one.
        /// </summary>
        private static SoundPlayer soundPlayer_quoteAlert = null;

        private static System.Threading.Timer quoteAlertTimer = null;

        public static bool waiting_get_orderSecurity = false;

        public static bool is_COMMAND_MSG_PERMISSION_READY = false;

        /// <summary>
        /// [Flags] lets values be OR-combined, matching Win32 SetThreadExecutionState bits;
        /// ES_CONTINUOUS | ES_SYSTEM_REQUIRED gives 2147483649.
        /// </summary>
        [Flags]
        private enum EXECUTION_STATE : uint
        {
            ES_SYSTEM_REQUIRED = 1u,
            ES_DISPLAY_REQUIRED = 2u,
            ES_AWAYMODE_REQUIRED = 64u,
            ES_CONTINUOUS = 2147483648u
        }
    }
}
