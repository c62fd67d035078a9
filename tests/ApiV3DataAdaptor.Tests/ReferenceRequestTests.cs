using System.Collections.Generic;
using Xunit;

namespace ApiV3DataAdaptor.Tests
{
    public class ReferenceRequestTests
    {
        [Fact]
        public void SendRequestWithoutTerminalGivesNullAndReportsTheSession()
        {
            Standin.UseData(false);
            ApiV3Adaptor adaptor = new ApiV3Adaptor();
            List<string> errors = new List<string>();
            adaptor.OnApiV3ErrorResponse += (sender, e) => errors.Add(e.Message);

            IApiV3Response response = adaptor.SendRequest(new ReferenceRequest(), Arguments(Standin.Securities("IBM US Equity"), "PX_LAST"));

            Assert.Null(response);
            Assert.Equal(new[] { "Failed to start session." }, errors);
        }

        private static ReferenceRequestArguments Arguments(List<SecurityAdaptor> securities, params string[] fields)
        {
            List<string> columns = new List<string> { string.Empty };
            securities.ForEach(security => columns.Add(security.Name));
            return new ReferenceRequestArguments(securities, Standin.Fields(fields), new List<RequestOverride>(), columns, null, false);
        }
    }
}
