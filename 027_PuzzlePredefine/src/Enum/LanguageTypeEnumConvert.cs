/*
 * Classifies a culture name as traditional or simplified Chinese for LanguageTypeEnum, using
 * exact, case-sensitive string matches.
 */
namespace Puzzle.Predefine.Enum
{
    #pragma warning disable 1591

    public static class LanguageTypeEnumConvert
    {
        public static LanguageTypeEnum GetEnum(string str)
        {
            switch (str)
            {
                case "zh-CHT":
                case "zh-TW":
                case "zh-HK":
                case "zh-Hant":
                case "zh-MO":
                    return LanguageTypeEnum.Traditional;
                case "zh-CHS":
                case "zh-CN":
                case "zh-Hans":
                case "zh-SG":
                    return LanguageTypeEnum.Simplified;
                // Every other value, including null, an empty string or a non-Chinese culture,
                // also falls back to Simplified.
                default:
                    {
                        return LanguageTypeEnum.Simplified;
                    }
            }
        }
    }

    #pragma warning restore 1591
}
