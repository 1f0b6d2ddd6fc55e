/*
 * Lists position grouping choices, with None as zero, the enum's default value.
 */
namespace PositionModule.DataStruct
{
    public enum PositionGroupingTypeEnum
    {
        None = 0,
        RiskGroup = 1,
        Account = 2,
        Contract = 3,
        Exchange = 4,
        Product = 5,
    }
}
