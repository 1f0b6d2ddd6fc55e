/*
 * Binds SkewTypeEnum values to booleans, naming the member through a string converter parameter.
 */
using PositionAnalyzer.DataStruct;
using System.Windows.Data;

namespace PositionAnalyzer.Converter
{
    [ValueConversion(typeof(SkewTypeEnum), typeof(bool), ParameterType = typeof(string))]
    internal class BooleanSkewTypeTypeEnumConverter : BoolEnumConverterBase<SkewTypeEnum>
    {
    }
}
