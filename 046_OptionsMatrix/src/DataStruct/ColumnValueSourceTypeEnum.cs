/*
 * Lists the data sources a matrix column can display. QuoteRow gives Model columns editable cells
 * and Impliedvolatility columns change-tracking cells. Several members carry the Ignore attribute.
 */
using Puzzle.Predefine.Domains;

namespace OptionsMatrix.DataStruct
{
	public enum ColumnValueSourceTypeEnum
	{
		[Ignore] UnDefine,
		[Ignore] MidPrice,
		[Ignore] Impliedvolatility,
		MIV,
		BIV,
		SIV,
		CIV,
		PIV,
		Delta,
		Vega,
		ExtrinsicValue,
		PnL,
		SettlementImpliedvolatility,
		ImpliedvolatilityChange,
		[Ignore] ImpliedvolatilityChangePercent,
		TradedVolume,
		OpenInterest,
		[Ignore] Model,
		[Ignore] Position,
		[Ignore] Last,
		[Ignore] STD,
		[Ignore] Underlying,
		[Ignore] VolData,
	}
}
