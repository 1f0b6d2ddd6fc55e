// Stands in for the trading core's Greeks engine behind TCQuoteAdvAPILib (a COM library not served
// here): written from this program's callers. It prices each custom Greeks setting from that request's
// own fields with the Black-Scholes formulas and answers in the form the callers read; it holds no
// market data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCQuoteWrapperAPILib;

namespace TCQuoteAdvAPILib
{
    /// <summary>
    /// The core's Greeks engine, one for every program of the process. Volatility and rate are
    /// fractions (0.2 is 20 %), days are calendar days over 365; theta is per day, vega and rho per
    /// 1 % of volatility and rate. The option is the request's symbol, TC.O.&lt;...&gt;.&lt;C|P&gt;.&lt;strike&gt;.
    /// <list type="bullet">
    /// <item>A calculator request (GreeksType "Calculator": Symbol, TargetPrice, EndDate yyyyMMdd, IV
    /// and RF, or without them the IV implied by TradingPrice at a rate of 0) is answered on the quote
    /// topic "GREEKS.RETURN" under its RequestID: Delta (scaled by 10^12), Gamma, Vega, Theta, Rho,
    /// Theory, RF and IV (scaled by 10^10), or "{}" when it cannot be priced.</item>
    /// <item>A position request (RequestFunc "Position": TargetPrice, IV, ChgIV in volatility points,
    /// CurrentDate, Count, Interval in percent) is kept under its GreeksType and answered when a quote
    /// client subscribes that type for an option that client knows the expiry of: 100 values, rows of
    /// 10 at the target price moved by 0, +Interval, -Interval, +2 Interval, ... % (1 + 2 Count rows at
    /// most), each holding delta, gamma, vega, theta, rho, the theoretical price on CurrentDate, -, the
    /// underlying price and the value at expiry in slots 1 to 9 (the request names no cost, so the two
    /// PnL slots hold one unit's value); a row it cannot price is 0 and ends the rows. No rate is named,
    /// so 0.</item>
    /// </list>
    /// </summary>
    internal static class GreeksEngine
    {
        private const string REPLY_TOPIC = "GREEKS.RETURN";
        private static readonly Dictionary<string, JObject> positionRequests = new Dictionary<string, JObject>();
        // The core's own quote client, which carries the topic replies to every subscriber.
        private static readonly TCQuoteAPIEx topics = new TCQuoteAPIEx();

        public static void Request(string setting)
        {
            JObject request = JObject.Parse(setting);
            if ((string)request["RequestFunc"] == "Position")
            {
                lock (positionRequests) positionRequests[(string)request["GreeksType"] ?? ""] = request;
            }
            else if ((string)request["GreeksType"] == "Calculator")
            {
                Reply(SynchronizationContext.Current, () =>
                {
                    object reply = Calculate(request).ToString(Formatting.None);
                    topics.TopicPublish(REPLY_TOPIC, 0, (string)request["RequestID"], ref reply);
                });
            }
        }

        public static void Answer(TCQuoteAPIEx client, DataParameters subscription)
        {
            JObject request;
            lock (positionRequests)
                if (!positionRequests.TryGetValue(subscription.GreeksType ?? "", out request)) return;

            var reply = new OptionGreeks { Symbol = subscription.Symbol, GreeksType = subscription.GreeksType };
            for (int i = 0; i < 100; i++) reply.Values[i] = 0;
            double iv = (double?)request["IV"] ?? 0;
            double vol = iv > 0 ? iv + ((double?)request["ChgIV"] ?? 0) / 100 : 0;
            double target = (double?)request["TargetPrice"] ?? 0, interval = (double?)request["Interval"] ?? 0, gap = 0;
            int rows = Math.Min(1 + 2 * ((int?)request["Count"] ?? 0), 10);
            if (Option(subscription.Symbol, out bool call, out double strike)
                && Date((string)request["CurrentDate"], out DateTime from) && Date(client.GetExpirationDate(subscription.Symbol), out DateTime expiry))
            {
                for (int row = 0; row < rows; row++, gap = gap == 0 ? interval : gap > 0 ? -gap : -gap + interval)
                {
                    double price = target * (1 + gap / 100);
                    double[] g = BlackScholes(call, price, strike, vol, 0, (expiry - from).Days / 365.0);
                    if (g == null) break;
                    reply.Values[row * 10 + 1] = Scaled(g[1], 1000000000000);
                    for (int i = 2; i <= 5; i++) reply.Values[row * 10 + i] = Scaled(g[i], 10000000000);
                    reply.Values[row * 10 + 6] = Scaled(g[0], 10000000000);
                    reply.Values[row * 10 + 8] = Scaled(price, 10000000000);
                    reply.Values[row * 10 + 9] = Scaled(Math.Max(0, call ? price - strike : strike - price), 10000000000);
                }
            }
            Reply(null, () => client.PushQuoteData(3, (int)ENUM_StorageDataType.SDT_API_WARP_GREEKS_DATA, reply));
        }

