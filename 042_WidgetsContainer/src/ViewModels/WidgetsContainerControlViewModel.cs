/*
 * Holds the status lights and clock strings for the container's view. Callers report a status per
 * channel through SetLightColor, and each channel setter then recomputes that channel's text and
 * brush and the combined StatusAll; the quote and message setters also recompute the combined
 * StatusQuoteAndMessage. Statuses 1, 0 and -1 map to green, orange and red, and every other value,
 * including the initial -100, maps to gray and empty text. The combined values are written only by
 * the Update methods, and their brushes are refreshed only when a channel setter calls them.
 * UpdateMenuTime separately refreshes the local and offset server clock strings.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

namespace WidgetsContainer.ViewModels
{
    public class WidgetsContainerControlViewModel : Prism.Mvvm.BindableBase
    {

        /// <summary>
        /// Combined state of all three channels, written by UpdateStatusAll; assigning it directly
        /// does not refresh BrushAll.
        /// </summary>
        private int _StatusAll;
        public int StatusAll
        {
            get { return _StatusAll; }
            set
            {
                if (_StatusAll == value)
                    return;
                SetProperty(ref _StatusAll, value);

            }
        }

        /// <summary>
        /// Combined state of the quote and message channels, written by
        /// UpdateStatusQuoteAndMessage; like StatusAll, its setter leaves its brush alone.
        /// </summary>
        private int _StatusQuoteAndMessage;
        public int StatusQuoteAndMessage
        {
            get { return _StatusQuoteAndMessage; }
            set
            {
                if (_StatusQuoteAndMessage == value)
                    return;
                SetProperty(ref _StatusQuoteAndMessage, value);


            }
        }

        /// <summary>
        /// Starts at -100, so the trade light stays gray until a different status arrives; the
        /// brush field also starts gray to match.
        /// </summary>
        private int _StatusTrade = -100;
        public int StatusTrade
        {
            get { return _StatusTrade; }
            set
            {

                if (_StatusTrade == value)
                    return;

                // Order matters: UpdateStatusAll must run before UpdateBrushAll, which reads
                // StatusAll. The string and channel brush only read StatusTrade.
                SetProperty(ref _StatusTrade, value);
                UpdateStatusTradeString();
                UpdateStatusAll();
                UpdateBrushTrade();
                UpdateBrushAll();


            }
        }
        private int _StatusQuote = -100;
        public int StatusQuote
        {
            get { return _StatusQuote; }
            set
            {
                if (_StatusQuote == value)
                    return;

                // Quote feeds both combined states, so after its own string and brush it refreshes
                // StatusAll then BrushAll, and StatusQuoteAndMessage then BrushQuoteAndMessage,
                // each value before the brush that reads it.
                SetProperty(ref _StatusQuote, value);

                UpdateStatusQuoteString();
                UpdateStatusAll();
                UpdateBrushQuote();
                UpdateBrushAll();
                UpdateStatusQuoteAndMessage();
                UpdateBrushQuoteAndMessage();

            }
        }
        private int _StatusMessage = -100;
        public int StatusMessage
        {
            get { return _StatusMessage; }
            set
            {

                if (_StatusMessage == value)
                    return;

                // Same sequence as StatusQuote, because the message channel also feeds both
                // combined states.
                SetProperty(ref _StatusMessage, value);

                UpdateStatusMessageString();
                UpdateStatusAll();
                UpdateBrushMessage();
                UpdateBrushAll();
                UpdateStatusQuoteAndMessage();
                UpdateBrushQuoteAndMessage();


            }
        }



        /// <summary>
        /// Text for the trade status, written by UpdateStatusTradeString; it stays null until
        /// StatusTrade first changes.
        /// </summary>
        private string _StatusTradeString;
        public string StatusTradeString
        {
            get { return _StatusTradeString; }
            set
            {
                if (_StatusTradeString == value)
                    return;
                SetProperty(ref _StatusTradeString, value);

            }
        }

        private string _StatusQuoteString;
        public string StatusQuoteString
        {
            get { return _StatusQuoteString; }
            set
            {
                if (_StatusQuoteString == value)
                    return;
                SetProperty(ref _StatusQuoteString, value);

            }
        }

        private string _StatusMessageString;
        public string StatusMessageString
        {
            get { return _StatusMessageString; }
            set
            {
                if (_StatusMessageString == value)
                    return;
                SetProperty(ref _StatusMessageString, value);

            }
        }



        /// <summary>
        /// Shared brushes parsed once from hex colors. Each Update brush method uses brush_green
        /// for 1, brush_orange for 0 and brush_red for -1.
        /// </summary>
        public static SolidColorBrush brush_red = new BrushConverter().ConvertFromString("#D0492D") as SolidColorBrush;
        public static SolidColorBrush brush_orange = new BrushConverter().ConvertFromString("#EA8223") as SolidColorBrush;
        public static SolidColorBrush brush_green = new BrushConverter().ConvertFromString("#68AC4E") as SolidColorBrush;

        /// <summary>
        /// The setter compares by reference, so assigning the same shared brush again raises no
        /// notification.
        /// </summary>
        private SolidColorBrush _BrushTrade = Brushes.Gray;
        public SolidColorBrush BrushTrade
        {
            get { return _BrushTrade; }
            set
            {
                if (_BrushTrade == value)
                    return;
                SetProperty(ref _BrushTrade, value);

            }
        }

        private SolidColorBrush _BrushQuote = Brushes.Gray;
        public SolidColorBrush BrushQuote
        {
            get { return _BrushQuote; }
            set
            {
                if (_BrushQuote == value)
                    return;
                SetProperty(ref _BrushQuote, value);

            }
        }

        private SolidColorBrush _BrushMessage = Brushes.Gray;
        public SolidColorBrush BrushMessage
        {
            get { return _BrushMessage; }
            set
            {
                if (_BrushMessage == value)
                    return;
                SetProperty(ref _BrushMessage, value);

            }
        }

        /// <summary>
        /// Color of the overall light, derived from StatusAll by UpdateBrushAll.
        /// </summary>
        private SolidColorBrush _BrushAll = Brushes.Gray;
        public SolidColorBrush BrushAll
        {
            get { return _BrushAll; }
            set
            {
                if (_BrushAll == value)
                    return;
                SetProperty(ref _BrushAll, value);

            }
        }





        /// <summary>
        /// Color of the combined quote and message light, derived from StatusQuoteAndMessage.
        /// </summary>
        private SolidColorBrush _BrushQuoteAndMessage = Brushes.Gray;
        public SolidColorBrush BrushQuoteAndMessage
        {
            get { return _BrushQuoteAndMessage; }
            set
            {
                if (_BrushQuoteAndMessage == value)
                    return;
                SetProperty(ref _BrushQuoteAndMessage, value);

            }
        }




        /// <summary>
        /// Reduces the three channel statuses to one value. All 1 gives 1, all -1 gives -1, all
        /// -100 gives -100, and any mix gives 0. For example, Trade 1, Quote 1 and Message -100
        /// give 0, which UpdateBrushAll shows as orange. All three at 0 also give 0.
        /// </summary>
        private void UpdateStatusAll()
        {


            if (StatusTrade == 1 && StatusQuote == 1 && StatusMessage == 1)
            {
                StatusAll = 1;

            }
            else if (StatusTrade == -1 && StatusQuote == -1 && StatusMessage == -1)
            {
                StatusAll = -1;
            }
            else if (StatusTrade == -100 && StatusQuote == -100 && StatusMessage == -100)
            {
                StatusAll = -100;
            }
            else
            {
                StatusAll = 0;
            }

        }

        /// <summary>
        /// Same reduction over the quote and message channels only. For example, Quote -1 with
        /// Message 1 gives 0, which is shown as orange.
        /// </summary>
        private void UpdateStatusQuoteAndMessage()
        {
            if (StatusQuote == 1 && StatusMessage == 1)
            {
                StatusQuoteAndMessage = 1;

            }
            else if (StatusQuote == -1 && StatusMessage == -1)
            {
                StatusQuoteAndMessage = -1;
            }
            else if (StatusQuote == -100 && StatusMessage == -100)
            {
                StatusQuoteAndMessage = -100;
            }
            else
            {
                StatusQuoteAndMessage = 0;
            }

        }
        /// <summary>
        /// Maps the trade status to text looked up by resource key. Both 0 and -1 give the error
        /// text, while UpdateBrushTrade still tells them apart as orange and red.
        /// </summary>
        private void UpdateStatusTradeString()
        {
            if (StatusTrade == 1)
            {
                StatusTradeString = I4Framework.Func.GetResource("MenuBar.Status.Normal", "Normal").ToString();
            }
            else if (StatusTrade == 0)
            {
                StatusTradeString = I4Framework.Func.GetResource("MenuBar.Status.Error", "Error").ToString();
            }
            else if (StatusTrade == -1)
            {
                StatusTradeString = I4Framework.Func.GetResource("MenuBar.Status.Error", "Error").ToString();

            }
            else
            {
                // Any other value, such as the initial -100, clears the text.
                StatusTradeString = "";
            }
        }

        /// <summary>
        /// Same mapping as UpdateStatusTradeString, applied to the quote channel.
        /// </summary>
        private void UpdateStatusQuoteString()
        {
            if (StatusQuote == 1)
            {
                StatusQuoteString = I4Framework.Func.GetResource("MenuBar.Status.Normal", "Normal").ToString();
            }
            else if (StatusQuote == 0)
            {
                StatusQuoteString = I4Framework.Func.GetResource("MenuBar.Status.Error", "Error").ToString();
            }
            else if (StatusQuote == -1)
            {
                StatusQuoteString = I4Framework.Func.GetResource("MenuBar.Status.Error", "Error").ToString();

            }
            else
            {
                StatusQuoteString = "";
            }
        }

        /// <summary>
        /// Same mapping again, applied to the message channel.
        /// </summary>
        private void UpdateStatusMessageString()
        {
            if (StatusMessage == 1)
            {
                StatusMessageString = I4Framework.Func.GetResource("MenuBar.Status.Normal", "Normal").ToString();
            }
            else if (StatusMessage == 0)
            {
                StatusMessageString = I4Framework.Func.GetResource("MenuBar.Status.Error", "Error").ToString();
            }
            else if (StatusMessage == -1)
            {
                StatusMessageString = I4Framework.Func.GetResource("MenuBar.Status.Error", "Error").ToString();

            }
            else
            {
                StatusMessageString = "";
            }
        }


        /// <summary>
        /// Picks the trade light color from the status, reusing the shared static brushes instead
        /// of creating new ones on each update.
        /// </summary>
        private void UpdateBrushTrade()
        {
            if (StatusTrade == 1)
            {
                BrushTrade = brush_green;
            }
            else if (StatusTrade == 0)
            {
                BrushTrade = brush_orange;
            }
            else if (StatusTrade == -1)
            {
                BrushTrade = brush_red;
            }
            else
            {
                // Anything outside 1, 0 and -1 falls back to gray.
                BrushTrade = Brushes.Gray;
            }
        }

        private void UpdateBrushQuote()
        {
            if (StatusQuote == 1)
            {
                BrushQuote = brush_green;
            }
            else if (StatusQuote == 0)
            {
                BrushQuote = brush_orange;
            }
            else if (StatusQuote == -1)
            {
                BrushQuote = brush_red;
            }
            else
            {
                BrushQuote = Brushes.Gray;
            }
        }
        private void UpdateBrushMessage()
        {
            if (StatusMessage == 1)
            {
                BrushMessage = brush_green;
            }
            else if (StatusMessage == 0)
            {
                BrushMessage = brush_orange;
            }
            else if (StatusMessage == -1)
            {
                BrushMessage = brush_red;
            }
            else
            {
                BrushMessage = Brushes.Gray;
            }
        }
        /// <summary>
        /// Reads StatusAll, so it must run after UpdateStatusAll. A value of -100 gives gray.
        /// </summary>
        private void UpdateBrushAll()
        {
            if (StatusAll == 1)
            {
                BrushAll = brush_green;
            }
            else if (StatusAll == 0)
            {
                BrushAll = brush_orange;
            }
            else if (StatusAll == -1)
            {
                BrushAll = brush_red;
            }
            else
            {
                BrushAll = Brushes.Gray;
            }
        }
        /// <summary>
        /// Reads StatusQuoteAndMessage, so it must follow UpdateStatusQuoteAndMessage.
        /// </summary>
        private void UpdateBrushQuoteAndMessage()
        {
            if (StatusQuoteAndMessage == 1)
            {
                BrushQuoteAndMessage = brush_green;
            }
            else if (StatusQuoteAndMessage == 0)
            {
                BrushQuoteAndMessage = brush_orange;
            }
            else if (StatusQuoteAndMessage == -1)
            {
                BrushQuoteAndMessage = brush_red;
            }
            else
            {
                BrushQuoteAndMessage = Brushes.Gray;
            }
        }


        /// <summary>
        /// Clock string in 24-hour HH:mm:ss format, rewritten by UpdateMenuTime; it starts empty,
        /// as ServerTime does.
        /// </summary>
        private string _LocalTime = "";
        public string LocalTime
        {
            get { return _LocalTime; }
            set
            {
                if (_LocalTime == value)
                    return;
                SetProperty(ref _LocalTime, value);


            }
        }
        private string _ServerTime = "";
        public string ServerTime
        {
            get { return _ServerTime; }
            set
            {
                if (_ServerTime == value)
                    return;
                SetProperty(ref _ServerTime, value);


            }
        }

        /// <summary>
        /// Routes a status to the channel named by type. The match is exact and case-sensitive, and
        /// any other type is only logged. The chosen channel setter then cascades to the text, the
        /// brushes and the combined states.
        /// </summary>
        public void SetLightColor(string type, int status)
        {
            try
            {
                TCoreAPI.Logger.Debug(this, $"[SetLightColor] type={type} status={status}");
                if (type == "Trade")
                {
                    StatusTrade = status;
                }
                else if (type == "Quote")
                {
                    StatusQuote = status;
                }
                else if (type == "Message")
                {
                    StatusMessage = status;
                }


            }
            catch (Exception e)
            {
                // Exceptions raised anywhere in the setter cascade are written to the trace output
                // instead of propagating to the caller.
                Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);

            }

        }
        /// <summary>
        /// Server time is local time shifted by timeDiff seconds. For example, at 10:00:00 with
        /// timeDiff -30, ServerTime becomes 09:59:30 and LocalTime 10:00:00. The format drops the
        /// date, so a shift past midnight shows only the wrapped hour.
        /// </summary>
        public void UpdateMenuTime(int timeDiff)
        {
            try
            {
                DateTime time = DateTime.Now.AddSeconds(timeDiff);

                ServerTime = time.ToString("HH:mm:ss");

                LocalTime = DateTime.Now.ToString("HH:mm:ss");
            }
            catch (Exception ex)
            {
                // Failures go to the shared module log, which WidgetsContainerModule.OnInitialized
                // must have set beforehand.
                WidgetsContainerModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
    }
}
