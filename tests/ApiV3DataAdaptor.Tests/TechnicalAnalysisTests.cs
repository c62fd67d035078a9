/*
 * Tests TechnicalAnalysisRequest through ApiV3Adaptor for historical, intraday, error and realtime
 * studies. Arguments builds a single-security SMAVG study with a period of 20. It adds one shown
 * output per id passed in, plus an extra hidden SMAVG output, and uses "-" as the custom fill
 * value. Columns come from the shown outputs' names, so the hidden one never appears. Numbers are
 * formatted with two decimals in the current culture and dates as short dates, so the expected
 * text is built the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Bloomberglp.Blpapi;
using ExpressData;
using Xunit;

namespace ApiV3DataAdaptor.Tests
{
    public class TechnicalAnalysisTests
    {
        public TechnicalAnalysisTests()
        {
            Standin.UseData();
        }

        [Fact]
        public void HistoricalStudyGivesARowPerPointOfTheShownOutputs()
        {
            TechnicalAnalysisArguments arguments = Arguments("IBM US Equity", TADataType.Historical, "date", "SMAVG", "UPPER");
            // The asserts show this three-day window yields two rows, one per data point.
            arguments.AbsoluteStartDate = "2024-01-02";
            arguments.AbsoluteEndDate = "2024-01-04";

            IApiV3Response response = new ApiV3Adaptor().SendRequest(new TechnicalAnalysisRequest(), arguments);

            Assert.Equal(new[] { "date name", "SMAVG name", "UPPER name" }, response.Columns);
            Assert.Equal(new[] { new DateTime(2024, 1, 2).ToShortDateString(), 139.2.ToString("0.00"), "-" }, Standin.Texts(response.Rows[0]));
            Assert.Equal(new[] { new DateTime(2024, 1, 3).ToShortDateString(), "N.A", 150.ToString("0.00") }, Standin.Texts(response.Rows[1]));
            Assert.Equal(2, response.Rows.Count);

            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // Under a culture that uses a comma decimal separator, the period input must still
                // reach the request as "2.5".
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                arguments.InputProperties[0].value = "2.5";
                // CreateRequest is called directly on a Session that is never started, only to
                // inspect the built request element.
                Request request = new TechnicalAnalysisRequest().CreateRequest(new Session(new SessionOptions(), null), arguments, new CorrelationID(1));
                Assert.Equal("2.5", request.GetElement("studyAttributes").GetElement("smavgStudyAttributes").GetElementAsString("period"));
            }
            finally
            {
                // Restoring the culture keeps the change from affecting later tests.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void IntradayStudyFillsTheGapsEveryInterval()
        {
            // Converts minutes of one UTC hour to local sortable timestamps. This keeps the
            // request window and the expected row labels in step on any machine's time zone.
            Func<int, string> minute = value => TimeZoneInfo.ConvertTimeFromUtc(new DateTime(2024, 1, 2, 14, value, 0), TimeZoneInfo.Local).ToString("s");
            Func<NonTradingDayFillMethod, int, IApiV3Response> send = (method, interval) =>
            {
                TechnicalAnalysisArguments arguments = Arguments("MSFT US Equity", TADataType.Intraday, "date", "SMAVG");
                arguments.AbsoluteStartDate = minute(28);
                arguments.AbsoluteEndDate = minute(35);
                arguments.Interval = interval;
                arguments.NonTradingDayFillOption = NonTradingDayFillOption.INCLUDE;
                arguments.NonTradingDayFillMethod = method;
                return new ApiV3Adaptor().SendRequest(new TechnicalAnalysisRequest(), arguments);
            };

            // With a one-minute interval, each of the seven minutes from 28 to 34 gets a row.
            // PREVIOUS_VALUE repeats the last value into the gaps, while NIL_VALUE puts the custom
            // fill there. Minutes before the first value show "-" in both.
            IApiV3Response previous = send(NonTradingDayFillMethod.PREVIOUS_VALUE, 1);
            IApiV3Response custom = send(NonTradingDayFillMethod.NIL_VALUE, 1);
            // Interval 0 runs on a task so that a hang fails the 10-second wait instead of
            // blocking the test. The result holds only the two real points, with no filled gaps.
            Task<IApiV3Response> unsetInterval = Task.Run(() => send(NonTradingDayFillMethod.PREVIOUS_VALUE, 0));

            IEnumerable<string> times = Enumerable.Range(28, 7).Select(value => DateTime.Parse(minute(value))).Select(time => time.ToShortDateString() + " " + time.ToString("HH:mm"));
            Assert.Equal(times, previous.Rows.Select(row => row[0].ToString()));
            string first = 400.5.ToString("0.00");
            string second = 401.25.ToString("0.00");
            Assert.Equal(new[] { "-", "-", first, first, first, second, second }, previous.Rows.Select(row => row[1].ToString()));
            Assert.Equal(new[] { "-", "-", first, "-", "-", second, "-" }, custom.Rows.Select(row => row[1].ToString()));
            Assert.True(unsetInterval.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal(new[] { first, second }, unsetInterval.Result.Rows.Select(row => row[1].ToString()));
        }

        [Fact]
        public void StudyErrorReachesTheErrorEventAsARowUnderTheOutputs()
        {
            ApiV3Adaptor adaptor = new ApiV3Adaptor();
            IApiV3Response error = null;
            using (ManualResetEventSlim arrived = new ManualResetEventSlim())
            {
                // Both events set the same signal, so the wait ends whichever one arrives. The
                // asserts then require that it was the error event.
                adaptor.OnApiV3Response += (sender, e) => arrived.Set();
                adaptor.OnApiV3ErrorResponse += (sender, e) =>
                {
                    error = e.Response;
                    arrived.Set();
                };

                adaptor.BeginSendRequest(new TechnicalAnalysisRequest(), Arguments("BAD Equity", TADataType.Historical, "date", "SMAVG"));
                Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
            }

            Assert.IsType<ErrorResponse>(error);
            Assert.Equal(new[] { "date name", "SMAVG name" }, error.Columns);
            // The error comes back as a single row under the output columns, holding only the
            // message text.
            Assert.Equal(new[] { "Error - No data available" }, Standin.Texts(error.Rows.Single()));
        }

        [Fact]
        public void RealtimeStudyBringsTheLatestValues()
        {
            ApiV3Adaptor adaptor = new ApiV3Adaptor();
            List<string[]> rows = new List<string[]>();
            using (ManualResetEventSlim arrived = new ManualResetEventSlim())
            {
                adaptor.OnApiV3Response += (sender, e) =>
                {
                    rows.Add(Standin.Texts(e.Response.Rows[0]));
                    // Realtime updates may first carry N.A, so the wait ends on the first update
                    // that has a real value.
                    if (rows.Last()[1] != "N.A")
                    {
                        arrived.Set();
                    }
                };

                adaptor.Subscribe(new TechnicalAnalysisRequest(), new List<IRequestArguments> { Arguments("IBM US Equity", TADataType.Realtime, "SMAVG") });
                Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
            }

            Assert.Equal(new[] { string.Empty, 139.9.ToString("0.00") }, rows.Last());
        }

        /// <summary>
        /// The study type is also passed as its enum name in the last constructor argument.
        /// </summary>
        private static TechnicalAnalysisArguments Arguments(string security, TADataType type, params string[] outputs)
        {
            return new TechnicalAnalysisArguments(Standin.Securities(security), "SMAVG", type, type.ToString())
            {
                Fields = new List<TField>(),
                InputProperties = new List<TTAInputProperty> { new TTAInputProperty { id = "period", value = "20" } },
                OutputFields = outputs.Select(output => new TTAOutputField { id = output, name = output + " name", show = true })
                    .Concat(new[] { new TTAOutputField { id = "SMAVG", name = "hidden", show = false } }).ToList(),
                CustomFillValue = "-"
            };
        }
    }
}
