/*
 * Binds ShowTypeEnum values to booleans, naming the member through a string converter parameter.
 */
using PositionAnalyzer.DataStruct;
using System;
using System.Windows.Data;

namespace PositionAnalyzer.Converter
{
    [ValueConversion(typeof(ShowTypeEnum), typeof(bool), ParameterType = typeof(string))]
    class BooleanShowTypeEnumConverter : BoolEnumConverterBase<ShowTypeEnum>
    {
    }
}
