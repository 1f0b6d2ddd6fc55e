/*
 * A column whose value kind can be switched through a bound command. It joins the view model's
 * list_defaultCol so each change spreads to the other listed columns, and its QuoteCells follow
 * kind changes.
 */
using OptionsMatrix.Interface;
using Puzzle.Predefine.Command;
using System.Windows;
using System.Windows.Controls;

namespace OptionsMatrix.DataStruct
{
    internal class ValueSourceChangeColumn : DefaultColumn
    {
        public ValueSourceChangeColumn(ColumnValueSourceTypeEnum columnValueSourceType , ViewModels.OptionsMatrixViewModel _optionsMatrixViewModel = null)
            : base(columnValueSourceType)
        {
            this.optionsMatrixViewModel = _optionsMatrixViewModel;

            // The Contains check keeps the column from being listed twice.
            if (!object.ReferenceEquals(this.optionsMatrixViewModel, null))
                if (!this.optionsMatrixViewModel.list_defaultCol.Contains(this))
                    this.optionsMatrixViewModel.list_defaultCol.Add(this);
        }
        public System.Windows.Input.ICommand ChangeColumnValueSourceTypeCommand
        {
            get
            {
                // A new command object is built on every read, typed for a
                // ColumnValueSourceTypeEnum parameter.
                return new RelayCommand<ColumnValueSourceTypeEnum>(this.ChangeColumnValueSourceTypeCommandExcute);
            }
        }
        private void ChangeColumnValueSourceTypeCommandExcute(ColumnValueSourceTypeEnum columnValueSourceTypeEnum)
        {
            this.ChangeColumnValueSourceType(columnValueSourceTypeEnum);
        }
    }
}
