/*
 * Static translators that turn history and real-time request option values from the ExpressData
 * types into the enums the adaptor's request settings use. Each mapper is a switch with a fallback
 * value set before it, so an input value the switch does not list yields that fallback rather than
 * an exception. The history periodicity mapper splits one input into a frequency and an adjustment
 * through two out parameters. The non-trading-day value mapper returns a fill method and also
 * reports, through an out string, the text to show in filled cells. None of the methods keep
 * state, so they can be called in any order.
 */
using ExpressData;

namespace ApiV3DataAdaptor
{
    public static class ArgumnetsUtil
    {
        /// <summary>
        /// Maps each display option to the NonTradingDayFillOption of the same name; the preset
        /// NONE is returned for any value the switch does not list.
        /// </summary>
        public static NonTradingDayFillOption DisplayNonTradingDaysMapper(THistoryDisplayNonTradingDaysValue tHistoryDisplayNonTradingDaysValue)
        {
            NonTradingDayFillOption value = NonTradingDayFillOption.NONE;

            switch (tHistoryDisplayNonTradingDaysValue)
            {
                case THistoryDisplayNonTradingDaysValue.ALL_CALENDAR_DAYS:
                    value = NonTradingDayFillOption.ALL_CALENDAR_DAYS;
                    break;
                case THistoryDisplayNonTradingDaysValue.NON_TRADING_WEEKDAYS:
                    value = NonTradingDayFillOption.NON_TRADING_WEEKDAYS;
                    break;
                case THistoryDisplayNonTradingDaysValue.ACTIVE_DAYS_ONLY:
                    value = NonTradingDayFillOption.ACTIVE_DAYS_ONLY;
                    break;
                case THistoryDisplayNonTradingDaysValue.INCLUDE:
                    value = NonTradingDayFillOption.INCLUDE;
                    break;                
            }

            return value;
        }

        /// <summary>
        /// Chooses how non-trading days are filled and what text fills them. customFillValue starts
        /// as the not-available marker for the target: "N.A" when isNavPane is true, "#N/A N/A"
        /// otherwise. The method returns NIL_VALUE unless a branch below changes it. The Item
        /// inside the value is either a custom text or an enumerated choice; an Item of any other
        /// type leaves both defaults in place.
        /// </summary>
        public static NonTradingDayFillMethod NonTradingDayValueMapper(THistoryNonTradingDayValue tHistoryNonTradingDayValue, bool isNavPane,out string customFillValue)
        {            
            if (isNavPane)
            {
                customFillValue = "N.A";
            }
            else
            {
                customFillValue = "#N/A N/A";
            }
            
            NonTradingDayFillMethod nonTradingDayFillMethod = NonTradingDayFillMethod.NIL_VALUE;

            // The type test is exact, so a subclass of TNonTradingDayValueCustom falls through to
            // the next check, and Item must not be null because GetType is called on it. A custom
            // value keeps NIL_VALUE and puts the caller's own text in customFillValue: a custom
            // value of "0" returns NIL_VALUE with customFillValue "0".
            if (tHistoryNonTradingDayValue.Item.GetType() == typeof(TNonTradingDayValueCustom))
            {
                nonTradingDayFillMethod = NonTradingDayFillMethod.NIL_VALUE;
                customFillValue = (tHistoryNonTradingDayValue.Item as TNonTradingDayValueCustom).value;
            }
            else if (tHistoryNonTradingDayValue.Item.GetType() == typeof(TNonTradingDayValueEnumNonTradingDayValue))
            {
                // PREVIOUS_VALUE changes only the method and keeps the default marker text; an
                // enumerated value not listed here returns NIL_VALUE with that marker.
                switch ((tHistoryNonTradingDayValue.Item as TNonTradingDayValueEnumNonTradingDayValue).value)
                {
                    case TNonTradingDayValueEnumNonTradingDayValueValue.PREVIOUS_VALUE:
                        nonTradingDayFillMethod = NonTradingDayFillMethod.PREVIOUS_VALUE;
                        break;
                    // NANA pairs its method with the same marker text chosen at the top, again
                    // picked by isNavPane.
                    case TNonTradingDayValueEnumNonTradingDayValueValue.NANA:
                        nonTradingDayFillMethod = NonTradingDayFillMethod.NANA;
                        if (isNavPane)
                        {
                            customFillValue = "N.A";
                        }
                        else
                        {
                            customFillValue = "#N/A N/A";
                        }
                        break;
                    // BLANK is expressed as NIL_VALUE with an empty fill text, which is how it
                    // differs from the default NIL_VALUE case that fills with the marker.
                    case TNonTradingDayValueEnumNonTradingDayValueValue.BLANK:
                        nonTradingDayFillMethod = NonTradingDayFillMethod.NIL_VALUE;
                        customFillValue = string.Empty;
                        break;
                }
            }

            return nonTradingDayFillMethod;
        }