        private static JObject Calculate(JObject request)
        {
            var reply = new JObject();
            double s = (double?)request["TargetPrice"] ?? 0, rate = (double?)request["RF"] ?? 0;
            if (!Option((string)request["Symbol"], out bool call, out double strike) || !Date((string)request["EndDate"], out DateTime expiry))
                return reply;
            double years = (expiry - DateTime.Today).Days / 365.0;
            double vol = request["IV"] != null ? (double)request["IV"] : ImpliedVolatility(call, s, strike, rate, years, (double?)request["TradingPrice"] ?? 0);
            double[] g = BlackScholes(call, s, strike, vol, rate, years);
            if (g == null) return reply;
            reply["Delta"] = Scaled(g[1], 1000000000000);
            reply["Gamma"] = Scaled(g[2], 10000000000);
            reply["Vega"] = Scaled(g[3], 10000000000);
            reply["Theta"] = Scaled(g[4], 10000000000);
            reply["Rho"] = Scaled(g[5], 10000000000);
            reply["Theory"] = Scaled(g[0], 10000000000);
            reply["RF"] = Scaled(rate, 10000000000);
            reply["IV"] = Scaled(vol, 10000000000);
            return reply;
        }

        /// <summary>
        /// Theoretical price, delta, gamma, vega, theta and rho of a European option on a price s;
        /// null when it cannot be priced (no price, strike, volatility or time left).
        /// </summary>
        private static double[] BlackScholes(bool call, double s, double strike, double vol, double rate, double years)
        {
            if (!(s > 0 && strike > 0 && vol > 0 && years > 0)) return null;
            double root = Math.Sqrt(years), sign = call ? 1 : -1;
            double d1 = (Math.Log(s / strike) + (rate + vol * vol / 2) * years) / (vol * root), d2 = d1 - vol * root;
            double discounted = strike * Math.Exp(-rate * years), density = Math.Exp(-d1 * d1 / 2) / Math.Sqrt(2 * Math.PI);
            return new[]
            {
                sign * (s * N(sign * d1) - discounted * N(sign * d2)),
                call ? N(d1) : N(d1) - 1,
                density / (s * vol * root),
                s * density * root / 100,
                (-s * density * vol / (2 * root) - sign * rate * discounted * N(sign * d2)) / 365,
                sign * discounted * years * N(sign * d2) / 100,
            };
        }

        /// <summary>The volatility at which the theoretical price is the traded price (bisection); 0 when none is.</summary>
        private static double ImpliedVolatility(bool call, double s, double strike, double rate, double years, double price)
        {
            double low = 0.0001, high = 5;
            if (!(BlackScholes(call, s, strike, low, rate, years)?[0] <= price && BlackScholes(call, s, strike, high, rate, years)[0] >= price))
                return 0;
            for (int i = 0; i < 60; i++)
            {
                double mid = (low + high) / 2;
                if (BlackScholes(call, s, strike, mid, rate, years)[0] < price) low = mid; else high = mid;
            }
            return (low + high) / 2;
        }

        /// <summary>Standard normal distribution (Abramowitz and Stegun 26.2.17, error below 7.5e-8).</summary>
        private static double N(double x)
        {
            double t = 1 / (1 + 0.2316419 * Math.Abs(x));
            double tail = Math.Exp(-x * x / 2) / Math.Sqrt(2 * Math.PI)
                * t * (0.319381530 + t * (-0.356563782 + t * (1.781477937 + t * (-1.821255978 + t * 1.330274429))));
            return x >= 0 ? 1 - tail : tail;
        }

        private static bool Option(string symbol, out bool call, out double strike)
        {
            string[] parts = (symbol ?? "").Split('.');
            call = parts.Length > 6 && parts[5] == "C";
            strike = 0;
            return parts.Length > 6 && parts[1] == "O" && (call || parts[5] == "P")
                && double.TryParse(string.Join(".", parts, 6, parts.Length - 6), NumberStyles.Float, CultureInfo.InvariantCulture, out strike);
        }

        private static bool Date(string text, out DateTime date)
        {
            return DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static long Scaled(double value, double factor) => (long)Math.Round(value * factor);

        /// <summary>
        /// The core answers after the call that asked has returned, as a server's event comes: on the
        /// asking thread's dispatcher when it has one (a screen's click handler finishes first), else
        /// on a worker.
        /// </summary>
        private static void Reply(SynchronizationContext context, Action reply)
        {
            if (context != null) context.Post(_ => reply(), null);
            else ThreadPool.QueueUserWorkItem(_ => reply());
        }
    }
}
