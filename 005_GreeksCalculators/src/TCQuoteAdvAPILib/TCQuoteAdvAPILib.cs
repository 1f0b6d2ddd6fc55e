using System.Runtime.InteropServices;
namespace TCQuoteAdvAPILib
{
	// Event delegate 'QuoteAdvAPIEvents_OnCommandMsgEventHandler'.
	public delegate void _IQuoteAdvAPIEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In, MarshalAs(UnmanagedType.BStr)] string MsgString);
}
