/*
 * Adds a settable IsShowSummaryRow flag to objects that raise property-change notifications.
 */
namespace PositionModule.Interface
{
    public interface IIsShowSummaryRow : System.ComponentModel.INotifyPropertyChanged
    {
        bool IsShowSummaryRow { get; set; }
    }
}
