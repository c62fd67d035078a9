/*
 * Exercises ApiV3Adaptor reference requests, and the SecurityAdaptor naming rules they depend on,
 * against the data file that Standin points at. xUnit builds a new instance for each test, so the
 * constructor resets the data variable every time. A test that clears the variable therefore
 * cannot affect the next one. Each test builds ReferenceRequestArguments through Arguments and
 * sends it, either synchronously or with BeginSendRequest. The response grid it checks has one row
 * per field: column 0 holds the field label and each later column holds one security.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ExpressData;
using Xunit;

namespace ApiV3DataAdaptor.Tests
{
    public class ReferenceRequestTests
    {
        public ReferenceRequestTests()
        {
            Standin.UseData();
        }

        [Fact]
        public void SendRequestWithoutTerminalGivesNullAndReportsTheSession()
        {
            // With the variable cleared, the session cannot start. SendRequest then returns null
            // and reports the failure through OnApiV3ErrorResponse; the test passing shows nothing
            // is thrown.
            Standin.UseData(false);
            ApiV3Adaptor adaptor = new ApiV3Adaptor();
            List<string> errors = new List<string>();
            adaptor.OnApiV3ErrorResponse += (sender, e) => errors.Add(e.Message);

            IApiV3Response response = adaptor.SendRequest(new ReferenceRequest(), Arguments(false, "PX_LAST"));

            Assert.Null(response);
            Assert.Equal(new[] { "Failed to start session." }, errors);
        }

        [Fact]
        public void EachValueLandsInItsFieldRowAndSecurityColumn()
        {
            IApiV3Response response = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), Arguments(false, "PX_LAST", "NAME", "IBM US Equity", "MSFT US Equity"));

            // Security headers come back upper-cased even though the arguments pass mixed-case
            // names. The leading empty header sits over the label column.
            Assert.Equal(new[] { string.Empty, "IBM US EQUITY", "MSFT US EQUITY" }, response.Columns);
            Assert.Equal(new object[] { "PX_LAST label", "142.5", "410.2" }, response.Rows[0]);
            Assert.Equal(new object[] { "NAME label", "INTL BUSINESS MACHINES", "MICROSOFT CORP" }, response.Rows[1]);
            Assert.False(response.HasErrors);
        }

        [Fact]
        public void MoreThanTwentyFiveFieldsAreSplitAndMerged()
        {
            // Twenty-five unknown mnemonics followed by two known ones make 27 fields, so the
            // request is split. The asserts check that merging keeps the requested order, with row
            // 25 being the first known field. Unknown fields stay in the grid as N.A instead of
            // dropping out.
            string[] fields = Enumerable.Range(1, 25).Select(index => "UNKNOWN_" + index).Concat(new[] { "PX_LAST", "NAME" }).ToArray();

            IApiV3Response response = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), Arguments(false, fields));

            Assert.Equal(27, response.Rows.Count);
            Assert.Equal(fields, response.Fields.Select(field => field.Mnemonic));
            Assert.Equal(new object[] { "UNKNOWN_1 label", "N.A" }, response.Rows[0]);
            Assert.Equal(new object[] { "PX_LAST label", "142.5" }, response.Rows[25]);
            Assert.Equal(new object[] { "NAME label", "INTL BUSINESS MACHINES" }, response.Rows[26]);
        }

        [Fact]
        public void BulkFieldBecomesRowsAloneAndACellBesideOtherFields()
        {
            // When the bulk field is the only field, its sub-columns become the response columns
            // and every cell is a RowDataValue. Next to another field, the whole bulk result is
            // nested as a List<object[]> inside a single cell.
            IApiV3Response alone = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), Arguments(false, "EXTENDED_CASH_FLOW"));
            IApiV3Response beside = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), Arguments(false, "PX_LAST", "EXTENDED_CASH_FLOW"));
            // With several securities and errors ignored, bulk rows from each security are stacked
            // under one shared set of columns. That gives three rows in all across the four
            // securities.
            IApiV3Response several = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), Arguments(true, "EXTENDED_CASH_FLOW", "AAPL US Equity", "IBM US Equity", "MSFT US Equity", "BAD Equity"));

            Assert.Equal(new[] { "Payment Date", "Coupon" }, alone.Columns);
            Assert.Equal(2, alone.Rows.Count);
            Assert.All(alone.Rows.SelectMany(row => row), cell => Assert.IsType<RowDataValue>(cell));
            Assert.Equal(new[] { new DateTime(2024, 12, 1).ToShortDateString(), "2.75" }, Standin.Texts(alone.Rows[1]));
            // RowIndex is the cell's position within the bulk result, so a cell in the second row
            // reports 1.
            Assert.Equal(1, ((RowDataValue)alone.Rows[1][1]).RowIndex);
            List<object[]> bulkRows = Assert.IsType<List<object[]>>(beside.Rows[1][1]);
            Assert.Equal(new[] { new DateTime(2024, 6, 1).ToShortDateString(), "2.5" }, Standin.Texts(bulkRows[0]));
            Assert.Equal("142.5", beside.Rows[0][1]);
            Assert.Equal(new[] { "Payment Date", "Coupon" }, several.Columns);
            Assert.Equal(new[] { "2.5", "2.75", "1.5" }, several.Rows.Select(row => row[1].ToString()));
        }

        [Fact]
        public void ErrorsOfSecuritiesFieldsAndEmptyRequests()
        {
            // Without ignoring errors, the bad security stops the request, so even the valid
            // security's cell in column 2 stays null. With ignoring, only the bad security's cell
            // is null.
            IApiV3Response stopped = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), Arguments(false, "PX_LAST", "BAD Equity", "IBM US Equity"));
            IApiV3Response ignored = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), Arguments(true, "PX_LAST", "BAD Equity", "IBM US Equity"));
            IApiV3Response unknownField = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), Arguments(false, "PX_LAST", "NOT_A_FIELD"));
            // An empty security list gives a null response rather than an empty grid.
            IApiV3Response noSecurities = new ApiV3Adaptor().SendRequest(new ReferenceRequest(), new ReferenceRequestArguments(new List<SecurityAdaptor>(), Standin.Fields("PX_LAST"), new List<RequestOverride>(), new List<string> { string.Empty }, null, false));

            Assert.Equal(new[] { "Unknown/Invalid security: BAD EQUITY" }, stopped.Errors);
            Assert.Null(stopped.Rows[0][2]);
            Assert.Equal(new object[] { "PX_LAST label", null, "142.5" }, ignored.Rows[0]);
            // An unknown field still gets its own row showing N.A, plus one error that names it.
            Assert.Equal(new object[] { "NOT_A_FIELD label", "N.A" }, unknownField.Rows[1]);
            Assert.Equal(new[] { "Field not valid: NOT_A_FIELD" }, unknownField.Errors);
            Assert.Null(noSecurities);
        }

        [Fact]
        public void BeginSendRequestRaisesTheResponseWithAndWithoutId()
        {
            ApiV3Adaptor adaptor = new ApiV3Adaptor();
            List<IApiV3Response> responses = new List<IApiV3Response>();
            // The semaphore counts raises, so each Wait consumes exactly one response and the
            // second send is checked apart from the first.
            using (SemaphoreSlim arrived = new SemaphoreSlim(0))
            {
                adaptor.OnApiV3Response += (sender, e) =>
                {
                    responses.Add(e.Response);
                    arrived.Release();
                };

                adaptor.BeginSendRequest(new ReferenceRequest(), Arguments(false, "PX_LAST"));
                Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
                // The third argument comes back as RequestId on the raised response; without it,
                // RequestId is null.
                adaptor.BeginSendRequest(new ReferenceRequest(), Arguments(false, "NAME"), "request-7");
                Assert.True(arrived.Wait(TimeSpan.FromSeconds(10)));
            }

            Assert.Equal("142.5", responses[0].Rows[0][1]);
            Assert.Null(responses[0].RequestId);
            Assert.Equal("INTL BUSINESS MACHINES", responses[1].Rows[0][1]);
            Assert.Equal("request-7", responses[1].RequestId);
        }

        [Fact]
        public void SecurityNamesFollowEachTopicKind()
        {
            // TICKER and SECURITY are reached by reference from the topics below, and LIST
            // supplies a value array for the parameter-list topic.
            TParametersParameter[] parameters =
            {
                new TParametersParameter { name = "TICKER", value = "IBM Equity" },
                new TParametersParameter { name = "SECURITY", value = "MSFT US Equity" },
                new TParametersParameter { name = "LIST", ValueArray = new[] { "IBM US Equity", "AAPL US Equity" } }
            };

            SecurityAdaptor simple = new SecurityAdaptor(new TSimpleSecurity { name = "IBM US Equity", displayLabel = "IBM" }, parameters, null);
            // The name joins ticker, source, sector and qualifier with spaces. The ticker part
            // comes through the TICKER parameter rather than the literal text "TICKER".
            SecurityAdaptor compound = new SecurityAdaptor(new TCompoundSecurity { ticker = "TICKER", source = "UN", marketSector = "Equity", qualifier = "Q", displayLabel = "IBM UN" }, parameters, null);
            // With useParameterModifier true, modifiedSecurity is kept as given. An empty
            // modifiedSecurity falls back to the SECURITY parameter instead.
            SecurityAdaptor modified = new SecurityAdaptor(new TModifiedSecurity { useParameterModifier = true, modifiedSecurity = "AAPL US Equity", useParameterRef = "SECURITY" }, parameters, null);
            SecurityAdaptor modifiedByParameter = new SecurityAdaptor(new TModifiedSecurity { modifiedSecurity = string.Empty, useParameterRef = "SECURITY", displayLabel = "MSFT" }, parameters, null);
            SecurityAdaptor referenced = new SecurityAdaptor(new TDataModelReferencedSecurity { useParameterRef = "SECURITY" }, parameters, null);
            // The lowercase "list" still finds LIST. A parameter list gets one child per value and
            // a name that states the count.
            SecurityAdaptor list = new SecurityAdaptor(new TDataModelParameterSecurity { useParameterRef = "list" }, parameters, null);
            // A custom topic with no display label reports N.A, and its item values are collected
            // in order.
            SecurityAdaptor custom = new SecurityAdaptor(new TDataModelCustomTopic { Items = new object[] { new TTopicCustomItem { value = "a" }, new TTopicCustomItem { value = "b" } } }, parameters, null);

            Assert.Equal(new[] { "IBM US Equity", "IBM" }, new[] { simple.Name, simple.DisplayLabel });
            Assert.Equal(new[] { "IBM UN Equity Q", "IBM UN" }, new[] { compound.Name, compound.DisplayLabel });
            Assert.Equal("AAPL US Equity", modified.Name);
            Assert.Equal(new[] { "MSFT US Equity", "MSFT" }, new[] { modifiedByParameter.Name, modifiedByParameter.DisplayLabel });
            Assert.Equal("MSFT US Equity", referenced.Name);
            Assert.Equal("2 Securities", list.Name);
            Assert.Equal(new[] { "IBM US Equity", "AAPL US Equity" }, list.Children.Select(child => child.Name));
            Assert.Equal("N.A", custom.DisplayLabel);
            Assert.Equal(new[] { "a", "b" }, custom.CustomTopicValues);

            // Renaming a referenced security writes through to the parameter it came from, so
            // parameters[1].value changes too. A list simply takes the new name.
            referenced.Name = "AAPL US Equity";
            list.Name = "IBM US Equity";
            Assert.Equal(new[] { "AAPL US Equity", "AAPL US Equity" }, new[] { referenced.Name, parameters[1].value });
            Assert.Equal("IBM US Equity", list.Name);
        }

        /// <summary>
        /// Items containing a space are treated as securities and the rest as field mnemonics, so a
        /// field name here must not contain a space. With no securities, a single default security
        /// is used. The columns list starts with an empty header and then adds one per security
        /// name.
        /// </summary>
        private static ReferenceRequestArguments Arguments(bool ignoreSecurityErrors, params string[] fieldsThenSecurities)
        {
            string[] securities = fieldsThenSecurities.Where(item => item.Contains(" ")).ToArray();
            List<SecurityAdaptor> adaptors = Standin.Securities(securities.Length == 0 ? new[] { "IBM US Equity" } : securities);
            List<string> columns = new List<string> { string.Empty };
            columns.AddRange(adaptors.Select(security => security.Name));
            return new ReferenceRequestArguments(adaptors, Standin.Fields(fieldsThenSecurities.Where(item => !item.Contains(" ")).ToArray()), new List<RequestOverride>(), columns, null, ignoreSecurityErrors);
        }
    }
}
