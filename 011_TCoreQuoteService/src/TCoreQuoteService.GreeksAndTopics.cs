/*
 * Turns option Greeks quotes from TCQuoteWrapperAPILib into GreeksData objects that hold both the
 * raw numbers and display strings, and passes topic, expiry and currency calls through to
 * _quoteApi. Most Greeks values arrive as longs scaled by 10^10, with Int64.MinValue marking a
 * missing value. GetGreeksQuote copies the raw fields, descales and rounds them to the frac_*
 * precisions, and works out changes against the previous values. It calls CPIVToCPSkew four times
 * through a shared pair of ref locals. The query methods log each call and return an empty string
 * when they cannot get an answer.
 */
using System;
using TCoreAPI;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine;
using Puzzle.Interfaces.Infrastructure;
using Infra = Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCQuoteWrapperAPILib;

namespace TCoreQuoteService
{
  public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
  {
    /// <summary>
    /// Builds one GreeksData from a quote in four steps: copy the raw fields, apply the straddle
    /// weight, build the display strings, then derive changes and skews. A missing value becomes
    /// "-" in most strings, "" in the theoretical and price-like strings, and "0" for margin. Later
    /// steps read q fields set earlier, so the order of assignments matters.
    /// </summary>
    protected GreeksData GetGreeksQuote(TCQuoteWrapperAPILib.OptionGreeks quote)
    {
      GreeksData q = new GreeksData(quote.Symbol);
      // Scratch outputs shared by the four CPIVToCPSkew calls below; each call overwrites both
      // values before they are read.
      string strSkewString = "-";
      long lSkew = Int64.MinValue;

      q.Ask = quote.Ask;
      q.Bid = quote.Bid;
      // Fields without a typed property are fetched by key through GetGreeksValue, and the checks
      // below treat Int64.MinValue from it as "missing".
      q.MIV = quote.GetGreeksValue("MIV");
      q.BIV = quote.BIV;
      q.BIV2 = quote.GetGreeksValue("BIV2");
      q.BIV3 = quote.GetGreeksValue("BIV3");
      q.BIV4 = quote.GetGreeksValue("BIV4");
      q.BIV5 = quote.GetGreeksValue("BIV5");
      q.Delta = quote.Delta;
      q.ExtVal = quote.ExtVal;
      q.TV = quote.GetGreeksValue("TV");
      q.ATV = quote.GetGreeksValue("ATV");
      q.YTV = quote.GetGreeksValue("YTV");
      q.YATV = quote.GetGreeksValue("YATV");
      q.Gamma = quote.Gamma;
      q.GreeksType = quote.GreeksType;
      q.HV_W13 = quote.HV_W13;
      q.HV_W26 = quote.HV_W26;
      q.HV_W4 = quote.HV_W4;
      q.HV_W52 = quote.HV_W52;
      q.HV_W8 = quote.HV_W8;
      q.ImpVol = quote.ImpVol;
      q.PreImpVol = quote.PreImpVol;
      q.IntVal = quote.IntVal;
      q.Last = quote.Last;
      q.Margin = quote.Margin;
      q.OI = quote.OI;
      q.PreciseTime = quote.PreciseTime;
      q.PreOI = quote.PreOI;
      q.Rho = quote.Rho;
      q.SIV = quote.SIV;
      q.SIV2 = quote.GetGreeksValue("SIV2");
      q.SIV3 = quote.GetGreeksValue("SIV3");
      q.SIV4 = quote.GetGreeksValue("SIV4");
      q.SIV5 = quote.GetGreeksValue("SIV5");
      q.Symbol = quote.Symbol;
      q.TheoVal = quote.TheoVal;
      q.Theta = quote.Theta;
      int tradeDay;
      // TryParse assigns 0 when the string is not an integer, so reusing tradeDay for TradingHours
      // cannot carry over the trade-day value.
      int.TryParse(quote.GetGreeksString("TradeDay"), out tradeDay);
      q.TradingDay = tradeDay;
      int.TryParse(quote.GetGreeksString("TradingHours"), out tradeDay);
      q.TradingHours = tradeDay;
      q.PutD = quote.GetGreeksValue("Putd");
      q.CallD = quote.GetGreeksValue("Calld");
      q.YPutD = quote.GetGreeksValue("YPutd");
      q.YCallD = quote.GetGreeksValue("YCalld");
      q.Volatility = quote.GetGreeksValue("Volatility");
      // PreVolatility is taken from PreImpVol, so the previous-volatility string and the yesterday
      // skews further down share one source.
      q.PreVolatility = quote.PreImpVol;
      q.Straddle = quote.GetGreeksValue("Straddle");
      q.YStraddle = quote.GetGreeksValue("YStraddle");
      q.StraddleStrike = quote.GetGreeksValue("StraddleStrike");
      q.StraddleWeight = quote.GetGreeksValue("StraddleWeight");
      // The weight is applied only when it is positive; a zero or negative weight leaves both
      // straddles as received.
      if (q.StraddleWeight > 0)
      {
        try
        {
          // This runs before the Int64.MinValue checks further down. A missing straddle is therefore
          // left unmultiplied so it still matches the "-" sentinel.
          if (q.Straddle != Int64.MinValue)
            q.Straddle = q.Straddle * q.StraddleWeight;
          if (q.YStraddle != Int64.MinValue)
            q.YStraddle = q.YStraddle * q.StraddleWeight;
        }
        catch (Exception ex)
        {
          // A failure here is only logged, and the straddles keep whatever value they held, so
          // formatting below still runs.
          _logManager.Error(this, ex);
        }
      }
      // Descale, turn into a percentage and round to frac_IV places; e.g. 2,500,000,000 → 0.25 →
      // 25, shown as "25.00" when frac_IV is 2.
      q.VolatilityString = q.Volatility == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.Volatility / 10000000000M * 100, frac_IV));
      q.PreVolatilityString = q.PreVolatility == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.PreVolatility / 10000000000M * 100, frac_IV));

      decimal PreVolatility_IVValue = default(decimal);
      decimal Volatility_IVValue = default(decimal);
      try
      {
        // The rounded strings are parsed back, so a "-" fails to parse and counts as 0, and the
        // change reflects the displayed precision.
        if (!string.IsNullOrWhiteSpace(q.PreVolatilityString))
        {
          decimal.TryParse(q.PreVolatilityString.Replace("%", ""), out PreVolatility_IVValue);
        }

        if (!string.IsNullOrWhiteSpace(q.VolatilityString))
        {
          decimal.TryParse(q.VolatilityString.Replace("%", ""), out Volatility_IVValue);
        }
      }
      catch (Exception ex)
      {
        _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
      }

      // E.g. previous "20.00" and current "25.00" give a change of 5.00. If either side is
      // missing, the change equals the other value, signed.
      q.VolatilityChangeString = (Volatility_IVValue - PreVolatility_IVValue).ToString();
      decimal diff = Volatility_IVValue - PreVolatility_IVValue;
      string changePercent = "";
      // The percentage is left empty when nothing changed or there is no previous value, which
      // also avoids dividing by zero; with 20 → 25 it gives 5 / 20 * 100 = "25.00%".
      if (!diff.Equals(decimal.Zero) && !PreVolatility_IVValue.Equals(decimal.Zero))
      {
        changePercent = string.Format("{0:0.00}%", diff / PreVolatility_IVValue * 100);
      }
      q.VolatilityChangePercentString = changePercent;

      // These strings use the same descale-and-percent rule as VolatilityString.
      q.PutDString = q.PutD == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.PutD / 10000000000M * 100, frac_IV));
      q.YPutDString = q.YPutD == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.YPutD / 10000000000M * 100, frac_IV));
      q.CallDString = q.CallD == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.CallD / 10000000000M * 100, frac_IV));
      q.YCallDString = q.YCallD == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.YCallD / 10000000000M * 100, frac_IV));
      q.CIV25D = quote.GetGreeksValue("25DCIV");
      q.PIV25D = quote.GetGreeksValue("25DPIV");
      q.CIV25DString = q.CIV25D == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.CIV25D / 10000000000M * 100, frac_IV));
      q.PIV25DString = q.PIV25D == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.PIV25D / 10000000000M * 100, frac_IV));

      // Straddle values are only descaled, not rounded; e.g. 123,450,000,000 becomes "12.345".
      q.StraddleString = q.Straddle == Int64.MinValue ? "-" : (q.Straddle / 10000000000M).ToString();
      q.YStraddleString = q.YStraddle == Int64.MinValue ? "-" : (q.YStraddle / 10000000000M).ToString();

      q.StraddleStrikeString = q.StraddleStrike == Int64.MinValue ? "-" : (q.StraddleStrike / 10000000000M).ToString();
      // Today's call and put skews are measured against Volatility, while the yesterday skews
      // below use PreImpVol.
      CPIVToCPSkew(q.CallD, q.Volatility, ref strSkewString, ref lSkew);
      q.CSkew = lSkew;
      q.CSkewString = strSkewString;
      CPIVToCPSkew(q.PutD, q.Volatility, ref strSkewString, ref lSkew);
      q.PSkew = lSkew;
      q.PSkewString = strSkewString;
      CPIVToCPSkew(q.YCallD, q.PreImpVol, ref strSkewString, ref lSkew);
      q.YCSkew = lSkew;
      q.YCSkewString = strSkewString;
      CPIVToCPSkew(q.YPutD, q.PreImpVol, ref strSkewString, ref lSkew);
      q.YPSkew = lSkew;
      q.YPSkewString = strSkewString;
      q.UnderlyingAsset = quote.UnderlyingAsset;
      q.UndOI = quote.UndOI;
      q.UndVol = quote.UndVol;
      q.Vega = quote.Vega;
      q.VIX = quote.VIX;
      q.Vol = quote.Vol;
      q.CPIV = quote.GetGreeksValue("CPIV");
      q.CallOI = quote.GetGreeksValue("CallOI");
      q.CallVol = quote.GetGreeksValue("CallVol");
      q.PutOI = quote.GetGreeksValue("PutOI");
      q.PutVol = quote.GetGreeksValue("PutVol");
      q.VIX1 = quote.GetGreeksValue("VIX1");
      q.VIX2 = quote.GetGreeksValue("VIX2");
      q.LR = quote.GetGreeksValue("LR");
      q.RealLR = quote.GetGreeksValue("RealLR");
      q.OPR = quote.GetGreeksValue("OPR");
      q.ROI = quote.GetGreeksValue("ROI");
      q.BER = quote.GetGreeksValue("BER");
      // LR is only descaled, and RealLR is also divided by 100. OPR, ROI and BER are multiplied by
      // 100 and get a "%" suffix; e.g. an OPR of 150,000,000 gives "1.50%" when frac_IV is 2.
      q.LRString = q.LR == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.LR / 10000000000M, frac_IV));
      q.RealLRString = q.RealLR == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.RealLR / 10000000000M / 100, frac_IV));
      q.OPRString = q.OPR == Int64.MinValue ? "-" : String.Format("{0:F" + frac_IV + "}%", Math.Round(q.OPR / 10000000000M * 100, frac_IV));
      q.ROIString = q.ROI == Int64.MinValue ? "-" : String.Format("{0:F" + frac_IV + "}%", Math.Round(q.ROI / 10000000000M * 100, frac_IV));
      q.BERString = q.BER == Int64.MinValue ? "-" : String.Format("{0:F" + frac_IV + "}%", Math.Round(q.BER / 10000000000M * 100, frac_IV));

      q.Charm = quote.GetGreeksValue("Charm");
      q.Vanna = quote.GetGreeksValue("Vanna");
      q.Vomma = quote.GetGreeksValue("Vomma");
      q.Speed = quote.GetGreeksValue("Speed");
      q.Zomma = quote.GetGreeksValue("Zomma");
      // These second-order Greeks are only descaled and use the frac_Delta precision.
      q.CharmString = q.Charm == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Delta + "}", Math.Round(q.Charm / 10000000000M, frac_Delta));
      q.VannaString = q.Vanna == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Delta + "}", Math.Round(q.Vanna / 10000000000M, frac_Delta));
      q.VommaString = q.Vomma == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Delta + "}", Math.Round(q.Vomma / 10000000000M, frac_Delta));
      q.SpeedString = q.Speed == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Delta + "}", Math.Round(q.Speed / 10000000000M, frac_Delta));
      q.ZommaString = q.Zomma == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Delta + "}", Math.Round(q.Zomma / 10000000000M, frac_Delta));


      // Delta carries an extra factor of 100, so it is divided by 100 after descaling; e.g.
      // 5,000,000,000,000 → 500 → 5.
      q.DeltaString = quote.Delta == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Delta + "}", Math.Round((decimal)quote.Delta / 10000000000M / 100, frac_Delta));
      q.GammaString = quote.Gamma == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Gamma + "}", Math.Round(quote.Gamma / 10000000000M, frac_Gamma));
      q.ThetaString = quote.Theta == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Theta + "}", Math.Round(quote.Theta / 10000000000M, frac_Theta));
      q.VegaString = quote.Vega == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Vega + "}", Math.Round(quote.Vega / 10000000000M, frac_Vega));
      // Historical, implied, BIV and SIV volatilities are only descaled, with no ×100, unlike
      // VolatilityString above.
      q.HV_W13String = quote.HV_W13 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.HV_W13 / 10000000000M, frac_IV));
      q.HV_W26String = quote.HV_W26 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.HV_W26 / 10000000000M, frac_IV));
      q.HV_W4String = quote.HV_W4 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.HV_W4 / 10000000000M, frac_IV));
      q.HV_W52String = quote.HV_W52 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.HV_W52 / 10000000000M, frac_IV));
      q.HV_W8String = quote.HV_W8 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.HV_W8 / 10000000000M, frac_IV));
      q.ImpVolString = quote.ImpVol == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.ImpVol / 10000000000M, frac_IV));
      q.PreImpVolString = quote.PreImpVol == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.PreImpVol / 10000000000M, frac_IV));
      q.RhoString = quote.Rho == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_Rho + "}", Math.Round(quote.Rho / 10000000000M, frac_Rho));
      q.BIVString = quote.BIV == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.BIV / 10000000000M, frac_IV));
      q.BIV2String = q.BIV2 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.BIV2 / 10000000000M, frac_IV));
      q.BIV3String = q.BIV3 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.BIV3 / 10000000000M, frac_IV));
      q.BIV4String = q.BIV4 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.BIV4 / 10000000000M, frac_IV));
      q.BIV5String = q.BIV5 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.BIV5 / 10000000000M, frac_IV));
      q.SIVString = quote.SIV == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(quote.SIV / 10000000000M, frac_IV));
      q.SIV2String = q.SIV2 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.SIV2 / 10000000000M, frac_IV));
      q.SIV3String = q.SIV3 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.SIV3 / 10000000000M, frac_IV));
      q.SIV4String = q.SIV4 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.SIV4 / 10000000000M, frac_IV));
      q.SIV5String = q.SIV5 == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.SIV5 / 10000000000M, frac_IV));
      q.CPIVString = q.CPIV == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.CPIV / 10000000000M, frac_IV));
      // A missing margin is shown as "0", not "-".
      q.MarginString = quote.Margin == Int64.MinValue ? "0" : (quote.Margin / 10000000000M).ToString();
      q.MIVString = q.MIV == Int64.MinValue ? "-" : String.Format(@"{0:F" + frac_IV + "}", Math.Round(q.MIV / 10000000000M, frac_IV));

      // The same parse-back and change calculation as for Volatility, applied to ImpVol and
      // PreImpVol.
      decimal PreImpVol_IVValue = default(decimal);
      decimal ImpVol_IVValue = default(decimal);
      try
      {
        if (!string.IsNullOrWhiteSpace(q.PreImpVolString))
        {
          decimal.TryParse(q.PreImpVolString.Replace("%", ""), out PreImpVol_IVValue);
        }

        if (!string.IsNullOrWhiteSpace(q.ImpVolString))
        {
          decimal.TryParse(q.ImpVolString.Replace("%", ""), out ImpVol_IVValue);
        }
      }
      catch (Exception ex)
      {
        _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
      }

      q.ImpVolChangeString = (ImpVol_IVValue - PreImpVol_IVValue).ToString();
      decimal diffimpvol = ImpVol_IVValue - PreImpVol_IVValue;
      string changePercentimpvol = "";
      if (!diffimpvol.Equals(decimal.Zero) && !PreImpVol_IVValue.Equals(decimal.Zero))
      {
        changePercentimpvol = string.Format("{0:0.00}%", diffimpvol / PreImpVol_IVValue * 100);
      }
      q.ImpVolChangePercentString = changePercentimpvol;
      // A missing theoretical value becomes "", which also skips the tick-size rounding below.
      q.TheoryString = quote.TheoVal == Int64.MinValue ? "" : (quote.TheoVal / 10000000000M).ToString();

      if (q.TheoryString != "")
      {
        // -1 means the number of decimals is unknown. If the instrument lookup throws, it stays -1
        // and the descaled string is kept without rounding.
        int decpoint = -1;
        try
        {
          TCoreAPI.Util.InstrumentInfo info = TCoreAPI.Util.GetInstrumentInfo(quote.Symbol);
          double tsu = 0.0;
          if (double.TryParse(info.TickSize, out tsu))
          {
            // The decimal count comes from the digits after the point in the tick size; e.g.
            // "0.05" → "0.05" → 4 − 1 − 1 = 2 places, while "5" gives 0.
            string strTsu = tsu.ToString();
            if (strTsu.IndexOf('.') > 0)
            {
              decpoint = strTsu.Length - strTsu.IndexOf('.') - 1;
            }
            else
            {
              decpoint = 0;
            }
          }
          else
          {
            // A tick size that does not parse falls back to 2 decimal places.
            decpoint = 2;
          }
        }
        catch (Exception ex)
        {
          _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
        }
        if (decpoint >= 0)
        {
          decimal dTheoryValue = 0;
          decimal.TryParse(q.TheoryString, out dTheoryValue);
          // Rounding here is away from zero, so 2.345 at 2 places becomes 2.35 rather than the
          // banker's 2.34 that Math.Round gives by default.
          q.TheoryString = String.Format(@"{0:F" + decpoint + "}", Math.Round(dTheoryValue, decpoint, MidpointRounding.AwayFromZero));
        }
      }
      // These price-like values are formatted per symbol through ConvertToDisplay, and a missing
      // value becomes "".
      q.ExtValString = quote.ExtVal == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ExtVal);
      q.TVString = quote.GetGreeksValue("TV") == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.GetGreeksValue("TV"));
      q.ATVString = quote.GetGreeksValue("ATV") == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.GetGreeksValue("ATV"));
      q.YTVString = quote.GetGreeksValue("YTV") == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.GetGreeksValue("YTV"));
      q.YATVString = quote.GetGreeksValue("YATV") == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.GetGreeksValue("YATV"));
      q.IntValString = quote.IntVal == Int64.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.IntVal);

      q.TDTime = quote.GetGreeksValue("TDTime");
      // TDTime always uses 4 decimal places, whatever the frac_* settings.
      q.TDTimeString = q.TDTime == Int64.MinValue ? "-" : String.Format(@"{0:F4}", Math.Round(q.TDTime / 10000000000M, 4));

      return q;
    }

    /// <summary>
    /// Computes lCP as a percentage of lIV. The 10^10 scale cancels in the ratio, and the result is
    /// scaled back up for lSkew; e.g. 3,000,000,000 over 2,500,000,000 gives "120.00" and lSkew
    /// 1,200,000,000,000.
    /// </summary>
    private void CPIVToCPSkew(long lCP, long lIV, ref string strSkewString, ref long lSkew)
    {
      try
      {
        // Resetting first matters because callers reuse the same ref variables, so a missing input
        // must not keep the previous call's skew.
        strSkewString = "-";
        lSkew = Int64.MinValue;
        if (lCP != Int64.MinValue && lIV != Int64.MinValue)
        {
          // An lIV of 0 throws DivideByZeroException, which is logged below, and both outputs stay
          // at the sentinel set above.
          decimal skew = ((decimal)lCP) / ((decimal)lIV) * 100;
          strSkewString = skew.ToString("F2");
          lSkew = (long)(skew * 10000000000);
        }
      }
      catch (Exception ex)
      {
        _logManager.Error(this, ex);
      }
    }

    /// <summary>
    /// These API callbacks only log the event with _shortID; nothing else is updated.
    /// </summary>
    protected void QuoteAPI_OnUserAppConfig(string queryKey, string appConfig)
    {
      _logManager.Info(String.Format("[{0}] TCoreQuoteService QuoteAPI_OnUserAppConfig", _shortID));
    }

    protected void QuoteAPI_OnSymbolLookupUpdate()
    {
      _logManager.Info(String.Format("[{0}] TCoreQuoteService QuoteAPI_OnSymbolLookupUpdate", _shortID));
    }

    protected void QuoteAPI_OnInstrumentInfoUpdate()
    {
      _logManager.Info(String.Format("[{0}] TCoreQuoteService QuoteAPI_OnInstrumentInfoUpdate", _shortID));
    }

    protected void QuoteAPI_OnProductCurrencyUpdate()
    {
      _logManager.Info(String.Format("[{0}] TCoreQuoteService QuoteAPI_OnProductCurrencyUpdate", _shortID));
    }

    /// <summary>
    /// The API takes an extra by-ref argument; it is passed as null, and anything the API writes
    /// back is discarded.
    /// </summary>
    public void TopicPublish(string Topic, Int32 Param1, string Param2)
    {
      object pvParam = null;
      _quoteApi.TopicPublish(Topic, Param1, Param2, ref pvParam);
    }

    public void TopicSub(string Topic)
    {
      _quoteApi.TopicSub(Topic);
    }
    public void TopicUnsub(string Topic)
    {
      _quoteApi.TopicUnsub(Topic);
    }
    /// <summary>
    /// Relays a topic from the API to OnSetTopic subscribers when there are any. Any subscriber
    /// exception is logged and not passed back to the API.
    /// </summary>
    protected void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
    {
      try
      {
        _logManager.Info(String.Format("[{0}] TCoreQuoteService QuoteAPI_OnTopic strTopic[{1}], lParam[{2}], strParam[{3}]]", _shortID, strTopic, lParam, strParam));
        if (OnSetTopic != null)
        {
          // pvParam is passed by value, so a subscriber cannot replace the reference that goes
          // back to the API through the ref parameter.
          OnSetTopic(strTopic, lParam, strParam, pvParam);
        }
      }
      catch (Exception ex)
      {
        _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// Unlike the two currency lookups below, being disconnected only logs here, and _quoteApi is
    /// still called when it is not null. The method returns "" if there is no API or the call
    /// throws.
    /// </summary>
    public string GetExpirationDate(string Symbol)
    {
      string expirationDate = "";
      try
      {
        if (!_isConnected)
        {
          _logManager.Info(String.Format("[{0}] TCoreQuoteService GetExpirationDate[{1}] fail, not conntected", _shortID, Symbol));
        }
        if (_quoteApi != null)
        {
          expirationDate = _quoteApi.GetExpirationDate(Symbol);
          _logManager.Info(String.Format("[{0}] TCoreQuoteService GetExpirationDate[{1}]={2}", _shortID, Symbol, expirationDate));
        }
      }
      catch (Exception ex)
      {
        _logManager.Error(String.Format("[{0}] TCoreQuoteService GetExpirationDate[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
      }
      return expirationDate;
    }

    /// <summary>
    /// Returns "" without calling the API when disconnected, when _quoteApi is null, or when the
    /// call throws.
    /// </summary>
    public string GetProductCurrency(string Symbol)
    {
      string productCurrency = "";
      try
      {
        if (!_isConnected)
        {
          _logManager.Info(String.Format("[{0}] TCoreQuoteService GetProductCurrency[{1}] fail, not conntected", _shortID, Symbol));
        }
        else if (_quoteApi != null)
        {
          productCurrency = _quoteApi.GetProductCurrency(Symbol);
          _logManager.Info(String.Format("[{0}] TCoreQuoteService GetProductCurrency[{1}]", _shortID, Symbol));
        }
      }
      catch (Exception ex)
      {
        _logManager.Error(String.Format("[{0}] TCoreQuoteService GetProductCurrency[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
      }
      return productCurrency;
    }

    /// <summary>
    /// Returns the rate as the API's string, and "" when disconnected, when _quoteApi is null, or
    /// on an exception.
    /// </summary>
    public string GetCurrencyExchangeRate(string Currency)
    {
      string exchangeRate = "";
      try
      {
        if (!_isConnected)
        {
          _logManager.Info(String.Format("[{0}] TCoreQuoteService GetCurrencyExchangeRate[{1}] fail, not conntected", _shortID, Currency));
        }
        else if (_quoteApi != null)
        {
          exchangeRate = _quoteApi.GetCurrencyExchangeRate(Currency);
          _logManager.Info(String.Format("[{0}] TCoreQuoteService GetCurrencyExchangeRate[{1}]", _shortID, Currency));
        }
      }
      catch (Exception ex)
      {
        _logManager.Error(String.Format("[{0}] TCoreQuoteService GetCurrencyExchangeRate[{1}] Exception[{2}]", _shortID, Currency, ex.ToString()));
      }
      return exchangeRate;
    }
  }
}
