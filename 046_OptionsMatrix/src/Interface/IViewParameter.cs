/*
 * Supplies a row height, and QuoteRow stores it as ViewParameter.
 */
namespace OptionsMatrix.Interface
{
	public interface IViewParameter
	{
		double RowHeight { get; }
	}
}
