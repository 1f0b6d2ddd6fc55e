using System.Runtime.InteropServices;
namespace TCQuoteWrapperAPILib
{
	// Event delegate '_ITCQuoteAPIExEvents_OnCommandMsgEventHandler'.
	public delegate void _ITCQuoteAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In, MarshalAs(UnmanagedType.BStr)] string MsgString);
	// Event delegate '_ITCQuoteAPIExEvents_OnQuoteDataEventHandler'.
	public delegate void _ITCQuoteAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [MarshalAs(UnmanagedType.IDispatch), In] object QuoteData);
	// Event delegate '_ITCQuoteAPIExEvents_OnSetTopicEventHandler'.
	public delegate void _ITCQuoteAPIExEvents_OnSetTopicEventHandler([In, MarshalAs(UnmanagedType.BStr)] string strTopic, [In] int lParam, [In, MarshalAs(UnmanagedType.BStr)] string strParam, [In, MarshalAs(UnmanagedType.Struct)] ref object pvParam);
	// Event delegate '_ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler'.
	public delegate void _ITCQuoteAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
}
