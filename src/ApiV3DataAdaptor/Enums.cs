/*
 * Enumerations of request settings: session mode, data type, periodicity selection and adjustment,
 * non-trading-day fill method and option, and pricing option; all but SessionType and TADataType
 * reserve 0 for NONE.
 */
namespace ApiV3DataAdaptor
{
    public enum SessionType
    {
        Sync,
        Async
    }

    public enum TADataType
    {
        /// <summary>
        /// Numbering starts at 1, so Intraday is 2 and Realtime is 3, and a default (zero)
        /// TADataType matches no named member.
        /// </summary>
        Historical = 1,
        Intraday,
        Realtime
    }

    public enum PeriodicitySelection
    {
        NONE = 0,
        DAILY,
        WEEKLY,
        MONTHLY,
        QUARTERLY,
        SEMI_ANNUALLY,
        YEARLY
    }

    public enum PeriodicityAdjustment
    {
        NONE = 0,
        ACTUAL,
        CALENDAR,
        FISCAL,
        LEGACY
    }

    public enum NonTradingDayFillMethod
    {
        NONE = 0,
        NIL_VALUE,
        PREVIOUS_VALUE,
        NANA
    }

    public enum PricingOption
    {
        NONE = 0,
        PRICING_OPTION_PRICE ,
        PRICING_OPTION_YIELD
    }
    public enum NonTradingDayFillOption
    {
        NONE = 0,
        NON_TRADING_WEEKDAYS ,
        ALL_CALENDAR_DAYS ,
        ACTIVE_DAYS_ONLY ,
        INCLUDE     
    }
}
