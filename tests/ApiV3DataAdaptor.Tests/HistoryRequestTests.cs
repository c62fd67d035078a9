using System;
using System.Collections.Generic;
using System.Linq;
using Bloomberglp.Blpapi;
using ExpressData;
using Xunit;

namespace ApiV3DataAdaptor.Tests
{
    public class HistoryRequestTests
    {
        /// <summary>
        /// Formatted with ToShortDateString, so the expected headers follow the current culture, as
        /// the response's date columns are expected to; the three days are the window that
        /// Arguments sets.
        /// </summary>
        private static readonly string[] DATES = { new DateTime(2024, 1, 2).ToShortDateString(), new DateTime(2024, 1, 3).ToShortDateString(), new DateTime(2024, 1, 4).ToShortDateString() };

        public HistoryRequestTests()
        {
            // xUnit makes a new instance for each test, so this runs before every test in the
            // class.
            Standin.UseData();
        }

        [Fact]
        public void RowsHoldEachFieldOnEachDateOfTheWindow()
        {
            IApiV3Response response = new ApiV3Adaptor().SendRequest(new HistoryRequest(), Arguments("IBM US Equity", "PX_LAST", "VOLUME"));

            // The first column header is empty because the first cell of each row holds the
            // field's label.
            Assert.Equal(new[] { string.Empty }.Concat(DATES), response.Columns);
            Assert.Equal(new object[] { "PX_LAST label", "140.1", "141", "141.5" }, response.Rows[0]);
            // The VOLUME row holds N.A for 3 January: a date where the field has no value is
            // expected to be filled with N.A, and the cell keeps its place under that date.
            Assert.Equal(new object[] { "VOLUME label", "1200", "N.A", "800" }, response.Rows[1]);
        }

        [Fact]
        public void ReverseChronologicalReversesDatesAndValues()
        {
            HistoryRequestArguments arguments = Arguments("IBM US Equity", "PX_LAST");
            arguments.ReverseChronological = true;

            IApiV3Response response = new ApiV3Adaptor().SendRequest(new HistoryRequest(), arguments);

            // Only the order changes: the same three dates and values come back newest first.
            Assert.Equal(new[] { string.Empty }.Concat(DATES.Reverse()), response.Columns);
            Assert.Equal(new object[] { "PX_LAST label", "141.5", "141", "140.1" }, response.Rows[0]);
        }

