/*
 * Runs one command-line command against an ApiV3Adaptor and prints the outcome. The first argument
 * picks the command, and every command reads securities from args[1] and fields from args[2] as
 * comma-separated lists. The ref, hist and study commands print the response that SendRequest
 * returns. The sub command prints updates raised through OnApiV3Response for three seconds and
 * then cancels. The meter command sends one metering call with Trace output routed to the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ApiV3DataAdaptor.Metering;
using ExpressData;

namespace ApiV3DataAdaptor.Example
{
    /// <summary>
    /// Does the add-in's part: builds the data model's arguments, sends them through the adaptor and prints the answer.
    /// </summary>
    public static class Program
    {
        private const string USAGE = "usage: ref SECURITIES FIELDS | hist SECURITY FIELDS START END | study SECURITY STUDY OUTPUTS START END | sub SECURITIES FIELDS | meter VIEW_TITLE";

        /// <summary>
        /// Runs one command; lists are comma-separated and dates yyyy-MM-dd.
        /// </summary>
        public static int Main(string[] args)
        {
            ApiV3Adaptor adaptor = new ApiV3Adaptor();
            adaptor.OnApiV3ErrorResponse += (sender, e) => Console.WriteLine("Error: " + e.Message);
            // Built before the switch, so meter also turns its view title into one security, and a
            // call with no arguments yields an empty list.
            List<SecurityAdaptor> securities = List(args, 1).Select(name => new SecurityAdaptor(new TSimpleSecurity { name = name, displayLabel = name }, null, null)).ToList();
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "ref":
                    // The header row starts with one empty column followed by one column per
                    // security; for "ref IBM,AAPL PX_LAST" it is "", "IBM", "AAPL".
                    List<string> columns = new List<string> { string.Empty };
                    columns.AddRange(securities.Select(security => security.Name));
                    Print(adaptor.SendRequest(new ReferenceRequest(), new ReferenceRequestArguments(securities, Fields(args), new List<RequestOverride>(), columns, null, false)));
                    break;
                case "hist":
                    // DateTime.Parse reads args[3] and args[4] in the current culture, and a
                    // missing argument throws before any request is sent.
                    THistory history = new THistory { Item = new THistoryAbsoluteStartDate { value = DateTime.Parse(args[3]) }, Item1 = new THistoryAbsoluteEndDate { value = DateTime.Parse(args[4]) } };
                    Print(adaptor.SendRequest(new HistoryRequest(), new HistoryRequestArguments(securities, Fields(args), new List<RequestOverride>(), history, null)));
                    break;
                case "study":
                    // Outputs come from args[3], while the start and end dates in args[4] and
                    // args[5] stay as unparsed text.
                    TechnicalAnalysisArguments study = new TechnicalAnalysisArguments(securities, args[2], TADataType.Historical, "study")
                    {
                        Fields = new List<TField>(),
                        InputProperties = new List<TTAInputProperty>(),
                        OutputFields = List(args, 3).Select(output => new TTAOutputField { id = output, name = output, show = true }).ToList(),
                        AbsoluteStartDate = args[4],
                        AbsoluteEndDate = args[5]
                    };
                    Print(adaptor.SendRequest(new TechnicalAnalysisRequest(), study));
                    break;
                case "sub":
                    // The handler is attached before Subscribe so that updates raised during
                    // subscription are printed too.
                    adaptor.OnApiV3Response += (sender, e) => PrintUpdate(e.Response);
                    adaptor.Subscribe(new SubscriptionRequest(), new List<IRequestArguments> { new SubscriptionRequestArguments(securities, Fields(args), null, null, 0) });
                    Thread.Sleep(3000);
                    adaptor.Cancel();
                    break;
                case "meter":
                    // Makes the metering code's Trace writes visible on the console.
                    Trace.Listeners.Add(new ConsoleTraceListener());
                    ToolMetering.MeterPowerToolsFeature(args[1]);
                    Thread.Sleep(1000);
                    break;
                default:
                    Console.WriteLine(USAGE);
                    return 1;
            }
            adaptor.Dispose();
            return 0;
        }

        private static List<string> List(string[] args, int index)
        {
            // Splits and trims each item, so "IBM, AAPL" becomes ["IBM", "AAPL"]; a missing
            // argument gives an empty list.
            return args.Length > index ? args[index].Split(',').Select(item => item.Trim()).ToList() : new List<string>();
        }

        private static List<TField> Fields(string[] args)
        {
            // The mnemonic doubles as the display label.
            return List(args, 2).Select(field => new TField { DynamicMnemonic = field, DynamicDisplayLabel = field }).ToList();
        }

        private static void Print(IApiV3Response response)
        {
            if (response == null)
            {
                return;
            }
            foreach (string error in response.Errors ?? new List<string>())
            {
                Console.WriteLine("Error: " + error);
            }
            Console.WriteLine(string.Join(" | ", response.Columns));
            foreach (object[] row in response.Rows ?? new List<object[]>())
            {
                // A nested table cell is shown only by its size, such as "3 rows"; any other cell
                // uses Convert.ToString.
                Console.WriteLine(string.Join(" | ", row.Select(cell => cell is List<object[]> ? ((List<object[]>)cell).Count + " rows" : Convert.ToString(cell))));
            }
        }

        private static void PrintUpdate(IApiV3Response response)
        {
            if (response == null)
            {
                return;
            }
            // State is cast to a list of CellTopic. Each topic's col is one-based against Columns,
            // so col 1 prints Columns[0], and the first cell of its row serves as the row's name.
            foreach (CellTopic cell in (List<CellTopic>)response.State)
            {
                Console.WriteLine(response.Rows[cell.row][0] + " " + response.Columns[cell.col - 1] + ": " + cell.value);
            }
        }
    }
}
