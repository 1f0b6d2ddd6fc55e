/*
 * Holds the bindable state of a login form: the ID with a masked display copy, error text, button
 * enable flags, a security code and the visibility of several watermark hints. Every setter
 * returns early on an unchanged value, so PropertyChanged fires only on real changes. Setting Id
 * or SecurityCode also switches the matching watermark between Visible and Collapsed. Setting Id
 * additionally announces Id_Show, because that masked text is computed from Id.
 */
using I4Framework;
using System.ComponentModel;
using System.Windows;
using APPManager.SystemManager;
using TCoreAPI;

namespace APPManager
{
    public class LoginData : INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Starts at -1 until a section is assigned.
        /// </summary>
        int _MobileSection = -1;
        public int MobileSection
        {
            get { return _MobileSection; }
            set
            {
                if (_MobileSection == value) return;
                _MobileSection = value;
                Notify("MobileSection");
            }
        }

        string _Id = "";
        public string Id
        {
            get { return _Id; }
            set
            {
                if (_Id == value) return;
                _Id = value;
                Notify("Id");
                Notify("Id_Show");

                // An empty ID shows the watermark hint, and any text hides it.
                if (_Id == "")
                {
                    IDWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    IDWatermarkVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Masked copy of Id for display, recomputed on every read. IDs of up to three characters
        /// are shown unchanged. For four to seven characters, the first three are kept and each
        /// remaining character becomes one ●, so "AB12345" gives "AB1●●●●". Assigned values are
        /// ignored.
        /// </summary>
        public string Id_Show
        {
            get
            {
                string id = _Id;

                string id_show = id;
                if (id.Length > 3) //三碼以上皆隱碼
                {

                    // Longer IDs keep the first three characters, insert exactly four ●, then show
                    // every character from index 7 on, so "AB12345678" gives "AB1●●●●678".
                    if (id.Length > 7) //七碼以上採特殊遮罩
                    {
                        id_show = id.Substring(0, 3);
                        id_show += "●●●●";
                        for (int i = 7; i < id.Length; i++)
                        {
                            id_show += id.Substring(i, 1);
                        }
                    }
                    else
                    {
                        id_show = id.Substring(0, 3);
                        for (int i = 3; i < id.Length; i++)
                        {
                            id_show += "●";
                        }
                    }
                }
                return id_show;
            }
            set
            {

            }
        }

        string _ErrMsg = "";
        public string ErrMsg
        {
            get { return _ErrMsg; }
            set
            {
                if (_ErrMsg == value) return;
                _ErrMsg = value;
                Notify("ErrMsg");
            }
        }

        /// <summary>
        /// The login and register buttons both start enabled.
        /// </summary>
        bool _LoginEnable = true;
        public bool LoginEnable
        {
            get { return _LoginEnable; }
            set
            {
                if (_LoginEnable == value) return;
                _LoginEnable = value;
                Notify("LoginEnable");
            }
        }

        bool _RegisterEnable = true;
        public bool RegisterEnable
        {
            get { return _RegisterEnable; }
            set
            {
                if (_RegisterEnable == value) return;
                _RegisterEnable = value;
                Notify("RegisterEnable");
            }
        }

        /// <summary>
        /// Kept separate from ErrMsg; changing one does not touch the other.
        /// </summary>
        bool _ShowErrMsg = true;
        public bool ShowErrMsg
        {
            get { return _ShowErrMsg; }
            set
            {
                if (_ShowErrMsg == value) return;
                _ShowErrMsg = value;
                Notify("ShowErrMsg");
            }
        }

        Visibility _IDWatermarkVisibility = Visibility.Visible;
        public Visibility IDWatermarkVisibility
        {
            get { return _IDWatermarkVisibility; }
            set
            {
                if (_IDWatermarkVisibility == value) return;
                _IDWatermarkVisibility = value;
                Notify("IDWatermarkVisibility");
            }
        }

        /// <summary>
        /// Unlike IDWatermarkVisibility, the three password watermarks are not linked to any
        /// property in this class, so they change only when assigned.
        /// </summary>
        Visibility _PwdWatermarkVisibility = Visibility.Visible;
        public Visibility PwdWatermarkVisibility
        {
            get { return _PwdWatermarkVisibility; }
            set
            {
                if (_PwdWatermarkVisibility == value) return;
                _PwdWatermarkVisibility = value;
                Notify("PwdWatermarkVisibility");
            }
        }

        Visibility _PwdWatermarkVisibility2 = Visibility.Visible;
        public Visibility PwdWatermarkVisibility2
        {
            get { return _PwdWatermarkVisibility2; }
            set
            {
                if (_PwdWatermarkVisibility2 == value) return;
                _PwdWatermarkVisibility2 = value;
                Notify("PwdWatermarkVisibility2");
            }
        }

        Visibility _PwdWatermarkVisibility3 = Visibility.Visible;
        public Visibility PwdWatermarkVisibility3
        {
            get { return _PwdWatermarkVisibility3; }
            set
            {
                if (_PwdWatermarkVisibility3 == value) return;
                _PwdWatermarkVisibility3 = value;
                Notify("PwdWatermarkVisibility3");
            }
        }

        string _SecurityCode = "";
        public string SecurityCode
        {
            get { return _SecurityCode; }
            set
            {
                if (_SecurityCode == value) return;
                _SecurityCode = value;
                Notify("SecurityCode");

                // An empty code shows its watermark, and any text hides it.
                if (_SecurityCode == "")
                {
                    SecurityCodeWatermarkVisibility = Visibility.Visible;
                }
                else
                {
                    SecurityCodeWatermarkVisibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Starts Collapsed, unlike the ID and password watermarks, which start Visible.
        /// </summary>
        Visibility _SecurityCodeWatermarkVisibility = Visibility.Collapsed;
        public Visibility SecurityCodeWatermarkVisibility
        {
            get { return _SecurityCodeWatermarkVisibility; }
            set
            {
                if (_SecurityCodeWatermarkVisibility == value) return;
                _SecurityCodeWatermarkVisibility = value;
                Notify("SecurityCodeWatermarkVisibility");
            }
        }

        /// <summary>
        /// Also starts Collapsed and, like the password watermarks, changes only when assigned.
        /// </summary>
        Visibility _NewPwdWatermarkVisibility = Visibility.Collapsed;
        public Visibility NewPwdWatermarkVisibility
        {
            get { return _NewPwdWatermarkVisibility; }
            set
            {
                if (_NewPwdWatermarkVisibility == value) return;
                _NewPwdWatermarkVisibility = value;
                Notify("NewPwdWatermarkVisibility");
            }
        }
    }
}
