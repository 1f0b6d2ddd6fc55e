/*
 * Colors each candle's body and outline from the KData at the same index in a supplied list. A bar
 * that closes below its open takes the drop colors, and one that closes above takes the up colors.
 * A flat bar is judged by its open against the previous bar's close, and when those are equal too
 * it inherits the previous bar's color. The fill and stroke methods apply the same rules and
 * differ only in what they return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using CandlestickChart.Models;

namespace CandlestickChart.Tools
{
    public class PaletteProviderEx : IStrokePaletteProvider, IFillPaletteProvider
    {
        /// <summary>
        /// The list is held by reference, so bars appended to it later are colored from their own
        /// data.
        /// </summary>
        List<KData> _DataList;
        BrushConverter _Converter;

        Brush _UpFillBrsush;
        Brush _DropFillBrsush;

        Color _UpStroke;
        Color _DropStroke;
        public PaletteProviderEx(List<KData> dataList, Brush upFillBrush, Brush dropFillBrush, Color upStroke, Color dropStorke)
        {
            _DataList = dataList;
            _UpFillBrsush = upFillBrush;
            _DropFillBrsush = dropFillBrush;
            _UpStroke = upStroke;
            _DropStroke = dropStorke;

            _Converter = new BrushConverter();
        }

        public void OnBeginSeriesDraw(IRenderableSeries rSeries)
        {

        }

        public Brush OverrideFillBrush(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            if (index < _DataList.Count)
            {
                //根据前后数据变动判断亏盈
                var tmpData = _DataList[index].Open - _DataList[index].Close;
                if (tmpData > 0)
                {
                    return _DropFillBrsush;

                }
                else if (tmpData < 0)
                {
                    return _UpFillBrsush;

                }
                else
                {
                    // Indexes 0 and 1 skip the gap test: a flat bar there is always up-colored.
                    if (index > 1)
                    {
                        if (_DataList[index].Open > _DataList[index - 1].Close)
                        {
                            return _UpFillBrsush;
                        }
                        else if (_DataList[index].Open < _DataList[index - 1].Close)
                        {
                            return _DropFillBrsush;
                        }
                        else
                        {
                            // Example: bar 2 opens 10 and closes 12, bar 3 opens and closes 12;
                            // bar 3 recurses to bar 2 and is up-colored. Each flat bar in a run
                            // adds one call level.
                            return OverrideFillBrush(null, (index - 1), null);
                        }
                    }
                    else
                    {
                        return _UpFillBrsush;
                    }

                }
            }
            else
            {
                // Indexes past the end of the list get a fixed wheat fill.
                return new SolidColorBrush(Colors.Wheat);
            }

        }

        /// <summary>
        /// Stroke twin of OverrideFillBrush; past the end of the list it returns wheat.
        /// </summary>
        public Color? OverrideStrokeColor(IRenderableSeries rSeries, int index, IPointMetadata metadata)
        {
            if (index < _DataList.Count)
            {
                //根据前后数据变动判断亏盈
                var tmpData = _DataList[index].Open - _DataList[index].Close;
                if (tmpData > 0)
                {
                    return _DropStroke;

                }
                else if (tmpData < 0)
                {
                    return _UpStroke;

                }
                else
                {
                    if (index > 1)
                    {
                        if (_DataList[index].Open > _DataList[index - 1].Close)
                        {
                            return _UpStroke;
                        }
                        else if (_DataList[index].Open < _DataList[index - 1].Close)
                        {
                            return _DropStroke;
                        }
                        else
                        {
                            return OverrideStrokeColor(null, (index - 1), null);
                        }
                    }
                    else
                    {
                        return _UpStroke;
                    }

                }
            }
            else
            {
                return Colors.Wheat;
            }

        }
    }
}
