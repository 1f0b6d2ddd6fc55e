namespace Puzzle.Predefine.Interfaces
{
    /// <summary>
    /// Implemented by widgets that take parameters when opened as a new tab in an MDI window.
    /// </summary>
    public interface IAddNewTabWidget
    {
        /// <summary>
        /// 設置Mdi中Tab 參數
        /// </summary>
        /// <param name="mdiWindow">MdiWindow</param>
        /// <param name="parameter">參數</param>
        void SetNewTabParameter(IMdiWindow mdiWindow, object parameter);
    }
}
