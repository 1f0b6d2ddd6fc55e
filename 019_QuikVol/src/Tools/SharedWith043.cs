// 019 reads these classes of 043 (CandlestickChart) under the names its files use: one copy each.
global using TradingInterval = CandlestickChart.DataStructures.TradingInterval;
global using YAxisLabelProviderRaw = CandlestickChart.LabelProviders.YAxisLabelProviderRaw;
