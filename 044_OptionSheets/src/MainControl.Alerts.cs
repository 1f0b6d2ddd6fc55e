/*
 * The MainControl code here turns implied-volatility and traded-volume thresholds into alert flags
 * on the option quote tables, opens an order box through the event platform, and saves and loads
 * those thresholds in an INI file. Symbols are dot-separated: field 4 is the month key, field 5
 * the side ("C" or "P"), and fields 6 onward form the strike. Thresholds live in dict_alert_iv_up,
 * dict_alert_iv_down and dict_alert_volume, keyed by "month.side". ReadAlertSetting fills those
 * dictionaries, SaveAlertSetting writes them back, and both Reset methods read them to compute
 * flags. An empty symbol makes a Reset method recompute every known symbol on a new thread; any
 * other symbol is handled on the calling thread.
 */
namespace OptionSheets
{
  using I4Framework;
  using Puzzle.Predefine.Domains;
  using System;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Runtime.InteropServices;
  using Puzzle.Predefine.Enum;
  using TCoreAPI;
  using System.Xml.Serialization;
  using Puzzle.Interfaces.Infrastructure;
  using System.Threading;
  using System.Diagnostics;

  /// <summary>
  /// Interaction logic for MainControl.xaml
  /// </summary>
  public partial class MainControl : SimpleSymbolWidget
  {
    #region 勾選設定
    /// <summary>
    /// Given "", the method walks every key of dict_reset_iv in the background; otherwise it
    /// handles only the named symbol. A null symbol goes to the single-symbol branch, where Split
    /// throws, and the outer catch logs the exception.
    /// </summary>
    public void ResetIVAlert(string symbol)
    {
      try
      {
        if (symbol == "")
        {
          new Thread(() =>
          {
            try
            {
              // ToList takes a copy of the keys first, so changes to dict_reset_iv made while the
              // loop runs do not change which keys are visited.
              foreach (string key in dict_reset_iv.Keys.ToList())
              {
                // A key needs at least six dot-separated parts, or the indexing throws; the
                // thread's catch then stops the loop for all remaining keys.
                string[] k = key.Split('.');
                string year = k[4];
                string side = k[5];
                decimal upper_IV;
                decimal lower_IV;
                upper_IV = 0;
                lower_IV = 0;

                string priceadj = Util.GetInstrumentInfo(key).SetPRIADJ;
                string strikeStr = "";
                // The strike parts are rejoined because the strike itself may contain dots, e.g.
                // parts "17" and "5" give "17.5". The price-adjust text is then appended to form
                // the lookup key, and a missing entry throws KeyNotFoundException.
                for (int i = 6; i < k.Length; i++)
                {
                  if (strikeStr != "")
                  {
                    strikeStr += ".";
                  }

                  strikeStr += k[i];
                }
                decimal strike = dict_strikeString_to_strikeDecimal[strikeStr + priceadj];

                // IndexOf returns -1 for an unknown strike or month, and then nothing is written
                // for this key.
                int strikeIndex = this.list_strike.IndexOf(strike);
                int monthIndex = list_month.IndexOf(k[4]);


                int c_index = 0;
                int p_index = 0;

                if (strikeIndex >= 0 && monthIndex >= 0)
                {
                  // Each month takes five table slots. For month index m, a call fills slots 5m+1
                  // and 5m+2 and a put fills 5m+3 and 5m+4; for example, a put in month 2 fills 13
                  // and 14. Any other side letter leaves both indexes at 0.
                  if (k[5] == "C")
                  {
                    c_index = monthIndex * 5 + 1;
                    p_index = monthIndex * 5 + 2;
                  }
                  else if (k[5] == "P")
                  {
                    c_index = monthIndex * 5 + 3;
                    p_index = monthIndex * 5 + 4;
                  }

                  int cAlert = 0;
                  int pAlert = 0;
                  // Without thresholds for this month and side, both flags stay 0, which clears
                  // any earlier alert. Stored thresholds are multiplied by 100 before use, so a
                  // saved 0.05 is compared as 5.
                  if (dict_alert_iv_up.ContainsKey(year + "." + side))
                  {
                    upper_IV = dict_alert_iv_up[year + "." + side];
                    lower_IV = dict_alert_iv_down[year + "." + side];
                    upper_IV = upper_IV * 100;
                    lower_IV = lower_IV * 100;

                    // The drift is measured from the value in dict_reset_iv. Here the key comes
                    // from that dictionary, so the indexer finds it.
                    decimal reset_iv = this.dict_reset_iv[key];
                    decimal iv = 0;
                    this.dict_iv.TryGetValue(key, out iv);
                    decimal ask_iv = 0;
                    decimal bid_iv = 0;
                    // dict_b_iv supplies ask_iv, which drives cAlert, and dict_s_iv supplies
                    // bid_iv, which drives pAlert. A missing entry leaves the value at 0.
                    this.dict_b_iv.TryGetValue(key, out ask_iv);
                    this.dict_s_iv.TryGetValue(key, out bid_iv);

                    // The flag is 1 when the drift exceeds the upper threshold, 2 when it falls
                    // below the lower one, and 0 otherwise. For example, a reset of 20, an upper
                    // threshold of 0.05 (compared as 5) and an ask of 26 give a drift of 6, so the
                    // flag is 1.
                    if (ask_iv - reset_iv > upper_IV)
                    {
                      cAlert = 1;
                    }
                    else if (ask_iv - reset_iv < lower_IV)
                    {
                      cAlert = 2;
                    }

                    if (bid_iv - reset_iv > upper_IV)
                    {
                      pAlert = 1;
                    }
                    else if (bid_iv - reset_iv < lower_IV)
                    {
                      pAlert = 2;
                    }
                  }

                  // The pair goes to every horizontal table. The Count checks skip any table that
                  // has too few slots for this month.
                  foreach (string k2 in dict_quoteTableDatas.Keys.ToList())
                  {
                    if (dict_quoteTableDatas[k2].Count > c_index)
                    {
                      dict_quoteTableDatas[k2][c_index].SetIVAlert(strikeIndex, cAlert);
                    }

                    if (dict_quoteTableDatas[k2].Count > p_index)
                    {
                      dict_quoteTableDatas[k2][p_index].SetIVAlert(strikeIndex, pAlert);
                    }
                  }
                }
              }
            }
            catch (Exception ex)
            {
              // Errors on this thread go to Trace rather than to logger.
              Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
          }).Start();
        }
        else
        {
          // This branch parses the symbol in the same way as the loop above, but runs on the
          // caller's thread.
          string[] k = symbol.Split('.');
          string year = k[4];
          string side = k[5];
          decimal upper_IV;
          decimal lower_IV;
          upper_IV = 0;
          lower_IV = 0;

          string priceadj = Util.GetInstrumentInfo(symbol).SetPRIADJ;
          string strikeStr = "";
          for (int i = 6; i < k.Length; i++)
          {
            if (strikeStr != "")
            {
              strikeStr += ".";
            }

            strikeStr += k[i];
          }
          decimal strike = dict_strikeString_to_strikeDecimal[strikeStr + priceadj];

          int strikeIndex = this.list_strike.IndexOf(strike);
          int monthIndex = list_month.IndexOf(k[4]);


          int c_index = 0;
          int p_index = 0;

          // The vertical tables receive the two alerts at positions 0 and 1 of the row for this
          // strike for a call, and at 3 and 4 for a put.
          int index = 0;
          if (strikeIndex >= 0 && monthIndex >= 0)
          {
            if (k[5] == "C")
            {
              c_index = monthIndex * 5 + 1;
              p_index = monthIndex * 5 + 2;
            }
            else if (k[5] == "P")
            {
              c_index = monthIndex * 5 + 3;
              p_index = monthIndex * 5 + 4;
              index = 3;
            }

            int cAlert = 0;
            int pAlert = 0;
            if (dict_alert_iv_up.ContainsKey(year + "." + side))
            {
              upper_IV = dict_alert_iv_up[year + "." + side];
              lower_IV = dict_alert_iv_down[year + "." + side];
              upper_IV = upper_IV * 100;
              lower_IV = lower_IV * 100;

              // Unlike the loop above, the symbol may be absent from dict_reset_iv here; the
              // indexer then throws and the outer catch logs it.
              decimal reset_iv = this.dict_reset_iv[symbol];
              decimal iv = 0;
              this.dict_iv.TryGetValue(symbol, out iv);
              decimal ask_iv = 0;
              decimal bid_iv = 0;
              this.dict_b_iv.TryGetValue(symbol, out ask_iv);
              this.dict_s_iv.TryGetValue(symbol, out bid_iv);

              if (ask_iv - reset_iv > upper_IV)
              {
                cAlert = 1;
              }
              else if (ask_iv - reset_iv < lower_IV)
              {
                cAlert = 2;
              }

              if (bid_iv - reset_iv > upper_IV)
              {
                pAlert = 1;
              }
              else if (bid_iv - reset_iv < lower_IV)
              {
                pAlert = 2;
              }
            }

            foreach (string k2 in dict_quoteTableDatas.Keys.ToList())
            {
              if (dict_quoteTableDatas[k2].Count > c_index)
              {
                dict_quoteTableDatas[k2][c_index].SetIVAlert(strikeIndex, cAlert);
              }

              if (dict_quoteTableDatas[k2].Count > p_index)
              {
                dict_quoteTableDatas[k2][p_index].SetIVAlert(strikeIndex, pAlert);
              }
            }


            // In a vertical table, rows are found by month key and then by strike index, and the
            // call or put offset picks the cell. There is no ContainsKey check, so a table lacking
            // this month throws and the outer catch logs the error.
            foreach (string k2 in dict_quoteTableVerticalDatas.Keys.ToList())
            {
              dict_quoteTableVerticalDatas[k2][year][strikeIndex].SetIVAlert(index, cAlert);
              dict_quoteTableVerticalDatas[k2][year][strikeIndex].SetIVAlert(index + 1, pAlert);
            }
          }
        }
      }
      catch (Exception ex)
      {
        logger.Error(this, ex);
      }
    }

    /// <summary>
    /// Sets a volume flag of 1 when the traded quantity for a symbol is above the configured volume
    /// for its month and side, and 0 otherwise. The same flag goes into both slots of the pair.
    /// </summary>
    public void ResetVolumeAlert(string symbol)
    {
      try
      {
        if (symbol == string.Empty)
        {
          new Thread(() =>
          {
            try
            {
              // In this branch the keys come from dict_tradQuantity, so the indexer lookup below
              // finds them.
              foreach (string key in dict_tradQuantity.Keys.ToList())
              {
                string[] k = key.Split('.');
                string year = k[4];
                string side = k[5];
                string priceadj = Util.GetInstrumentInfo(key).SetPRIADJ;
                string strikeStr = "";
                for (int i = 6; i < k.Length; i++)
                {
                  if (strikeStr != "")
                  {
                    strikeStr += ".";
                  }

                  strikeStr += k[i];
                }

                decimal strike = dict_strikeString_to_strikeDecimal[strikeStr + priceadj];

                int strikeIndex = this.list_strike.IndexOf(strike);
                int monthIndex = list_month.IndexOf(k[4]);

                int c_index = 0;
                int p_index = 0;

                int index = 0;
                if (strikeIndex >= 0 && monthIndex >= 0)
                {
                  if (k[5] == "C")
                  {
                    c_index = monthIndex * 5 + 1;
                    p_index = monthIndex * 5 + 2;
                  }
                  else if (k[5] == "P")
                  {
                    c_index = monthIndex * 5 + 3;
                    p_index = monthIndex * 5 + 4;
                    index = 3;
                  }

                  int relevantPriceAlert = 0;

                  if (dict_alert_volume.ContainsKey(year + "." + side))
                  {
                    int value = dict_alert_volume[year + "." + side];

                    {
                      // The comparison is strict: with a threshold of 100, a traded quantity of
                      // 100 gives 0 and 101 gives 1.
                      if (dict_tradQuantity[key] > value)
                      {
                        relevantPriceAlert = 1;
                      }
                    }
                  }

                  foreach (string k2 in dict_quoteTableDatas.Keys.ToList())
                  {
                    if (dict_quoteTableDatas[k2].Count > c_index)
                    {
                      dict_quoteTableDatas[k2][c_index].SetVolumeAlert(strikeIndex, relevantPriceAlert);
                    }

                    if (dict_quoteTableDatas[k2].Count > p_index)
                    {
                      dict_quoteTableDatas[k2][p_index].SetVolumeAlert(strikeIndex, relevantPriceAlert);
                    }
                  }

                  // Vertical tables are written only when they hold a row set for this month key;
                  // the strike row itself is indexed directly.
                  foreach (string k2 in dict_quoteTableVerticalDatas.Keys.ToList())
                  {
                    if (dict_quoteTableVerticalDatas.ContainsKey(k2))
                    {
                      if (dict_quoteTableVerticalDatas[k2].ContainsKey(year))
                      {
                        dict_quoteTableVerticalDatas[k2][year][strikeIndex].SetVolumeAlert(index, relevantPriceAlert);
                        dict_quoteTableVerticalDatas[k2][year][strikeIndex].SetVolumeAlert(index + 1, relevantPriceAlert);
                      }
                    }
                  }
                }
              }
            }
            catch (Exception ex)
            {
              Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
          }).Start();
        }
        else
        {
          string[] k = symbol.Split('.');
          string year = k[4];
          string side = k[5];
          string priceadj = Util.GetInstrumentInfo(symbol).SetPRIADJ;
          string strikeStr = "";
          for (int i = 6; i < k.Length; i++)
          {
            if (strikeStr != "")
            {
              strikeStr += ".";
            }

            strikeStr += k[i];
          }

          decimal strike = dict_strikeString_to_strikeDecimal[strikeStr + priceadj];

          int strikeIndex = this.list_strike.IndexOf(strike);
          int monthIndex = list_month.IndexOf(k[4]);

          int c_index = 0;
          int p_index = 0;

          int index = 0;
          if (strikeIndex >= 0 && monthIndex >= 0)
          {
            if (k[5] == "C")
            {
              c_index = monthIndex * 5 + 1;
              p_index = monthIndex * 5 + 2;
            }
            else if (k[5] == "P")
            {
              c_index = monthIndex * 5 + 3;
              p_index = monthIndex * 5 + 4;
              index = 3;
            }

            int relevantPriceAlert = 0;

            if (dict_alert_volume.ContainsKey(year + "." + side))
            {
              int value = dict_alert_volume[year + "." + side];
              int trade_v = 0;
              // A symbol with no recorded traded quantity keeps the flag at 0.
              if (dict_tradQuantity.TryGetValue(symbol, out trade_v))
              {
                if (trade_v > value)
                {
                  relevantPriceAlert = 1;
                }
              }
            }

            foreach (string k2 in dict_quoteTableDatas.Keys.ToList())
            {
              if (dict_quoteTableDatas[k2].Count > c_index)
              {
                dict_quoteTableDatas[k2][c_index].SetVolumeAlert(strikeIndex, relevantPriceAlert);
              }

              if (dict_quoteTableDatas[k2].Count > p_index)
              {
                dict_quoteTableDatas[k2][p_index].SetVolumeAlert(strikeIndex, relevantPriceAlert);
              }
            }

            // This loop iterates the live key collection without first taking a copy.
            foreach (string k2 in dict_quoteTableVerticalDatas.Keys)
            {
              if (dict_quoteTableVerticalDatas.ContainsKey(k2))
              {
                if (dict_quoteTableVerticalDatas[k2].ContainsKey(year))
                {
                  dict_quoteTableVerticalDatas[k2][year][strikeIndex].SetVolumeAlert(index, relevantPriceAlert);
                  dict_quoteTableVerticalDatas[k2][year][strikeIndex].SetVolumeAlert(index + 1, relevantPriceAlert);
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        logger.Error(this, ex);
      }
    }

    /// <summary>
    /// Publishes an OpenWidget request for one lot of the symbol, using the order box type from the
    /// global settings. A null or empty symbol returns without publishing anything.
    /// </summary>
    public void ShowOrderBox(string symbol, int side)
    {
      try
      {
        if (string.IsNullOrEmpty(symbol))
        {
          return;
        }

        OpenWidgetEventPlatformArgs ew = new OpenWidgetEventPlatformArgs(this, Guid.Empty);
        ew.Symbol = symbol;
        ew.Lots = 1;
        ew.Args = gobalSetting.OrderBoxType;
        ew.SyncSymbol = false;
        ew.SetChannel(Puzzle.Predefine.Enum.EventPlatformChannelEnum.OpenWidget);
        // The channel must be set before this line, because it selects which event platform
        // receives the request.
        EventPlatformFactory.FetchEventPlatform(ew.EventPlatformChannel).Publish(ew);
      }
      catch (Exception ex)
      {
        logger.Error(this, ex);
      }
    }

    /// <summary>
    /// 儲存每個交易所每個類月的警示設定
    /// </summary>
    public void SaveAlertSetting()
    {
      try
      {
        // Without class information there is no section name, so nothing is written.
        if (classTypeInfo == null)
        {
          return;
        }

        string exchange = classTypeInfo.ExchangeInfo.Code;
        string product = classTypeInfo.Code;

        // The section name is "exchange,product", the same form that ReadAlertSetting builds.
        string section = exchange + "," + product;

        string iniFilePathName = Prop.AppUsersPath + "AlertSetting.ini";

        // 先清除

        Common.WritePrivateProfileString(section, null, null, iniFilePathName);

        // Each key in dict_alert_iv_up must also exist in the other two dictionaries. A missing
        // key throws after the section has already been cleared, so the keys not yet written are
        // lost. Each value is stored as "up,down,volume", e.g. "0.05,-0.03,500".
        foreach (string key in dict_alert_iv_up.Keys)
        {
          decimal iv_up = dict_alert_iv_up[key];
          decimal iv_down = dict_alert_iv_down[key];
          int volume = dict_alert_volume[key];

          string value = iv_up + "," + iv_down + "," + volume;

          Common.WritePrivateProfileString(section, key, value, iniFilePathName);
        }
      }
      catch (Exception ex)
      {
        logger.Error(this, ex);
      }
    }

    /// <summary>
    /// Clearing first means that when the file or section is absent, all three dictionaries stay
    /// empty, so the Reset methods find no thresholds and set every flag to 0.
    /// </summary>
    public void ReadAlertSetting(string exchange, string product)
    {
      try
      {
        this.dict_alert_iv_up.Clear();
        this.dict_alert_iv_down.Clear();
        this.dict_alert_volume.Clear();

        string section = exchange + "," + product;

        string iniFilePathName = Prop.AppUsersPath + "AlertSetting.ini";

        if (System.IO.File.Exists(iniFilePathName))
        {
          string[] keys = Common.ReadKeys(section, iniFilePathName);

          if (keys != null)
          {
            foreach (string key in keys)
            {
              // A missing value comes back as the "" default, which splits into one field and is
              // skipped.
              string cont = Common.ReadValue(section, key, iniFilePathName, "");
              string[] cons = cont.Split(',');

              // Entries with fewer than three fields are skipped, and fields beyond the third are
              // ignored.
              if (cons.Length >= 3)
              {
                string iv_up_s = cons[0];
                string iv_down_s = cons[1];
                string volume_s = cons[2];

                decimal iv_up = 0;
                decimal iv_down = 0;
                int volume = 0;

                // TryParse sets the result to 0 when parsing fails, so a bad field is stored as a
                // 0 threshold rather than dropping the whole entry.
                decimal.TryParse(iv_up_s, out iv_up);
                decimal.TryParse(iv_down_s, out iv_down);
                int.TryParse(volume_s, out volume);

                this.dict_alert_iv_up[key] = iv_up;
                this.dict_alert_iv_down[key] = iv_down;
                this.dict_alert_volume[key] = volume;
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        logger.Error(this, ex);
      }
    }
    
    #endregion
  }
}
