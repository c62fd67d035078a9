using System;

namespace ExpressData
{
    /// <summary>
    /// The history settings of a data model.
    /// </summary>
    public class THistory
    {
        /// <summary>
        /// The start date: a THistoryAbsoluteStartDate or a THistoryRelativeStartDate.
        /// </summary>
        public object Item;

        /// <summary>
        /// The end date: a THistoryAbsoluteEndDate or a THistoryRelativeEndDate.
        /// </summary>
        public object Item1;

        /// <summary>
        /// The currency.
        /// </summary>
        public THistoryCurrency Currency;

        /// <summary>
        /// The periodicity.
        /// </summary>
        public THistoryPeriodicity Periodicity;

        /// <summary>
        /// Which non-trading days are shown.
        /// </summary>
        public THistoryDisplayNonTradingDays DisplayNonTradingDays;

        /// <summary>
        /// The calendar codes.
        /// </summary>
        public THistoryCalendarCodes CalendarCodes;
    }

    /// <summary>
    /// A start date.
    /// </summary>
    public class THistoryAbsoluteStartDate
    {
        /// <summary>
        /// The date.
        /// </summary>
        public DateTime value;
    }

    /// <summary>
    /// A start date relative to today, such as -1M.
    /// </summary>
    public class THistoryRelativeStartDate
    {
        /// <summary>
        /// The relative date.
        /// </summary>
        public string value;
    }

    /// <summary>
    /// An end date.
    /// </summary>
    public class THistoryAbsoluteEndDate
    {
        /// <summary>
        /// The date.
        /// </summary>
        public DateTime value;
    }

    /// <summary>
    /// An end date relative to today.
    /// </summary>
    public class THistoryRelativeEndDate
    {
        /// <summary>
        /// The relative date.
        /// </summary>
        public string value;
    }

    /// <summary>
    /// The currency of a history.
    /// </summary>
    public class THistoryCurrency
    {
        /// <summary>
        /// The currency code.
        /// </summary>
        public string value;
    }

    /// <summary>
    /// The periodicity of a history.
    /// </summary>
    public class THistoryPeriodicity
    {
        /// <summary>
        /// The periodicity.
        /// </summary>
        public THistoryPeriodicityValue value;
    }

    /// <summary>
    /// Which non-trading days a history shows.
    /// </summary>
    public class THistoryDisplayNonTradingDays
    {
        /// <summary>
        /// The option.
        /// </summary>
        public THistoryDisplayNonTradingDaysValue value;
    }

    /// <summary>
    /// The calendar codes of a history.
    /// </summary>
    public class THistoryCalendarCodes
    {
        /// <summary>
        /// The codes.
        /// </summary>
        public string value;
    }

    /// <summary>
    /// What a non-trading day shows.
    /// </summary>
    public class THistoryNonTradingDayValue
    {
        /// <summary>
        /// A TNonTradingDayValueCustom or a TNonTradingDayValueEnumNonTradingDayValue.
        /// </summary>
        public object Item;
    }

    /// <summary>
    /// A custom value for non-trading days.
    /// </summary>
    public class TNonTradingDayValueCustom
    {
        /// <summary>
        /// The value shown.
        /// </summary>
        public string value;
    }

    /// <summary>
    /// A named fill for non-trading days.
    /// </summary>
    public class TNonTradingDayValueEnumNonTradingDayValue
    {
        /// <summary>
        /// The fill.
        /// </summary>
        public TNonTradingDayValueEnumNonTradingDayValueValue value;
    }

    /// <summary>
    /// The named fills for non-trading days.
    /// </summary>
    public enum TNonTradingDayValueEnumNonTradingDayValueValue
    {
        PREVIOUS_VALUE,
        NANA,
        BLANK
    }

    /// <summary>
    /// Which non-trading days are shown.
    /// </summary>
    public enum THistoryDisplayNonTradingDaysValue
    {
        NON_TRADING_WEEKDAYS,
        ALL_CALENDAR_DAYS,
        ACTIVE_DAYS_ONLY,
        INCLUDE
    }

    /// <summary>
    /// The periodicities of a history.
    /// </summary>
    public enum THistoryPeriodicityValue
    {
        DAILY,
        WEEKLY,
        MONTHLY,
        QUARTERLY,
        SEMIANNUAL,
        ANNUAL,
        DAILY_CALENDARIZED,
        WEEKLY_CALENDARIZED,
        MONTHLY_CALENDARIZED,
        QUARTERLY_CALENDARIZED,
        SEMIANNUAL_CALENDARIZED,
        ANNUAL_CALENDARIZED,
        QUARTERLY_FISCAL,
        SEMIANNUAL_FISCAL,
        ANNUAL_FISCAL,
        DAILY_LEGACY,
        WEEKLY_LEGACY,
        MONTHLY_LEGACY,
        QUARTERLY_LEGACY,
        SEMIANNUAL_LEGACY
    }
}
