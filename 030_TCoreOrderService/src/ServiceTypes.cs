using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;

// 028 (DaltaRio) queues its positions with this service's position commands and contexts.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DaltaRio")]

namespace TCoreOrderService
{
    // The commands the service's queues carry (OrderService.cs derives the margin and position
    // commands; each says its kind in its own CommandType), the kinds of report request, the
    // display rules and the topics.

    public abstract class MarginCommand
    {
    }

    public enum MarginCommandType
    {
        RemoveAccountMargins,
        AddAccountMargin,
        MarginRequest,
        MarginQuery,
    }

    internal abstract class PositionCommand
    {
    }

    internal enum PositionCommandType
    {
        RemoveAccountPositions,
        AddAccountPosition,
        AccountUpdate,
        PositionRequest,
        UpdatePositionTracker,
    }

    public enum ReportCommand
    {
        ExecutionReportRequest,
        FilledReportRequest,
        ActvieReportRequest,
        StrategyReportRequest,
    }

    /// <summary>
    /// The digit argument of TCoreConvertToDisplay that asks for a rule instead of a count of
    /// decimals.
    /// </summary>
    public enum DigitalFormatIndex
    {
        /// <summary>The decimals of the symbol's tick size.</summary>
        CommonWithSymbolDigit = -1,
        /// <summary>The tick size's decimals plus the average-price setting.</summary>
        AvgPriceShowDigitLength = -2,
        /// <summary>Whole numbers or two decimals, as the margin setting says.</summary>
        MarginIsInteger = -3,
    }

    /// <summary>The trading core's topics the service subscribes once connected (TradeApi_OnSetTopic).</summary>
    public static class TCoreTopicName
    {
        public static class Subscirbe
        {
            public static readonly string[] AllSubTopicName =
            {
                "ProcessMessageServiceTopicName",
                "App_AvgPriceShowDigitLength",
                "App_MarginIsInteger",
                "RETURN_USEDMARGIN",
                "InvestGroupSettingChange",
            };
        }
    }
}

namespace TCoreOrderService.Command
{
    /// <summary>Asks for the hedge pools of an account ("BrokerID-AccountID"; "-" for all).</summary>
    public class HedgePoolRequestCommand
    {
        public string BrokerID { get; set; } = string.Empty;

        public string AccountID { get; set; } = string.Empty;

        public string TxID { get; set; }

        public string ToChannelKey()
        {
            return $"{BrokerID}-{AccountID}";
        }

        public string ToAccountKey()
        {
            return $"{BrokerID}-{AccountID}";
        }
    }

    /// <summary>A hedge pool the server pushed, to be stored and told.</summary>
    public class AddHedgePoolCommand
    {
        public HedgePool HedgePool;
    }
}

namespace TCoreOrderService.Context
{
    public class HedgePoolCommandWorkSetContext : EPDedicatedEventBase
    {
        public override string Key { get; set; }
        public override object Value { get; set; }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class HedgePoolCommandStoreContext : EPDedicatedEventBase
    {
        public override string Key { get; set; }
        public override object Value { get; set; }
        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }
}
