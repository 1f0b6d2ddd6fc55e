/*
 * Declares two COM-visible IDispatch interfaces: one whose calls all take a system name first, and
 * one of event callbacks that hand Order, Margin and Position objects or strings back to the
 * client.
 */
using System;
using NLog;
using Newtonsoft.Json;
using NorbeNor.Model;
using System.Runtime.InteropServices;

namespace NorbeNor
{
    /// <summary>
    /// Late-bound clients bind through this fixed Guid and the DispIds, so changing either breaks
    /// existing callers.
    /// </summary>
    [Guid("535F8BA9-C378-4F93-98F5-68827795039B")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INorbeNorCom
    {
        /// <summary>
        /// Connect and SendOrder return int, and the two instrument queries return strings; the
        /// other calls return nothing, so their results reach the client only through the event
        /// interface.
        /// </summary>
        [DispId(1000)]
        int Connect(String SystemName);
        [DispId(1001)]
        void Logout(String SystemName);
        [DispId(1002)]
        int SendOrder(String SystemName, String strOrderInfo);
        [DispId(1003)]
        void DeleteOrder(String SystemName, String reportID);
        [DispId(1004)]
        void ReplaceOrder(String SystemName, string strOrderInfo);
        [DispId(1005)]
        void QueryMargins(String SystemName);
        [DispId(1006)]
        void QueryPositions(String SystemName);
        [DispId(1007)]
        void SetParam(String SystemName, String Key, String Val);
        [DispId(1008)]
        void GeneralQuery(String SystemName, String Key, String Val);
        [DispId(1009)]
        String QueryAllInstrument(String SystemName,String name);
        [DispId(1010)]
        String QueryInstrumentInfo(String SystemName, String symbol);
    }

    /// <summary>
    /// Event dispatch ids run from 101 to 106, a range separate from the 1000-1010 call ids.
    /// </summary>
    [Guid("E5977E62-8465-4262-A2AF-F8BFFA0B4DB5")]
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INorbeNorEvents
    {
        [DispId(101)]
        void OnReportReset();
        /// <summary>
        /// isReportReset travels with each report, alongside the separate OnReportReset event.
        /// </summary>
        [DispId(102)]
        void OnExecutionReport(Order order,bool isReportReset);
        [DispId(103)]
        void OnMarginUpdate(Margin margin);
        [DispId(104)]
        void OnPositionUpdate(Position position);
        [DispId(105)]
        void OnConnectionStatus(String SystemName,String s);
        [DispId(106)]
        void OnGeneralQuery(String SystemName, String s);
    }
}