        [Fact]
        public void HistorySettingsAreMappedIntoTheRequest()
        {
            THistory history = new THistory
            {
                Item = new THistoryRelativeStartDate { value = "-1m" },
                Item1 = new THistoryRelativeEndDate { value = "-1d" },
                Currency = new THistoryCurrency { value = "EUR" },
                Periodicity = new THistoryPeriodicity { value = THistoryPeriodicityValue.MONTHLY_CALENDARIZED },
                DisplayNonTradingDays = new THistoryDisplayNonTradingDays { value = THistoryDisplayNonTradingDaysValue.ALL_CALENDAR_DAYS },
                CalendarCodes = new THistoryCalendarCodes { value = "US" }
            };
            // A session with a no-op handler is enough, as this test only builds the request and
            // reads its elements back and never sends it.
            Session session = new Session(new SessionOptions(), (eventObj, eventSession) => { });
            session.Start();

            Request request = new HistoryRequest().CreateRequest(session, new HistoryRequestArguments(Standin.Securities("IBM US Equity"), Standin.Fields("PX_LAST"), new List<RequestOverride>(), history, null), new CorrelationID(1));

            // Relative dates come through upper-cased (-1m to -1M), and MONTHLY_CALENDARIZED is
            // split into a MONTHLY selection with a CALENDAR adjustment.
            Dictionary<string, string> expected = new Dictionary<string, string>
            {
                { "periodicityAdjustment", "CALENDAR" }, { "periodicitySelection", "MONTHLY" }, { "currency", "EUR" }, { "startDate", "-1M" },
                { "endDate", "-1D" }, { "nonTradingDayFillOption", "ALL_CALENDAR_DAYS" }, { "calendarCodeOverride", "US" }
            };
            Assert.All(expected, pair => Assert.Equal(pair.Value, request.GetElement(pair.Key).GetValueAsString()));

            string fill;
            // Each call maps a non-trading-day setting to a fill method and gives the text to fill
            // with: a custom value is NIL_VALUE filled with that value, PREVIOUS_VALUE fills with
            // #N/A N/A, NANA fills with N.A, and BLANK is NIL_VALUE with an empty fill.
            Assert.Equal(NonTradingDayFillMethod.NIL_VALUE, ArgumnetsUtil.NonTradingDayValueMapper(NonTradingDay(new TNonTradingDayValueCustom { value = "0" }), true, out fill));
            Assert.Equal("0", fill);
            Assert.Equal(NonTradingDayFillMethod.PREVIOUS_VALUE, ArgumnetsUtil.NonTradingDayValueMapper(NonTradingDay(TNonTradingDayValueEnumNonTradingDayValueValue.PREVIOUS_VALUE), false, out fill));
            Assert.Equal("#N/A N/A", fill);
            Assert.Equal(NonTradingDayFillMethod.NANA, ArgumnetsUtil.NonTradingDayValueMapper(NonTradingDay(TNonTradingDayValueEnumNonTradingDayValueValue.NANA), true, out fill));
            Assert.Equal("N.A", fill);
            Assert.Equal(NonTradingDayFillMethod.NIL_VALUE, ArgumnetsUtil.NonTradingDayValueMapper(NonTradingDay(TNonTradingDayValueEnumNonTradingDayValueValue.BLANK), true, out fill));
            Assert.Equal(string.Empty, fill);
            // The periodicity mapper is expected to turn SEMIANNUAL into SEMI_ANNUALLY.
            Assert.Equal(PeriodicitySelection.SEMI_ANNUALLY, ArgumnetsUtil.PeriodicityMapper(TTARealtimePeriodicityValue.SEMIANNUAL));
        }

        [Fact]
        public void UnknownSecurityAndFieldGoIntoErrors()
        {
            IApiV3Response unknownSecurity = new ApiV3Adaptor().SendRequest(new HistoryRequest(), Arguments("BAD Equity", "PX_LAST"));
            IApiV3Response unknownField = new ApiV3Adaptor().SendRequest(new HistoryRequest(), Arguments("IBM US Equity", "PX_LAST", "NOT_A_FIELD"));

            // The security name shows upper-cased in the error text even though it was passed as
            // BAD Equity.
            Assert.Equal(new[] { "Unknown/Invalid security: BAD EQUITY" }, unknownSecurity.Errors);
            Assert.Equal(new[] { "Field not valid: NOT_A_FIELD" }, unknownField.Errors);
            // An unknown field gives one error but keeps its row, filled with N.A on each of the
            // three dates.
            Assert.Equal(new object[] { "NOT_A_FIELD label", "N.A", "N.A", "N.A" }, unknownField.Rows[1]);
        }

        private static HistoryRequestArguments Arguments(string security, params string[] fields)
        {
            // Absolute start and end dates keep the window fixed, so the expected columns do not
            // depend on the day the test runs.
            THistory history = new THistory
            {
                Item = new THistoryAbsoluteStartDate { value = new DateTime(2024, 1, 2) },
                Item1 = new THistoryAbsoluteEndDate { value = new DateTime(2024, 1, 4) }
            };
            return new HistoryRequestArguments(Standin.Securities(security), Standin.Fields(fields), new List<RequestOverride>(), history, null);
        }

        private static THistoryNonTradingDayValue NonTradingDay(object item)
        {
            // Enum values are wrapped in their element type; anything else, such as a custom
            // value, is used as the item as it stands.
            return new THistoryNonTradingDayValue { Item = item is TNonTradingDayValueEnumNonTradingDayValueValue ? new TNonTradingDayValueEnumNonTradingDayValue { value = (TNonTradingDayValueEnumNonTradingDayValueValue)item } : item };
        }
    }
}