        /// <summary>
        /// Splits one history periodicity into a frequency (periodicitySelection) and an adjustment
        /// basis (periodicityAdjustment). Both outputs start at NONE, so a value missing from the
        /// switch returns NONE for both. The suffix decides the adjustment: no suffix gives ACTUAL,
        /// _CALENDARIZED gives CALENDAR, _FISCAL gives FISCAL and _LEGACY gives LEGACY. The stem
        /// gives the frequency, with ANNUAL becoming YEARLY and SEMIANNUAL becoming SEMI_ANNUALLY.
        /// For example, QUARTERLY_FISCAL yields QUARTERLY with FISCAL.
        /// </summary>
        public static void PeriodicityMapper(THistoryPeriodicityValue periodicity, out PeriodicityAdjustment periodicityAdjustment, out PeriodicitySelection periodicitySelection)
        {
            periodicityAdjustment = PeriodicityAdjustment.NONE;
            periodicitySelection = PeriodicitySelection.NONE;

            switch (periodicity)
            {
                case THistoryPeriodicityValue.ANNUAL:
                    periodicitySelection = PeriodicitySelection.YEARLY;
                    periodicityAdjustment = PeriodicityAdjustment.ACTUAL;
                    break;
                case THistoryPeriodicityValue.DAILY:
                    periodicitySelection = PeriodicitySelection.DAILY;
                    periodicityAdjustment = PeriodicityAdjustment.ACTUAL;
                    break;
                case THistoryPeriodicityValue.MONTHLY:
                    periodicitySelection = PeriodicitySelection.MONTHLY;
                    periodicityAdjustment = PeriodicityAdjustment.ACTUAL;
                    break;
                case THistoryPeriodicityValue.QUARTERLY:
                    periodicitySelection = PeriodicitySelection.QUARTERLY;
                    periodicityAdjustment = PeriodicityAdjustment.ACTUAL;
                    break;
                case THistoryPeriodicityValue.SEMIANNUAL:
                    periodicitySelection = PeriodicitySelection.SEMI_ANNUALLY;
                    periodicityAdjustment = PeriodicityAdjustment.ACTUAL;
                    break;
                case THistoryPeriodicityValue.WEEKLY:
                    periodicitySelection = PeriodicitySelection.WEEKLY;
                    periodicityAdjustment = PeriodicityAdjustment.ACTUAL;
                    break;
                case THistoryPeriodicityValue.ANNUAL_CALENDARIZED:
                    periodicitySelection = PeriodicitySelection.YEARLY;
                    periodicityAdjustment = PeriodicityAdjustment.CALENDAR;
                    break;
                case THistoryPeriodicityValue.DAILY_CALENDARIZED:
                    periodicitySelection = PeriodicitySelection.DAILY;
                    periodicityAdjustment = PeriodicityAdjustment.CALENDAR;
                    break;
                case THistoryPeriodicityValue.MONTHLY_CALENDARIZED:
                    periodicitySelection = PeriodicitySelection.MONTHLY;
                    periodicityAdjustment = PeriodicityAdjustment.CALENDAR;
                    break;
                case THistoryPeriodicityValue.QUARTERLY_CALENDARIZED:
                    periodicitySelection = PeriodicitySelection.QUARTERLY;
                    periodicityAdjustment = PeriodicityAdjustment.CALENDAR;
                    break;
                case THistoryPeriodicityValue.SEMIANNUAL_CALENDARIZED:
                    periodicitySelection = PeriodicitySelection.SEMI_ANNUALLY;
                    periodicityAdjustment = PeriodicityAdjustment.CALENDAR;
                    break;
                case THistoryPeriodicityValue.WEEKLY_CALENDARIZED:
                    periodicitySelection = PeriodicitySelection.WEEKLY;
                    periodicityAdjustment = PeriodicityAdjustment.CALENDAR;
                    break;
                // The fiscal cases cover only annual, quarterly and semiannual inputs, so no input
                // here pairs DAILY, WEEKLY or MONTHLY with FISCAL.
                case THistoryPeriodicityValue.ANNUAL_FISCAL:
                    periodicitySelection = PeriodicitySelection.YEARLY;
                    periodicityAdjustment = PeriodicityAdjustment.FISCAL;
                    break;
                case THistoryPeriodicityValue.QUARTERLY_FISCAL:
                    periodicitySelection = PeriodicitySelection.QUARTERLY;
                    periodicityAdjustment = PeriodicityAdjustment.FISCAL;
                    break;
                case THistoryPeriodicityValue.SEMIANNUAL_FISCAL:
                    periodicitySelection = PeriodicitySelection.SEMI_ANNUALLY;
                    periodicityAdjustment = PeriodicityAdjustment.FISCAL;
                    break;
                // The legacy cases have no annual entry, so YEARLY is never paired with LEGACY.
                case THistoryPeriodicityValue.DAILY_LEGACY:
                    periodicitySelection = PeriodicitySelection.DAILY;
                    periodicityAdjustment = PeriodicityAdjustment.LEGACY;
                    break;
                case THistoryPeriodicityValue.MONTHLY_LEGACY:
                    periodicitySelection = PeriodicitySelection.MONTHLY;
                    periodicityAdjustment = PeriodicityAdjustment.LEGACY;
                    break;
                case THistoryPeriodicityValue.QUARTERLY_LEGACY:
                    periodicitySelection = PeriodicitySelection.QUARTERLY;
                    periodicityAdjustment = PeriodicityAdjustment.LEGACY;
                    break;
                case THistoryPeriodicityValue.SEMIANNUAL_LEGACY:
                    periodicitySelection = PeriodicitySelection.SEMI_ANNUALLY;
                    periodicityAdjustment = PeriodicityAdjustment.LEGACY;
                    break;
                case THistoryPeriodicityValue.WEEKLY_LEGACY:
                    periodicitySelection = PeriodicitySelection.WEEKLY;
                    periodicityAdjustment = PeriodicityAdjustment.LEGACY;
                    break;                
            }
        }

