/*
 * Tests ApiV3Adaptor.Subscribe with SubscriptionRequest. Each OnApiV3Response raise is recorded in
 * two places: its rows as text in _rows, and its State, cast to List<CellTopic>, as
 * "row,col,value" strings in _cells. Update n is therefore _rows[n] and _cells[n]. Rows are
 * securities, with the label in column 0 and one column per field. The cell list names only the
 * cells that changed in that update. Subscribe waits for a given number of updates and then
 * cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ExpressData;
using Xunit;

namespace ApiV3DataAdaptor.Tests
{
    public class SubscriptionTests
    {
        /// <summary>
        /// xUnit creates a new instance per test, so these lists start empty for every test.
        /// </summary>
        private readonly List<string[][]> _rows = new List<string[][]>();
        private readonly List<string[]> _cells = new List<string[]>();
        private IApiV3Response _response;

        public SubscriptionTests()
        {
            Standin.UseData();
        }

        [Fact]
        public void UpdatesFillEachSecurityRowAndNameTheChangedCells()
        {
            Subscribe(2, Arguments(Standin.Securities("IBM US Equity", "MSFT US Equity"), "PX_LAST", "NAME"));

            Assert.Equal(new[] { "PX_LAST", "NAME" }, _response.Columns);
            Assert.Equal(new[] { "IBM US Equity label", "142.5", "INTL BUSINESS MACHINES" }, _rows[0][0]);
            // The first update fills only the first security. The second security's row already
            // exists, holding N.A until its own update arrives.
            Assert.Equal(new[] { "MSFT US Equity label", "N.A", "N.A" }, _rows[0][1]);
            Assert.Equal(new[] { "MSFT US Equity label", "410.2", "MICROSOFT CORP" }, _rows[1][1]);
            // Column 1 is the first field because column 0 holds the security label.
            Assert.Equal(new[] { "0,1,142.5", "0,2,INTL BUSINESS MACHINES" }, _cells[0]);
            Assert.Equal(new[] { "1,1,410.2", "1,2,MICROSOFT CORP" }, _cells[1]);
        }

        [Fact]
        public void MoreArgumentsWidenTheRowsAndCustomTopicsFillTheirRow()
        {
            TDataModelCustomTopic note = new TDataModelCustomTopic { displayLabel = "Note", Items = new object[] { new TTopicCustomItem { value = "a" } } };
            List<SecurityAdaptor> securities = Standin.Securities("IBM US Equity");
            securities.Add(new SecurityAdaptor(note, null, null));

            // Two argument sets over the same securities add their fields as extra columns. The
            // custom topic row repeats its single value under every field column.
            Subscribe(2, Arguments(securities, "PX_LAST"), Arguments(securities, "NAME"));

            Assert.Equal(new[] { "PX_LAST", "NAME" }, _response.Columns);
            Assert.Equal(new[] { "IBM US Equity label", "142.5", "INTL BUSINESS MACHINES" }, _rows[1][0]);
            Assert.Equal(new[] { "Note", "a", "a" }, _rows[1][1]);
            // The second update lists only the new NAME cell, so cells from the first argument set
            // are not reported again.
            Assert.Equal(new[] { "0,2,INTL BUSINESS MACHINES" }, _cells[1]);
        }

        [Fact]
        public void UnknownSecurityKeepsItsRowWhileTheOtherUpdates()
        {
            // In the single awaited update, the unknown security keeps its N.A row while the other
            // security is filled.
            Subscribe(1, Arguments(Standin.Securities("BAD Equity", "IBM US Equity"), "PX_LAST"));

            Assert.Equal(new[] { "BAD Equity label", "N.A" }, _rows[0][0]);
            Assert.Equal(new[] { "IBM US Equity label", "142.5" }, _rows[0][1]);
        }

        [Fact]
        public void CancelAndDisposeStopEveryUpdate()
        {
            // Runs the same check once with Cancel and once with Dispose.
            foreach (Action<ApiV3Adaptor> stop in new Action<ApiV3Adaptor>[] { adaptor => adaptor.Cancel(), adaptor => adaptor.Dispose() })
            {
                ApiV3Adaptor adaptor = new ApiV3Adaptor();
                int raised = 0;
                using (ManualResetEventSlim first = new ManualResetEventSlim())
                using (ManualResetEventSlim stopped = new ManualResetEventSlim())
                {
                    adaptor.OnApiV3Response += (sender, e) =>
                    {
                        Interlocked.Increment(ref raised);
                        first.Set();
                        // Holding the handler until stop has run keeps the second security's
                        // update from being raised before the stop.
                        stopped.Wait(TimeSpan.FromSeconds(10));
                    };
                    adaptor.Subscribe(new SubscriptionRequest(), new List<IRequestArguments> { Arguments(Standin.Securities("IBM US Equity", "MSFT US Equity"), "PX_LAST") });

                    Assert.True(first.Wait(TimeSpan.FromSeconds(10)));
                    stop(adaptor);
                    stopped.Set();
                    // The pause gives any queued update time to be raised. A total of one raise
                    // shows the stop cut off every later update.
                    Thread.Sleep(500);
                }

                Assert.Equal(1, raised);
            }
        }

        private void Subscribe(int updates, params IRequestArguments[] arguments)
        {
            ApiV3Adaptor adaptor = new ApiV3Adaptor();
            using (ManualResetEventSlim arrived = new ManualResetEventSlim())
            {
                adaptor.OnApiV3Response += (sender, e) =>
                {
                    // Null responses are skipped and do not count toward the awaited number.
                    if (e.Response == null)
                    {
                        return;
                    }
                    _response = e.Response;
                    _rows.Add(e.Response.Rows.Select(Standin.Texts).ToArray());
                    _cells.Add(((List<CellTopic>)e.Response.State).Select(cell => cell.row + "," + cell.col + "," + cell.value).ToArray());
                    if (_rows.Count == updates)
                    {
                        arrived.Set();
                    }
                };

                adaptor.Subscribe(new SubscriptionRequest(), arguments.ToList());
                Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
            }
            // Cancelling after the wait stops this subscription from raising further updates into
            // the lists.
            adaptor.Cancel();
        }

        private static SubscriptionRequestArguments Arguments(List<SecurityAdaptor> securities, params string[] fields)
        {
            return new SubscriptionRequestArguments(securities, Standin.Fields(fields), null, "subscription", 0);
        }
    }
}
