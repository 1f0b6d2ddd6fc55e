/*
 * Holds summed position Greeks per key. SumPosGreeks is a plain property bag of decimal Greek
 * values with matching display strings, integer open-interest, fill and quantity counts, and
 * time-value and PnL totals. UnderlyingSumPosGreeks maps string keys to one SumPosGreeks each. Its
 * Clone builds a new dictionary and calls Clone on every entry, so a copy can be changed without
 * touching the source. Neither class raises change notifications or computes any value; all
 * numbers and their strings are filled in from outside.
 */
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class UnderlyingSumPosGreeks
    {
        /// <summary>
        /// Public and mutable. Clone reads every key, so a null value stored here makes Clone throw
        /// a NullReferenceException when it reaches that entry.
        /// </summary>
        public Dictionary<string, SumPosGreeks> dctSummmary = new Dictionary<string, SumPosGreeks>();
        /// <summary>
        /// Copies one level below the dictionary: the new dictionary holds new SumPosGreeks objects
        /// rather than the same references. The string keys are shared, which is harmless because
        /// strings are immutable. The copy uses the default string comparer, whatever comparer the
        /// source dictionary was given.
        /// </summary>
        public UnderlyingSumPosGreeks Clone()
        {
            UnderlyingSumPosGreeks temp = new UnderlyingSumPosGreeks();
            foreach (string key in dctSummmary.Keys)
            {
                // Indexer assignment adds each key to the new, empty dictionary; keys are unique
                // in the source, so nothing is overwritten.
                temp.dctSummmary[key] = dctSummmary[key].Clone();
            }
            return temp;
        }
    }
    /// <summary>
    /// Every member is a plain auto-property, so setting a number doesn't update its String
    /// partner; callers must set both.
    /// </summary>
    public class SumPosGreeks
    {
        /// <summary>
        /// Copied by Clone like the rest; nothing in this file reads or sets it.
        /// </summary>
        public bool HaveData { get; set; }
        public decimal D_Delta { get; set; }
        public string D_DeltaString { get; set; }
        /// <summary>
        /// The first Greeks come in three forms, plain, YdOrg and Td, each with its own value and
        /// string, for Delta, Gamma, Theta, Vega and Rho. The later group from Charm to Zomma has
        /// only plain and Td forms.
        /// </summary>
        public decimal D_YdOrgDelta { get; set; }
        public string D_YdOrgDeltaString { get; set; }
        public decimal D_TdDelta { get; set; }
        public string D_TdDeltaString { get; set; }
        public decimal D_Gamma { get; set; }
        public string D_GammaString { get; set; }
        public decimal D_YdOrgGamma { get; set; }
        public string D_YdOrgGammaString { get; set; }
        public decimal D_TdGamma { get; set; }
        public string D_TdGammaString { get; set; }
        public decimal D_Theta { get; set; }
        public string D_ThetaString { get; set; }
        public decimal D_YdOrgTheta { get; set; }
        public string D_YdOrgThetaString { get; set; }
        public decimal D_TdTheta { get; set; }
        public string D_TdThetaString { get; set; }
        public decimal D_Vega { get; set; }
        public string D_VegaString { get; set; }
        public decimal D_YdOrgVega { get; set; }
        public string D_YdOrgVegaString { get; set; }
        public decimal D_TdVega { get; set; }
        public string D_TdVegaString { get; set; }
        public decimal D_Rho { get; set; }
        public string D_RhoString { get; set; }
        public decimal D_YdOrgRho { get; set; }
        public string D_YdOrgRhoString { get; set; }
        public decimal D_TdRho { get; set; }
        public string D_TdRhoString { get; set; }

        public decimal D_Charm { get; set; }
        public string D_CharmString { get; set; }
        public decimal D_Vanna { get; set; }
        public string D_VannaString { get; set; }
        public decimal D_Vomma { get; set; }
        public string D_VommaString { get; set; }
        public decimal D_Speed { get; set; }
        public string D_SpeedString { get; set; }
        public decimal D_Zomma { get; set; }
        public string D_ZommaString { get; set; }

        public decimal D_TdCharm { get; set; }
        public string D_TdCharmString { get; set; }
        public decimal D_TdVanna { get; set; }
        public string D_TdVannaString { get; set; }
        public decimal D_TdVomma { get; set; }
        public string D_TdVommaString { get; set; }
        public decimal D_TdSpeed { get; set; }
        public string D_TdSpeedString { get; set; }
        public decimal D_TdZomma { get; set; }
        public string D_TdZommaString { get; set; }


        /// <summary>
        /// Open-interest and quantity counts are ints with no string partner.
        /// </summary>
        public int D_CallOI { get; set; }
        public int D_YdOrgCallOI { get; set; }
        public int D_TdCallOI { get; set; }

        public int D_PutOI { get; set; }
        public int D_YdOrgPutOI { get; set; }
        public int D_TdPutOI { get; set; }


        public int D_LongOI { get; set; }
        public int D_ShortOI { get; set; }

        public int D_TdOpenQty { get; set; }
        public int D_TdCloseQty { get; set; }

        public int D_BSFill { get; set; }
        public int D_BuyFill { get; set; }
        public int D_SellFill { get; set; }
        /// <summary>
        /// The only decimal in the fill group, with its own string; nothing here derives it from
        /// the fill counts.
        /// </summary>
        public decimal PosFillRatio { get; set; }
        public string PosFillRatioString { get; set; }

        public decimal YdOrgTimeValue { get; set; }
        public string YdOrgTimeValueString { get; set; }
        public decimal TdTimeValue { get; set; }
        public string TdTimeValueString { get; set; }
        public decimal TotalTimeValue { get; set; }
        public string TotalTimeValueString { get; set; }

        public decimal YdOrgPnL { get; set; }
        public string YdOrgPnLString { get; set; }
        public decimal TdBSPnL { get; set; }
        public string TdBSPnLString { get; set; }
        public decimal TotalPnL { get; set; }
        public string TotalPnLString { get; set; }

        public decimal YdOrgTheoPnL { get; set; }
        public string YdOrgTheoPnLString { get; set; }
        public decimal TdBSTheoPnL { get; set; }
        public string TdBSTheoPnLString { get; set; }
        public decimal TotalTheoPnL { get; set; }
        public string TotalTheoPnLString { get; set; }

        public decimal TotalFloatPnL { get; set; }
        public string TotalFloatPnLString { get; set; }
        public decimal TotalClosePnL { get; set; }
        public string TotalClosePnLString { get; set; }

        /// <summary>
        /// Copies every property by value, which can be checked against the declarations above.
        /// Decimals, ints and the bool are value types, and the strings are shared references that
        /// can't be changed in place, so the copy is independent. A property added to the class is
        /// left at its default value in clones unless it is also assigned here.
        /// </summary>
        public SumPosGreeks Clone()
        {
            SumPosGreeks temp = new SumPosGreeks();
            temp.HaveData = this.HaveData;
            temp.D_Delta = this.D_Delta;
            temp.D_YdOrgDelta = this.D_YdOrgDelta;
            temp.D_TdDelta = this.D_TdDelta;
            temp.D_Gamma = this.D_Gamma;
            temp.D_YdOrgGamma = this.D_YdOrgGamma;
            temp.D_TdGamma = this.D_TdGamma;
            temp.D_Theta = this.D_Theta;
            temp.D_YdOrgTheta = this.D_YdOrgTheta;
            temp.D_TdTheta = this.D_TdTheta;
            temp.D_Vega = this.D_Vega;
            temp.D_YdOrgVega = this.D_YdOrgVega;
            temp.D_TdVega = this.D_TdVega;
            temp.D_Rho = this.D_Rho;
            temp.D_YdOrgRho = this.D_YdOrgRho;
            temp.D_TdRho = this.D_TdRho;

            temp.D_Charm = this.D_Charm;
            temp.D_Vanna = this.D_Vanna;
            temp.D_Vomma = this.D_Vomma;
            temp.D_Speed = this.D_Speed;
            temp.D_Zomma = this.D_Zomma;

            temp.D_TdCharm = this.D_TdCharm;
            temp.D_TdVanna = this.D_TdVanna;
            temp.D_TdVomma = this.D_TdVomma;
            temp.D_TdSpeed = this.D_TdSpeed;
            temp.D_TdZomma = this.D_TdZomma;

            temp.D_CallOI = this.D_CallOI;
            temp.D_YdOrgCallOI = this.D_YdOrgCallOI;
            temp.D_TdCallOI = this.D_TdCallOI;
            temp.D_PutOI = this.D_PutOI;
            temp.D_YdOrgPutOI = this.D_YdOrgPutOI;
            temp.D_TdPutOI = this.D_TdPutOI;
            temp.D_BSFill = this.D_BSFill;
            temp.D_BuyFill = this.D_BuyFill;
            temp.D_SellFill = this.D_SellFill;
            temp.PosFillRatio = this.PosFillRatio;
            temp.PosFillRatioString = this.PosFillRatioString;
            temp.D_TdPutOI = this.D_TdPutOI;

            temp.D_LongOI = this.D_LongOI;
            temp.D_ShortOI = this.D_ShortOI;
            temp.D_TdOpenQty = this.D_TdOpenQty;
            temp.D_TdCloseQty = this.D_TdCloseQty;

            temp.YdOrgTimeValue = this.YdOrgTimeValue;
            temp.TdTimeValue = this.TdTimeValue;
            temp.TotalTimeValue = this.TotalTimeValue;
            temp.YdOrgPnL = this.YdOrgPnL;
            temp.TdBSPnL = this.TdBSPnL;
            temp.TotalPnL = this.TotalPnL;
            temp.YdOrgTheoPnL = this.YdOrgTheoPnL;
            temp.TdBSTheoPnL = this.TdBSTheoPnL;
            temp.TotalTheoPnL = this.TotalTheoPnL;

            temp.TotalFloatPnL = this.TotalFloatPnL;
            temp.TotalClosePnL = this.TotalClosePnL;


            // The display strings are copied after the numbers; the order doesn't matter because
            // no property depends on another.
            temp.D_DeltaString = this.D_DeltaString;
            temp.D_YdOrgDeltaString = this.D_YdOrgDeltaString;
            temp.D_TdDeltaString = this.D_TdDeltaString;
            temp.D_GammaString = this.D_GammaString;
            temp.D_YdOrgGammaString = this.D_YdOrgGammaString;
            temp.D_TdGammaString = this.D_TdGammaString;
            temp.D_ThetaString = this.D_ThetaString;
            temp.D_YdOrgThetaString = this.D_YdOrgThetaString;
            temp.D_TdThetaString = this.D_TdThetaString;
            temp.D_VegaString = this.D_VegaString;
            temp.D_YdOrgVegaString = this.D_YdOrgVegaString;
            temp.D_TdVegaString = this.D_TdVegaString;
            temp.D_RhoString = this.D_RhoString;
            temp.D_YdOrgRhoString = this.D_YdOrgRhoString;
            temp.D_TdRhoString = this.D_TdRhoString;

            temp.D_CharmString = this.D_CharmString;
            temp.D_VannaString = this.D_VannaString;
            temp.D_VommaString = this.D_VommaString;
            temp.D_SpeedString = this.D_SpeedString;
            temp.D_ZommaString = this.D_ZommaString;

            temp.D_TdCharmString = this.D_TdCharmString;
            temp.D_TdVannaString = this.D_TdVannaString;
            temp.D_TdVommaString = this.D_TdVommaString;
            temp.D_TdSpeedString = this.D_TdSpeedString;
            temp.D_TdZommaString = this.D_TdZommaString;

            temp.YdOrgTimeValueString = this.YdOrgTimeValueString;
            temp.TdTimeValueString = this.TdTimeValueString;
            temp.TotalTimeValueString = this.TotalTimeValueString;
            temp.YdOrgPnLString = this.YdOrgPnLString;
            temp.TdBSPnLString = this.TdBSPnLString;
            temp.TotalPnLString = this.TotalPnLString;
            temp.YdOrgTheoPnLString = this.YdOrgTheoPnLString;
            temp.TdBSTheoPnLString = this.TdBSTheoPnLString;
            temp.TotalTheoPnLString = this.TotalTheoPnLString;
            temp.TotalFloatPnLString = this.TotalFloatPnLString;
            temp.TotalClosePnLString = this.TotalClosePnLString;

            return temp;
        }
    }

}