        /// <summary>
        /// Real-time overload that gives only a frequency, with no adjustment. It translates the
        /// six plain periodicity values the same way as the history mapper, and any other value
        /// returns NONE.
        /// </summary>
        public static PeriodicitySelection PeriodicityMapper(TTARealtimePeriodicityValue periodicity)
        {
            PeriodicitySelection periodicitySelection = PeriodicitySelection.NONE;

            switch (periodicity)
            {
                case TTARealtimePeriodicityValue.ANNUAL:
                    periodicitySelection = PeriodicitySelection.YEARLY;
                    break;
                case TTARealtimePeriodicityValue.DAILY:
                    periodicitySelection = PeriodicitySelection.DAILY;
                    break;
                case TTARealtimePeriodicityValue.MONTHLY:
                    periodicitySelection = PeriodicitySelection.MONTHLY;
                    break;
                case TTARealtimePeriodicityValue.QUARTERLY:
                    periodicitySelection = PeriodicitySelection.QUARTERLY;
                    break;
                case TTARealtimePeriodicityValue.SEMIANNUAL:
                    periodicitySelection = PeriodicitySelection.SEMI_ANNUALLY;
                    break;
                case TTARealtimePeriodicityValue.WEEKLY:
                    periodicitySelection = PeriodicitySelection.WEEKLY;
                    break;
            }

            return periodicitySelection;
        }
    }
}
