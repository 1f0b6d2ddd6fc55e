/*
 * Backs the investment-group settings screen and supplies a checkable tree model. Treenotes is a
 * tree node whose IsChecked setter passes check state down to its children and up to its Parent.
 * TreeViewerModel holds root nodes, checks or unchecks them all, and gathers the checked nodes.
 * InvestGroupSetting fills a data grid with InvestGroupData rows read from InvestGroupSetting.ini,
 * seeding that file from InvestGroupSetting_default.ini when it is missing and rewriting a fixed
 * ALL section on each load. Its add and modify buttons open a modal InvestGroupModifyWindow and
 * then reload from the file; delete removes rows, writes the file and publishes an
 * InvestGroupSettingChange topic.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
namespace APPManager
{
    /// <summary>
    /// Node of a check-box tree. Adding a node to Children does not set its Parent, so whoever
    /// builds the tree must assign Parent or upward check propagation will not reach the parent.
    /// </summary>
    public class Treenotes : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty rather than null, so GetCheckedNote, SetChildrenChecked and the IsChecked
        /// cascade can walk a leaf without a null check; keep it non-null if you replace it through
        /// the setter.
        /// </summary>
        ObservableCollection<Treenotes> _children = new ObservableCollection<Treenotes>();

        private string _id;
        private string _name;
        private bool _isChecked;
        private bool _IsExpanded;
        private Treenotes _parent;
        public string Id
        {
            get { return _id; }
            set
            {
                _id = value;
                this.NotifyPropertyChanged("ID");
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {

                _name = value;

                this.NotifyPropertyChanged("Name");
            }
        }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                    // The equality guard ends the cascade: a node already in the requested state
                    // returns at once, so parent and child updates that re-enter this setter do
                    // not loop.
                    if (value != _isChecked)
                    {
                        _isChecked = value;
                        this.NotifyPropertyChanged("IsChecked");


                        // Checking a node checks every descendant, because each child's setter
                        // recurses. It then checks the parent only if all siblings, this node
                        // included, are now checked, and the parent's setter repeats that test one
                        // level higher. Example: with P holding A and B, checking A leaves P
                        // unchecked while B is unchecked, and checking B afterwards checks P.
                        if (_isChecked == true)
                        {
                            //勾選treeItem
                            foreach (Treenotes t in this.Children)
                            {
                                t.IsChecked = true;
                            }
                            if (this.Parent != null)
                            {
                                //判斷父結點的選取狀態
                                bool pflag = true;
                                foreach (Treenotes t in this.Parent.Children)
                                {
                                    pflag = pflag && t.IsChecked;
                                }
                                if (pflag)
                                {
                                    this.Parent.IsChecked = true;
                                }
                            }
                        }
                        else
                        {
                            // Unchecking clears the parent, and through its setter every ancestor,
                            // since a parent counts as checked only while all its children are.
                            // _isChecked is already false here, so the parent's own all-children
                            // test sees this node unchecked and leaves the siblings alone.
                            if (this.Parent != null)
                            {
                                this.Parent.IsChecked = false;
                            }
                            // Children are cleared only when every one of them is still checked.
                            // Example: with P over A and B, all checked, unchecking P clears A and
                            // B. Unchecking A clears P through the branch above, while B stays
                            // checked because P then finds A unchecked. With no children the flag
                            // stays true and the loop does nothing.
                            bool p2flag = true;
                            foreach (Treenotes t in Children)
                            {
                                p2flag = p2flag && t.IsChecked;
                            }
                            if (p2flag)
                            {
                                foreach (Treenotes t in Children)
                                {
                                    t.IsChecked = false;
                                }
                            }
                        }
                    }
                
            }
        }
        public Treenotes Parent
        {
            get
            {
                return _parent;
            }
            set {
                _parent = value;
            }
        }
        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;
                    this.NotifyPropertyChanged("IsExpanded");

                }
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name; a binding refreshes only when this name
        /// matches the bound property's name.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Collects the checked nodes of this subtree in depth-first pre-order: this node first,
        /// then each child's subtree in Children order. A checked parent and its checked children
        /// all appear, so a fully checked P with A and B yields P, A, B. Each recursive call builds
        /// a fresh collection that is copied into this one.
        /// </summary>
        public ObservableCollection<Treenotes> GetCheckedNote()
        {
            ObservableCollection<Treenotes> retnotes = new ObservableCollection<Treenotes>();
            if (IsChecked)
            {
                retnotes.Add(this);
            }
            foreach (Treenotes n in this.Children)
            {
                foreach (Treenotes note in n.GetCheckedNote())
                {
                    retnotes.Add(note);
                }
            }
            return retnotes;
        }
        public ObservableCollection<Treenotes> Children
        {
            get
            {
                return this._children;
            }
            set
            {
                this._children = value;
            }
        }
        /// <summary>
        /// Copies this node's current IsChecked onto every descendant, assigning each child and
        /// then recursing into it; each assignment also runs the IsChecked cascade.
        /// </summary>
        public void SetChildrenChecked(bool isChecked)
        {
            foreach (Treenotes node in this.Children)
            {
                node.IsChecked = this.IsChecked;
                node.SetChildrenChecked(this.IsChecked);
            }
        }
    }
    /// <summary>
    /// View model that holds the root nodes of a check tree, a name and an ID, plus an AllChecked
    /// switch that drives every root.
    /// </summary>
    public class TreeViewerModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ObservableCollection<Treenotes> _Trees = new ObservableCollection<Treenotes>();
        public ObservableCollection<Treenotes> Trees
        {
            get => this._Trees;
            set
            {
                this._Trees = value;
                this.onPropertyChanged("Trees");
            }
        }

        private string _TreeName;
        public string TreeName
        {
            get => this._TreeName;
            set
            {
                this._TreeName = value;
                this.onPropertyChanged("TreeName");
            }
        }

        private string _TreeID;
        public string TreeID
        {
            get => this._TreeID;
            set
            {
                this._TreeID = value;
                this.onPropertyChanged("TreeID");
            }
        }

        private bool _AllChecked = false;
        public bool AllChecked
        {
            get => this._AllChecked;
            set
            {
                this._AllChecked = value;
                // Every root gets the same value and its setter cascades it. The setter's guard
                // skips roots already in that state, and unchecking a root clears its children
                // only when all of them were checked, so AllChecked = false can leave partly
                // checked subtrees as they were.
                if (this._AllChecked)
                {
                    if (this._Trees != null)
                    {
                        foreach (var item in this.Trees)
                        {
                            item.IsChecked = true;
                        }
                    }
                }
                else
                {
                    if (this._Trees != null)
                    {
                        foreach (var item in this.Trees)
                        {
                            item.IsChecked = false;
                        }
                    }
                }
                // Raised after the roots are updated, so a bound check box sees the new value once
                // the cascade has finished.
                this.onPropertyChanged("AllChecked");

            }
        }
        /// <summary>
        /// Joins the checked nodes of each root in root order, each from that root's pre-order
        /// walk; Trees must be non-null here.
        /// </summary>
        public ObservableCollection<Treenotes> GetCheckNotes()
        {
            ObservableCollection<Treenotes> retnotes = new ObservableCollection<Treenotes>();
            foreach (Treenotes node in _Trees)
            {
                foreach (Treenotes note in node.GetCheckedNote())
                {
                    retnotes.Add(note);
                }
            }
            return retnotes;
        }
        private void onPropertyChanged(string str)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(str));
            }
        }
    }
    /// <summary>
    /// InvestGroupSetting.xaml 的互動邏輯
    /// </summary>
    public partial class InvestGroupSetting : UserControl
    {

        /// <summary>
        /// Row source for dataGrid, bound once in the constructor. Reload clears and refills this
        /// same instance rather than replacing it, so the binding keeps working.
        /// </summary>
        public ObservableCollection<InvestGroupData> investGroupDatas = new ObservableCollection<InvestGroupData>();
        /// <summary>
        /// Fixed values written into the ALL section on every Reload and used for the first grid
        /// row; ALLs is both the section name and that row's Guid.
        /// </summary>
        private string ALLs = "ALL";
        private string ALLd = "ALL";
        private string ALLa = "ALL;";
        private string ALLp = "ALL,,;";
        private string ALLps = "ALL;";

        /// <summary>
        /// Guards the Loaded handler: Loaded can fire again whenever the control re-enters the
        /// visual tree, and only the first time triggers a Reload.
        /// </summary>
        private bool fistLoaded = true;
        public InvestGroupSetting()
        {

            InitializeComponent();
            this.dataGrid.ItemsSource = investGroupDatas;
            this.Loaded += InvestGroupSetting_Loaded;
        }

        private void InvestGroupSetting_Loaded(object sender, RoutedEventArgs e)
        {
            if (fistLoaded)
            {
                fistLoaded = false;
                Reload();
            }
        }
        /// <summary>
        /// Rebuilds the grid rows from the live INI file, or seeds that file from the default file
        /// when it is missing. Each row's Guid is its section name, which later matches the button
        /// Tag in the modify and delete handlers. If neither file exists, nothing is cleared or
        /// added. Any exception is logged, and the rows may then be only partly filled.
        /// </summary>
        public void Reload()
        {
            try
            {
                // Captions for each row's delete and modify buttons, looked up once per reload.
                string delete = I4Framework.Func.GetResource("InvestGroupSettingWindow.k06", " ").ToString();
                string modify = I4Framework.Func.GetResource("InvestGroupSettingWindow.k05", " ").ToString();
                string fileName = $@"{I4Framework.Prop.AppRootPath}InvestGroupSetting.ini";
                string fileName_default = $@"{I4Framework.Prop.AppRootPath}InvestGroupSetting_default.ini";
                if (System.IO.File.Exists(fileName))
                {
                    investGroupDatas.Clear();

                    // Section names are read before the ALL section is written. The loop below
                    // also skips any section named ALL, so ALL never produces a second row.
                    string[] sArrSectionName = Common.ReadSections(fileName);
                    // The ALL section is rewritten with the fixed field values on every load, so
                    // edits to it in the file do not survive a reload.
                    Common.WriteString(ALLs, "Name", "ALL", fileName);
                    Common.WriteString(ALLs, "Description", ALLd, fileName);
                    Common.WriteString(ALLs, "Account", ALLa, fileName);
                    Common.WriteString(ALLs, "Product", ALLp, fileName);
                    Common.WriteString(ALLs, "ProductSymbol", ALLps, fileName);
                    string allname = I4Framework.Func.GetResource("InvestGroupSettingWindow.k07", "ALL").ToString();
                    string alldes = I4Framework.Func.GetResource("InvestGroupSettingWindow.k08", "ALL").ToString();

                    // ALL is always the first row and the only one Reload creates with Enable
                    // false. Its displayed Name and Description come from localized resources, not
                    // from the file.
                    investGroupDatas.Add(new InvestGroupData(ALLs, allname, alldes, ALLa, ALLp, ALLps, modify, delete, false));
                    if (sArrSectionName != null)
                    {
                        // Every other section becomes an enabled row, in the order ReadSections
                        // returns them, with an empty string passed as each key's default.
                        for (int index = 0; index <= sArrSectionName.Length - 1; index++)
                        {
                            if (sArrSectionName[index] != "ALL")
                            {
                                string name = Common.ReadValue(sArrSectionName[index], "Name", fileName, "");
                                string description = Common.ReadValue(sArrSectionName[index], "Description", fileName, "");
                                string account = Common.ReadValue(sArrSectionName[index], "Account", fileName, "");
                                string product = Common.ReadValue(sArrSectionName[index], "Product", fileName, "");
                                string productsymbol = Common.ReadValue(sArrSectionName[index], "ProductSymbol", fileName, "");
                                investGroupDatas.Add(new InvestGroupData(sArrSectionName[index], name, description, account, product, productsymbol, modify, delete, true));
                            }
                        }
                    }
                }
                else if (System.IO.File.Exists(fileName_default))
                {
                    investGroupDatas.Clear();

                    // File.Copy does not overwrite, and this branch runs only when the live file
                    // is absent. After the copy, the ALL section is written to the new live file,
                    // while the other rows are read from the default file.
                    System.IO.File.Copy(fileName_default, fileName);
                    string[] sArrSectionName = Common.ReadSections(fileName_default);
                    Common.WriteString(ALLs, "Name", "ALL", fileName);
                    Common.WriteString(ALLs, "Description", ALLd, fileName);
                    Common.WriteString(ALLs, "Account", ALLa, fileName);
                    Common.WriteString(ALLs, "Product", ALLp, fileName);
                    Common.WriteString(ALLs, "ProductSymbol", ALLps, fileName);
                    string allname = I4Framework.Func.GetResource("InvestGroupSettingWindow.k07", "ALL").ToString();
                    string alldes = I4Framework.Func.GetResource("InvestGroupSettingWindow.k08", "ALL").ToString();

                    investGroupDatas.Add(new InvestGroupData(ALLs, allname, alldes, ALLa, ALLp, ALLps, modify, delete, false));
                    if (sArrSectionName != null)
                    {
                        for (int index = 0; index <= sArrSectionName.Length - 1; index++)
                        {
                            if (sArrSectionName[index] != "ALL")
                            {
                                string name = Common.ReadValue(sArrSectionName[index], "Name", fileName_default, "");
                                string description = Common.ReadValue(sArrSectionName[index], "Description", fileName_default, "");
                                string account = Common.ReadValue(sArrSectionName[index], "Account", fileName_default, "");
                                string product = Common.ReadValue(sArrSectionName[index], "Product", fileName_default, "");
                                string productsymbol = Common.ReadValue(sArrSectionName[index], "ProductSymbol", fileName_default, "");
                                investGroupDatas.Add(new InvestGroupData(sArrSectionName[index], name, description, account, product, productsymbol, modify, delete, true));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// The clicked button's Tag carries the row's Guid, that is, its INI section name, which is
        /// handed to the editor in modify mode. A sender that is not a Button ends in the catch
        /// block and is only logged.
        /// </summary>
        private void btn_modify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "btn_modify_Click" + button.Tag.ToString());

                string modifyguid = button.Tag.ToString();
                InvestGroupModifyWindow modifyWindow = new InvestGroupModifyWindow();
                modifyWindow.guid = modifyguid;
                modifyWindow.addormodify = "modify";
                // Owner is set only when the control is hosted in a window, which keeps the dialog
                // above it; ShowDialog blocks until the editor closes.
                var owner = Window.GetWindow(this);
                if (owner != null)
                {
                    modifyWindow.Owner = owner;
                }
                modifyWindow.ShowDialog();
                // The grid is rebuilt from the file after the dialog closes, whether or not
                // anything was saved.
                Reload();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;
                string deleteguid = button.Tag.ToString();
                // Walks a ToList snapshot so rows can be removed from the bound collection during
                // the loop; every row whose Guid matches is removed, not just the first.
                foreach (InvestGroupData itemData in investGroupDatas.ToList())
                {
                    if (itemData.Guid == deleteguid)
                    {
                        investGroupDatas.Remove(itemData);
                    }
                }

                string fileName = $@"{I4Framework.Prop.AppRootPath}InvestGroupSetting.ini";
                // Writes the section named by the Guid with a null key and value. The write comes
                // before the publish, so a subscriber that rereads the file after the notice sees
                // the updated contents.
                Common.WriteString(deleteguid, null, null, fileName);
                Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "InvestGroupSettingChange");
                object result = null;
                // Publishes InvestGroupSettingChange with no payload; result is a required ref
                // argument and is not read afterwards.
                MainContent.memberAPI.TopicPublish("InvestGroupSettingChange", 0, null, ref result);
            }
            catch (Exception ex)
            {

                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, "add");
                // Add mode leaves guid unset, unlike modify; the same Owner, modal show and reload
                // sequence follows.
                InvestGroupModifyWindow addWindow = new InvestGroupModifyWindow();
                addWindow.addormodify = "add";
                var owner = Window.GetWindow(this);
                if (owner != null)
                {
                    addWindow.Owner = owner;
                }
                addWindow.ShowDialog();
                Reload();
            }
            catch (Exception ex)
            {

                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }

    /// <summary>
    /// One grid row per INI section. Guid is the section name, Modify and Delete hold the button
    /// captions, and Enable is false for the ALL row that Reload builds. Product and ProductSymbol
    /// raise no PropertyChanged, so later changes to them do not refresh a bound grid.
    /// </summary>
    public class InvestGroupData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(String propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }


        private string _Guid;
        private string _Name;
        private string _Note;
        private string _Account;
        private string _Product;
        private string _Modify;
        private string _Delete;
        private string _ProductSymbol;
        private bool _Enable;
        /// <summary>
        /// Always reads as an empty string and discards writes.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public string Guid
        {
            get => _Guid;
            set
            {
                _Guid = value;
                Notify("Guid");
            }
        }
        public string Delete
        {
            get => _Delete;
            set
            {
                _Delete = value;
                Notify("Delete");
            }
        }
        public string Modify
        {
            get => _Modify;
            set
            {
                _Modify = value;
                Notify("Modify");
            }
        }
        public string Product
        {
            get => _Product;
            set
            {
                _Product = value;
            }
        }
        public string ProductSymbol
        {
            get => _ProductSymbol;
            set
            {
                _ProductSymbol = value;
            }
        }

        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                Notify("Name");
            }
        }

        public string Note
        {
            get => _Note;
            set
            {
                _Note = value;
                Notify("Note");
            }
        }
        public bool Enable
        {
            get => _Enable;
            set
            {
                _Enable = value;
                Notify("Enable");
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so construction raises no PropertyChanged. Reload
        /// passes the section name as guid and the localized captions as modify and delete.
        /// </summary>
        public InvestGroupData(string guid, string name, string note, string account, string product, string productsymbol,string modify, string delete, bool enable)
        {
            _Guid = guid;
            _Name = name;
            _Note = note;
            _Account = account;
            _Product = product;
            _ProductSymbol = productsymbol;
            _Delete = delete;
            _Modify = modify;
            _Enable = enable;

        }
    }
}
