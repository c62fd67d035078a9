/*
 * Sends usage metering in two ways. Feature-usage tails are strings built by GetMeteringTail and
 * sent through a short-lived ApiV3Adaptor, either inline or queued on the thread pool, with every
 * exception swallowed. UI metric events go through SendBevoEvent, which uses a registry flag to
 * choose a GraphQL post with a bearer token or a plain JSON post. Both posts share one static
 * HttpClient, set up in the static constructor, and neither makes the caller wait; failures are
 * only logged. No public method returns a result or lets an error reach its caller.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Bloomberg.SmartClient.RemoteServices;
using Bloomberg.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace ApiV3DataAdaptor.Metering
{
    public class ToolMetering
    {
        /// <summary>
        /// Every built tail starts with this, and SendMeteringTail(string) uses it to tell a
        /// prebuilt tail, which is sent as is, from a bare function name, which gets wrapped.
        /// </summary>
        private const string USAGE = "FeatureUsage";
        private const string FEATURE = "excel_data_api";

        /// <summary>
        /// Keys and values are written into tails as "key:value;" pairs.
        /// </summary>
        private const string PRODUCT_KEY       = "product";
        private const string PRODUCT_VALUE_UI  = "OfficeTools";
        private const string PRODUCT_VER_KEY   = "product_ver";
        /// <summary>
        /// Used as a key in GetMeteringTail(string), followed by BuildInfo.RtdServerVersion.
        /// </summary>
        private const string PRODUCT_VALUE_RTD = "RTDVersion";

        private const string XL_FUNC = "xl_func";

        /// <summary>
        /// MeterPowerToolsFeature compares these titles exactly; any other title is metered as
        /// METERING_FUNCTION.
        /// </summary>
        public const string SMART_TRACE_VIEW_TITLE = "Bloomberg Smart Trace";
        public const string SLIDE_LIBRARY_VIEW_TITLE = "Bloomberg Slide Library View";
        public const string SHAPE_LIBRARY_VIEW_TITLE = "Bloomberg Shape Library";
        public const string PREFERENCES_VIEW_TITLE = "Preferences";

        private const string METERING_FUNCTION                = "PowerTools";
        private const string SMART_TRACE_METERING_FUNCTION    = "PTTrace";
        private const string SLIDE_LIBRARY_METERING_FUNCTION  = "PTSlide";
        private const string SHAPE_LIBRARY_METERING_FUNCTION  = "PTShape";
        private const string PREFERENCES_METERING_FUNCTION    = "PTPref";

        /// <summary>
        /// One client is reused for every post rather than created per call, and it is never
        /// disposed here.
        /// </summary>
        private static HttpClient Client;
        private static readonly Logger LOGGER = LogManager.GetCurrentClassLogger();

        static ToolMetering()
        {
            // Every post from this class goes through the proxy at SmartHost.ProxyUrls.HFN.
            Client = new HttpClient(new HttpClientHandler()
            {
                UseProxy = true,
                Proxy = new WebProxy(SmartHost.ProxyUrls.HFN)
            });
            // The |= adds TLS 1.2 without dropping protocols already enabled; the setting is
            // process-wide, so other connections see it too.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        private static bool IsWagApiEndpointEnabled()
        {
            // Only the exact string "1" enables the gateway endpoint; a missing key or any other
            // value gives false.
            return ApiRegistrySettings.GetKey("OFC", "IS_ENABLED_FOR_WAG") == "1";
        }

        public static void MeterPowerToolsFeature(string viewTitle)
        {
            // A null or unknown title falls to the default case, so every call sends exactly one
            // tail.
            switch (viewTitle)
            {
                case SMART_TRACE_VIEW_TITLE:
                    SendMeteringTailAsync(SMART_TRACE_METERING_FUNCTION);
                    break;
                case SLIDE_LIBRARY_VIEW_TITLE:
                    SendMeteringTailAsync(SLIDE_LIBRARY_METERING_FUNCTION);
                    break;
                case SHAPE_LIBRARY_VIEW_TITLE:
                    SendMeteringTailAsync(SHAPE_LIBRARY_METERING_FUNCTION);
                    break;
                case PREFERENCES_VIEW_TITLE:
                    SendMeteringTailAsync(PREFERENCES_METERING_FUNCTION);
                    break;
                default:
                    SendMeteringTailAsync(METERING_FUNCTION);
                    break;
            }
        }

        /// <summary>
        /// A bare function name is wrapped by GetMeteringTail(string); for example "PTTrace"
        /// becomes
        /// "FeatureUsage//excel_data_api=product:OfficeTools;product_ver:&lt;OfficeToolsVersion&gt;;RTDVersion:&lt;RtdServerVersion&gt;;xl_func:PTTrace".
        /// </summary>
        public static void SendMeteringTail(string tail)
        {
            ApiV3Adaptor adaptor = null;
            try
            {
                adaptor = new ApiV3Adaptor();
                adaptor.SendMetering(tail.StartsWith(USAGE) ? tail : GetMeteringTail(tail));
                // Cancel runs only if SendMetering returned normally; Dispose in the finally runs
                // either way, once the adaptor was created.
                adaptor.Cancel();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (adaptor != null)
                {
                    adaptor.Dispose();
                }
            }
        }

        public static void SendBevoEvent(string uiAppName, Guid guid, bool isNewSession, string action, string value = "")
        {
            // GraphQL is the default; the older JSON endpoint is used only when the registry
            // setting disables it.
            if (!ApiRegistrySettings.DisabledForMetricsViaGql)
            {
                SendBevoViaGQL(uiAppName, guid, isNewSession, action, value);
            }
            else
            {
                SendBevoViaBASV(uiAppName, guid, isNewSession, action, value);
            }
        }

        // Send BEVO event via the new Bloomberg API Gateway with GraphQL
        private static void SendBevoViaGQL(string uiAppName, Guid guid, bool isNewSession, string action, string value = "")
        {
            // Builds a GraphQL mutation whose variables carry a header with the tools version and
            // a metrics array holding this one event.
            string postData = JsonConvert.SerializeObject(JObject.FromObject(new
            {
                query = "mutation($params: MetricRequestObj!) {\r\n  metricsReporter {\r\n    reportMetrics(postMetricRequest: $params) {\r\n      ... on OfcTrackerResponse {\r\n        errorResponse {\r\n          errMessage\r\n          errCode\r\n        }\r\n\r\n        ... on OfcTrackerResponse {\r\n          metricAck\r\n        }\r\n      }\r\n    }\r\n  }\r\n}",
                variables = new
                {
                    @params = new
                    {
                        request = new
                        {
                            metadata = new
                            {
                                header = new
                                {
                                    fwId = RegistrySettings.OTVersion.Value
                                }
                            },
                            metrics = new[]
                            {
                                new {
                                    // The 36-character Guid loses its four hyphens and keeps the
                                    // first 16 hex digits; 0f8fad5b-d9cb-469f-a165-70867728950e
                                    // gives "0f8fad5bd9cb469f".
                                    sessionId = guid.ToString().Replace("-", "").Substring(0, 16),
                                    source = uiAppName,
                                    time = DateTime.UtcNow,
                                    isNewSession = isNewSession,
                                    action = action,
                                    value = value
                                }
                            }
                        }
                    }
                }
            }));
            // A token is fetched on each call; an empty string means none was available, and the
            // event is dropped after an error log.
            string authorization = BofaddinImports.GetTCAuthorizationHeader("office");
            if (authorization == "")
            {
                LOGGER.Error("Dotnet unable to retrieve token from TC Authorization");
                return;
            }
            var postContent = new StringContent(postData, Encoding.UTF8, "application/json");
            // Clearing CharSet removes the charset parameter StringContent adds, so the header
            // reads just application/json; the body is still UTF-8.
            postContent.Headers.ContentType.CharSet = "";
            // The same registry flag as IsWagApiEndpointEnabled chooses between two GraphQL
            // endpoints.
            string postUrl = IsWagApiEndpointEnabled()
                ? "https://gateway.example/office-apps/graphql/"
                : "https://metrics-graph.example/office/v1/";
            HttpRequestMessage request = new HttpRequestMessage
            {
                Method = HttpMethod.Post,
                Content = postContent,
                RequestUri = new Uri(postUrl)
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", authorization);
            // TryAddWithoutValidation is used because HttpClient does not check this header's
            // value.
            request.Headers.TryAddWithoutValidation("Origin", "https://office-portal.example");
            // The response body is never read, so these encodings only affect what the server may
            // send.
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("deflate"));
            request.Headers.AcceptEncoding.Add(new StringWithQualityHeaderValue("br"));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
            // SendAsync starts the send on the calling thread; Task.Run only awaits it so a fault
            // is logged rather than left unobserved and the response is disposed, while the caller
            // returns at once.
            Task<HttpResponseMessage> postTask = Client.SendAsync(request);
            Task.Run(async () =>
            {
                HttpResponseMessage response = null;
                try
                {
                    response = await postTask;
                }
                catch (Exception e)
                {
                    // Failures are logged only at Debug level.
                    LOGGER.Debug(e);
                }
                finally
                {
                    if (response != null)
                    {
                        response.Dispose();
                    }
                }
            });
        }

        /// <summary>
        /// The message field is itself a JSON string: the inner object is serialized first and then
        /// embedded, so it appears escaped inside the outer JSON. No authorization header is sent
        /// on this path.
        /// </summary>
        private static void SendBevoViaBASV(string uiAppName, Guid guid, bool isNewSession, string action, string value = "")
        {
            var postContent = new StringContent(JsonConvert.SerializeObject(JObject.FromObject(new
            {
                messages = new
                {
                        message = JsonConvert.SerializeObject(JObject.FromObject(new
                        {
                            schema = "desktop-ui-metric-v1",
                            product = PRODUCT_VALUE_UI,
                            version = "1.0.0",
                            fwId = RegistrySettings.OTVersion.Value,
                            metricsBatch = new[]
                            {
                                new
                                {
                                    // Same 16-character session id as the GraphQL path; the
                                    // timestamp field here is named ts, not time.
                                    sessionId = guid.ToString().Replace("-", "").Substring(0, 16),
                                    isNewSession = isNewSession,
                                    ts = DateTime.UtcNow,
                                    source = uiAppName,
                                    action = action,
                                    value = value
                                }
                            }
                        }))
                }
            })), Encoding.UTF8, "application/json");
            postContent.Headers.ContentType.CharSet = "";
            // Posts over plain HTTP through the same proxied client, and completion is handled the
            // same fire-and-forget way as the GraphQL path.
            Task<HttpResponseMessage> postTask = Client.PostAsync("http://metrics-tracker.example:10799/ofctracker/1/0", postContent);
            Task.Run(async () =>
            {
                HttpResponseMessage response = null;
                try
                {
                    response = await postTask;
                }
                catch (Exception e)
                {
                    // Only the exception message is logged here, not the whole exception.
                    LOGGER.Debug(e.Message);
                }
                finally
                {
                    if (response != null)
                    {
                        response.Dispose();
                    }
                }
            });
        }

        public static void SendMeteringTailAsync(string tail)
        {
            // Returns at once; sends queued by separate calls may run in any order.
            ThreadPool.QueueUserWorkItem(obj => SendMeteringTail(tail));
        }

        /// <summary>
        /// Unlike the single-string overload, this one always builds the tail. A call with only a
        /// version string and no pairs resolves to SendMeteringTail(string), not to this method.
        /// </summary>
        public static void SendMeteringTail(string version, params System.Collections.Generic.KeyValuePair<string, string>[] tailList)
        {
            ApiV3Adaptor adaptor = null;
            try
            {
                adaptor = new ApiV3Adaptor();
                adaptor.SendMetering(GetMeteringTail(version, tailList));
                adaptor.Cancel();
            }
            catch (Exception)
            {
            }
            finally
            {
                if (adaptor != null)
                {
                    adaptor.Dispose();
                }
            }
        }

        public static void SendMeteringTailAsync(string version, params System.Collections.Generic.KeyValuePair<string, string>[] tailList)
        {
            // The lambda captures the array reference, so changes the caller makes before the work
            // item runs are what get sent.
            ThreadPool.QueueUserWorkItem(obj => SendMeteringTail(version, tailList));
        }

        private static string GetMeteringTail(string version, params System.Collections.Generic.KeyValuePair<string, string>[] tailList)
        {
            // For version "1.2" and a pair ("a","b") the result is
            // "FeatureUsage//excel_data_api=product:OfficeTools;product_ver:1.2;a:b;"; every pair
            // ends in ';'.
            string built = string.Format("{0}//{1}={2}:{3};{4}:{5};"
                                            , USAGE
                                            , FEATURE
                                            , PRODUCT_KEY
                                            , PRODUCT_VALUE_UI
                                            , PRODUCT_VER_KEY
                                            , version);

            // With no pairs only the header is returned; a null array throws here, which
            // SendMeteringTail catches.
            for (int i = 0; i<tailList.Length; ++i)
            {
                var kvp = tailList[i];
                built += string.Format("{0}:{1};"
                               , kvp.Key
                               , kvp.Value);
            }
            return built;
        }

        private static string GetMeteringTail(string function)
        {
            // Unlike the other overload, this tail has no trailing ';'.
            return string.Format("{0}//{1}={2}:{3};{4}:{5};{6}:{7};{8}:{9}"
                                  , USAGE
                                  , FEATURE
                                  , PRODUCT_KEY
                                  , PRODUCT_VALUE_UI
                                  , PRODUCT_VER_KEY
                                  , BuildInfo.OfficeToolsVersion
                                  , PRODUCT_VALUE_RTD
                                  , BuildInfo.RtdServerVersion
                                  , XL_FUNC
                                  , function);
        }
    }
}
