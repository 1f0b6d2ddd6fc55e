using Prism.Mvvm;

namespace Puzzle.Predefine.Common
{
    /// <summary>
    /// One entry of a pick list, with the check state a filter dialog binds to.
    /// </summary>
    public class SimpleListItem : BindableBase
    {
        public SimpleListItem(string text)
        {
            Text = text;
        }

        public string Text { get; }

        private bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }
    }
}
