/*
 * Stores six strings and two integers, and raises PropertyChanged with the property's name
 * whenever a setter actually changes a value. Every setter follows the same steps: it compares the
 * new value with the backing field, returns early if they are equal, and otherwise stores the
 * value and then calls Notify. Subscribers to PropertyChanged therefore see only real changes.
 */
using System.ComponentModel;

namespace APPManager
{
    public class DialogData : INotifyPropertyChanged
    {
        // Creates the property changed event
        public event PropertyChangedEventHandler PropertyChanged;

        // Notify Method
        protected void Notify(string propName)
        {
            // Without subscribers the event is null, and invoking it would throw a
            // NullReferenceException, so raising is skipped in that case.
            if (PropertyChanged != null)
            {
                // The name passed here must match the property name exactly, because subscribers
                // use it to tell which value changed.
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        // Data Backup For Notify Values
        private string _Text1;
        private string _Text2;
        private string _Text1_2;
        private string _Text3;
        private string _Text4;
        private string _Text5;
        /// <summary>
        /// A new instance reports progress as 0 of 100, since _ProgressValue starts at 0.
        /// </summary>
        private int _ProgressTotal = 100;
        private int _ProgressValue;

        // 기본 생성자
        public DialogData()
        {
            // The strings start empty rather than null, so the getters return "" until a caller
            // assigns null.
            this._Text1 = "";
            this._Text2 = "";
            this._Text1_2 = "";
            this._Text3 = "";
            this._Text4 = "";
            this._Text5 = "";
        }

        // Notify For Value Changed

        public string Text1 
        {
            get { return this._Text1; }
            set
            {
                // String == compares contents, so assigning "abc" when the field already holds
                // "abc" returns here and raises no event.
                if (this._Text1 == value)
                {
                    return;
                }

                this._Text1 = value;
                // Notify runs after the field is stored, so a handler that reads Text1 sees the
                // new value.
                this.Notify("Text1");
            }
        }

        public string Text2
        {
            get { return this._Text2; }
            set
            {
                if (this._Text2 == value)
                {
                    return;
                }

                this._Text2 = value;
                this.Notify("Text2");
            }
        }
        public string Text1_2
        {
            get { return this._Text1_2; }
            set
            {
                if (this._Text1_2 == value)
                {
                    return;
                }

                this._Text1_2 = value;
                this.Notify("Text1_2");
            }
        }

        public string Text3
        {
            get { return this._Text3; }
            set
            {
                if (this._Text3 == value)
                {
                    return;
                }

                this._Text3 = value;
                this.Notify("Text3");
            }
        }

        public string Text4
        {
            get { return this._Text4; }
            set
            {
                if (this._Text4 == value)
                {
                    return;
                }

                this._Text4 = value;
                this.Notify("Text4");
            }
        }

        public string Text5
        {
            get { return this._Text5; }
            set
            {
                if (this._Text5 == value)
                {
                    return;
                }

                this._Text5 = value;
                this.Notify("Text5");
            }
        }

        public int ProgressTotal
        {
            get { return this._ProgressTotal; }
            set
            {
                // Neither progress setter checks ranges: the total may be zero or negative, and
                // ProgressValue is not kept within it.
                if (this._ProgressTotal == value)
                {
                    return;
                }

                this._ProgressTotal = value;
                this.Notify("ProgressTotal");
            }
        }
        public int ProgressValue
        {
            get { return this._ProgressValue; }
            set
            {
                if (this._ProgressValue == value)
                {
                    return;
                }

                this._ProgressValue = value;
                this.Notify("ProgressValue");
            }
        }
    }
}
