/*
 * Describes one matrix column: the kind of value its cells show, a localized header built from
 * that kind, and a width. Cells subscribe to its WidthChanged, ColumnValueSourceTypeChanged and
 * Removed events. When optionsMatrixViewModel is set, a change of kind spreads to every other
 * column in list_defaultCol. During that spread the CIV and PIV kinds are swapped for columns
 * whose CP is "Put" or "Call".
 */
using OptionsMatrix.Interface;
using Prism.Commands;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Interfaces.Culture;
using System;

namespace OptionsMatrix.DataStruct
{
    public class DefaultColumn : SharedSizeGroupModel, IColumn, IDisposable
    {
        /// <summary>
        /// Filled once by the static constructor and used as the prefix of every header lookup key.
        /// </summary>
        private static string columnValueSourceTypeEnumTypeNameString = string.Empty;
        private static ILanguageSupport languageSupport;

        /// <summary>
        /// Compared with "Put" and "Call" when a CIV or PIV choice spreads across columns; any
        /// other text takes the plain copy path.
        /// </summary>
        public string CP { get; set; } = ""; 

        private ColumnValueSourceTypeEnum columnValueSourceType;
        public ColumnValueSourceTypeEnum ColumnValueSourceType
        {
            get { return columnValueSourceType; }
            set
            {
                // Assigning the kind the column already has does nothing, so no event fires.
                if (columnValueSourceType == value) return;

                this.ChangeColumnValueSourceType(value);
                RaisePropertyChanged("ColumnValueSourceType");
            }
        }

        private string header = string.Empty;
        public string Header
        {
            get { return header; }
            set { SetProperty(ref header, value); }
        }

        public double MinWidth { get; set; } = 60;

        private double width = 60;
        public double Width
        {
            get { return width; }
            set
            {
                // WidthChanged fires only when the width actually changed; QuoteCell turns it into
                // a Width notification.
                if (SetProperty<double>(ref width, value) && WidthChanged != null)
                {
                    WidthChanged(this);
                }
            }
        }

        public event Action<IColumn> Removed;
        public event Action<IColumn> WidthChanged;
        public event Action<IColumn> ColumnValueSourceTypeChanged;

        static DefaultColumn()
        {
            languageSupport = OptionsMatrixModule.LanguageSupport;

            columnValueSourceTypeEnumTypeNameString = typeof(ColumnValueSourceTypeEnum).FullName;
        }

        /// <summary>
        /// While this is null, changes stay on this column. ValueSourceChangeColumn sets it and
        /// adds itself to list_defaultCol.
        /// </summary>
        public ViewModels.OptionsMatrixViewModel optionsMatrixViewModel { get; set; }

        public DefaultColumn(ColumnValueSourceTypeEnum columnValueSourceType)
        {
            // optionsMatrixViewModel is still null at this point, so constructing a column never
            // changes other columns.
            this.ChangeColumnValueSourceType(columnValueSourceType);
        }

        private static string GetHeader(ColumnValueSourceTypeEnum columnValueSourceType)
        {
            // The lookup key is the enum's full type name, a dot and the member name, for example
            // <full name>.CIV.
            return languageSupport.GetString(columnValueSourceTypeEnumTypeNameString + "." + columnValueSourceType.ToString());
        }

        protected void ChangeColumnValueSourceType(ColumnValueSourceTypeEnum columnValueSourceType)
        {
            // This guard also ends the cascade below: a column asked for the kind it already has
            // returns at once.
            if (this.ColumnValueSourceType == columnValueSourceType)
                return;
            
            this.columnValueSourceType = columnValueSourceType;
            RaisePropertyChanged("ColumnValueSourceType");
            this.Header = GetHeader(this.ColumnValueSourceType);

            if (ColumnValueSourceTypeChanged != null)
            {
                ColumnValueSourceTypeChanged(this);
            }

            // Example: column A is set to CIV, so column B with CP "Put" switches to PIV. B then
            // spreads PIV and asks A (CP "Call") for CIV. A already has CIV, so the guard stops
            // the recursion.
            if (this.optionsMatrixViewModel != null)
                foreach (DefaultColumn tCol in this.optionsMatrixViewModel.list_defaultCol)
                {
                    if (!object.ReferenceEquals(tCol,this))
                    {
                        if (columnValueSourceType == ColumnValueSourceTypeEnum.CIV
                            && tCol.CP == "Put")
                        {
                            tCol.ChangeColumnValueSourceType(ColumnValueSourceTypeEnum.PIV);
                        }
                        else if (columnValueSourceType == ColumnValueSourceTypeEnum.PIV
                           && tCol.CP == "Call")
                        {
                            tCol.ChangeColumnValueSourceType(ColumnValueSourceTypeEnum.CIV);
                        }
                        else
                        {
                            tCol.ChangeColumnValueSourceType(columnValueSourceType);
                        }
                    }
                }
        }

        public void Dispose()
        {
            // Disposing only announces the removal; QuoteCell forwards it through its own Removed
            // event.
            if (Removed != null)
            {
                Removed(this);
            }
        }
    }
}
