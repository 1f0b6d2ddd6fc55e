using System.Collections.Generic;
using System.Windows;

namespace APPManager.ModuleSystem
{
    /// <summary>Kinds of the trade pop-up messages the status bar carries.</summary>
    public enum PopupMessageType
    {
        IntallProduct_Info,
    }

    /// <summary>
    /// What a pop-up message shows: its owner, kind, text, title, the answer each button gives
    /// and the answer a finished count-down gives.
    /// </summary>
    public class PopupMessageProperty
    {
        public object Owner { get; }
        public PopupMessageType MessageType { get; }
        public string Message { get; }
        public string MessageTitle { get; set; }
        public string LinkText { get; }
        public Dictionary<MessageBoxResult, string> ButtonResults { get; }
        public MessageBoxResult CountDownButtonResult { get; }

        public PopupMessageProperty(object owner, PopupMessageType messageType, string message, string messageTitle, string linkText,
            Dictionary<MessageBoxResult, string> buttonResults, MessageBoxResult countDownButtonResult)
        {
            Owner = owner;
            MessageType = messageType;
            Message = message;
            MessageTitle = messageTitle;
            LinkText = linkText;
            ButtonResults = buttonResults;
            CountDownButtonResult = countDownButtonResult;
        }

        /// <summary>An information message has one button, OK.</summary>
        public static Dictionary<MessageBoxResult, string> GetDefaultButtonResultsDic(PopupMessageType messageType)
        {
            return new Dictionary<MessageBoxResult, string> { { MessageBoxResult.OK, "OK" } };
        }

        public static MessageBoxResult GetDefaultCountDownButtonResult(PopupMessageType messageType)
        {
            return MessageBoxResult.OK;
        }
    }

    /// <summary>A pop-up message built from its property.</summary>
    public class PopupMessage
    {
        public PopupMessageProperty Property { get; }

        public PopupMessage(PopupMessageProperty property)
        {
            Property = property;
        }
    }
}
