// Stands in for the trading server's client library TCQuoteAdvAPILib (a COM library not served here):
// written from this program's callers; it connects nowhere. Its Greeks engine is GreeksEngine.
using System.Collections.Generic;
using System.IO;
using TCoreTopics;
using TCQuoteWrapperAPILib;

namespace TCQuoteAdvAPILib
{
    // OnCommandMsg's delegate is the interop fragment that part 005 holds
    // (005_GreeksCalculators/src/TCQuoteAdvAPILib), built into this project.
    public delegate void _IQuoteAdvAPIEvents_OnStatusInfoUpdateEventHandler(string bstrType, int Status);

    public enum CommandMsgType
    {
        CMD_MSG_SDK_EVENT = 3,
    }

    public enum SDK_Event
    {
        SDK_EVENT_LOGIN_SUCCESS = 1,
    }

    public enum TCGreeksModel
    {
        TCGreeksModelType_TheoPrice = 0,
    }

    /// <summary>
    /// The advanced quote client (the Greeks engine). It keeps the Greeks options, spreads and
    /// settings it is handed; a connect reports the sign-in event (CMD_MSG_SDK_EVENT,
    /// SDK_EVENT_LOGIN_SUCCESS). The engine state is the core's, one for every program on the
    /// machine (the launcher starts the engine, the apps read it): the file GreeksEngine.status in
    /// the topic bus's folder (TopicBus.cs) while started; with no folder, one for the process. A
    /// file left by a launcher that ended stays, as the core's engine runs on after the launcher.
    /// A custom Greeks setting goes to the core's Greeks engine, which answers it (GreeksEngine).
    /// </summary>
    public class QuoteAdvAPI
    {
        static QuoteAdvAPI()
        {
            TCQuoteAPIEx.GreeksSubscribed += GreeksEngine.Answer;
        }

        public event _IQuoteAdvAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _IQuoteAdvAPIEvents_OnStatusInfoUpdateEventHandler OnStatusInfoUpdate;

        private readonly object _lock = new object();
        private readonly Dictionary<string, GreeksParameters> _greeksOptions = new Dictionary<string, GreeksParameters>();
        private readonly Dictionary<string, Spread> _spreads = new Dictionary<string, Spread>();
        // The engine state when there is no shared folder: only what this process started.
        private static volatile int _engineStatus;

        private string _hostAddress;
        private string _systemName;
        private bool _isConnected;

        private string _customGreeksSetting;

        public int Connect(string hostAddress, string systemName)
        {
            _hostAddress = hostAddress;
            _systemName = systemName;
            _isConnected = true;
            OnCommandMsg?.Invoke((int)CommandMsgType.CMD_MSG_SDK_EVENT, (int)SDK_Event.SDK_EVENT_LOGIN_SUCCESS, "");
            return 0;
        }

        public void Disconnect()
        {
            _isConnected = false;
        }

        /// <summary>0 while the core's engine is stopped (TCGES_DISABLED), 1 once a program started it.</summary>
        public int GreekEngineStatus()
        {
            string file = EngineFile();
            return file == null ? _engineStatus : File.Exists(file) ? 1 : 0;
        }

        public void StartGreekEngine()
        {
            string file = EngineFile();
            if (file == null) _engineStatus = 1;
            else File.WriteAllText(file, "1");
        }

        public void StopGreekEngine()
        {
            string file = EngineFile();
            if (file == null) _engineStatus = 0;
            else File.Delete(file);
        }

        // The core's engine state in the shared folder; null when there is none.
        private static string EngineFile()
        {
            string folder = TopicBus.Folder();
            return folder == null ? null : Path.Combine(folder, "GreeksEngine.status");
        }

        /// <summary>Keeps a copy of the options for a Greeks setting and symbol type.</summary>
        public void SetGreeksOptions(string greeksID, int symbolType, GreeksParameters parameters)
        {
            if (parameters == null) return;
            lock (_lock) _greeksOptions[greeksID + "|" + symbolType] = parameters.Copy();
        }

        /// <summary>Fills in the options kept for a Greeks setting and symbol type; leaves them as they are if none.</summary>
        public void GetGreeksOptions(string greeksID, int symbolType, GreeksParameters parameters)
        {
            if (parameters == null) return;
            lock (_lock)
                if (_greeksOptions.TryGetValue(greeksID + "|" + symbolType, out var kept))
                    kept.CopyTo(parameters);
        }

        public void SetCustomGreeksSetting(string setting)
        {
            _customGreeksSetting = setting;
            GreeksEngine.Request(setting);
        }

        /// <summary>Keeps a spread under its symbol.</summary>
        public void EditSpread(string symbol, string symbolName, Spread spread)
        {
            lock (_lock) _spreads[symbol ?? ""] = spread;
        }

        /// <summary>The server's instrument table is not here: "".</summary>
        public string GetInstrumentInfo(string type, string symbol) => "";
    }

    public class GreeksParameters
    {
        public string GreeksName { get; set; }
        public int Model { get; set; }
        public int UnderlyingType { get; set; }
        public int VolatilityForCalculation { get; set; }
        public int AveragedVolatility { get; set; }
        public long InterestRate { get; set; }
        public string ExtCommands { get; set; }

        internal GreeksParameters Copy()
        {
            var copy = new GreeksParameters();
            CopyTo(copy);
            return copy;
        }

        internal void CopyTo(GreeksParameters to)
        {
            to.GreeksName = GreeksName; to.Model = Model; to.UnderlyingType = UnderlyingType;
            to.VolatilityForCalculation = VolatilityForCalculation; to.AveragedVolatility = AveragedVolatility;
            to.InterestRate = InterestRate; to.ExtCommands = ExtCommands;
        }
    }

    /// <summary>A spread symbol built from up to five legs by a formula.</summary>
    public class Spread
    {
        public string Symbol { get; set; }
        public string SymbolName { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string SymbolC { get; set; }
        public string SymbolD { get; set; }
        public string SymbolE { get; set; }
        public string Formula { get; set; }
        public int Storage { get; set; }
    }
}
