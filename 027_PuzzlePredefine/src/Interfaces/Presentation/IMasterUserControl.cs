/*
 * A user control hosted in a floating window. It receives a parameter on the window's first show
 * and a closing call shaped like a CancelEventHandler.
 */
using System.ComponentModel;
using System.Windows;

namespace Puzzle.Predefine.Interfaces.Presentation
{
    public interface IMasterUserControl
    {
        Window ParentFloatingWindow { get; set; }

        string ServiceGUID { get; }

        void SetCompositeGroupID(string groupServiceID);

        void OnFloatingWindowFirstShow(object parameter);

        void OnFloatingWindowClosing(object sender, CancelEventArgs e);
    }
}
