using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ApiV3DataAdaptor.Metering;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ApiV3DataAdaptor.Tests
{
    public class MeteringTests : IDisposable
    {
        private const string TAIL = "FeatureUsage//excel_data_api=product:OfficeTools;product_ver:";
        /// <summary>
        /// Each test gets its own listener, added in the constructor and removed in Dispose, so it
        /// only sees Trace lines written after it started.
        /// </summary>
        private readonly Lines _trace = new Lines();

        public MeteringTests()
        {
            // The proxy is named before ToolMetering is first touched, as its HttpClient reads it once.
            Proxy.Start();
            Trace.Listeners.Add(_trace);
            Standin.UseData(false);
        }

        public void Dispose()
        {
            Trace.Listeners.Remove(_trace);
            // Deleting the values restores the unset state the tests assume; SetRegistry ignores
            // values that are already absent.
            SetRegistry("OFC", "IS_ENABLED_FOR_BLPAPI_PING_METRICS", null);
            SetRegistry("OFC", "DISABLED_FOR_METRICS_VIA_GQL", null);
            SetRegistry("Office Tools", "OTVersion", null);
            Environment.SetEnvironmentVariable("BOF_TC_AUTHORIZATION", null);
        }

        [Fact]
        public void SendMeteringReachesTheAddinAndPingsWhenSwitchedOn()
        {
            // With the ping switch unset, SendMetering is expected to return true and pass the
            // tail on to Trace.
            Assert.True(new ApiV3Adaptor().SendMetering("tail-off"));
            Assert.NotNull(_trace.Next(line => line == "OscarMetric: tail-off"));

            SetRegistry("OFC", "IS_ENABLED_FOR_BLPAPI_PING_METRICS", "1");
            Assert.False(new ApiV3Adaptor().SendMetering("tail-no-session"));
            Standin.UseData();
            Assert.True(new ApiV3Adaptor().SendMetering("tail-ping"));
            Assert.NotNull(_trace.Next(line => line == "OscarMetric: tail-ping"));
        }

        [Fact]
        public void FeatureTailsNameTheVersionsAndTheFunction()
        {
            SetRegistry("Office Tools", "OTVersion", "9.1.2");
            Dictionary<string, string> functions = new Dictionary<string, string>
            {
                { ToolMetering.SMART_TRACE_VIEW_TITLE, "PTTrace" }, { ToolMetering.SLIDE_LIBRARY_VIEW_TITLE, "PTSlide" }, { ToolMetering.SHAPE_LIBRARY_VIEW_TITLE, "PTShape" },
                { ToolMetering.PREFERENCES_VIEW_TITLE, "PTPref" }, { "Anything else", "PowerTools" }
            };

            foreach (KeyValuePair<string, string> function in functions)
            {
                ToolMetering.MeterPowerToolsFeature(function.Key);
                // RTDVersion reads 1.0.0 because no activex\bbrtd.dll exists beside the library
                // during this test, which is the default BuildInfo reports in the next test.
                string expected = "OscarMetric: " + TAIL + "9.1.2;RTDVersion:1.0.0;xl_func:" + function.Value;
                // Next drops any other Trace lines before the match, so each assertion reads the
                // metering lines in the order they were written.
                Assert.Equal(expected, _trace.Next(line => line.StartsWith("OscarMetric: ")));
            }
            // A single string is passed on unchanged as the whole tail.
            ToolMetering.SendMeteringTail("FeatureUsage//custom=a:b;");
            Assert.Equal("OscarMetric: FeatureUsage//custom=a:b;", _trace.Next(line => line.StartsWith("OscarMetric: ")));
            // The version form builds TAIL, the version and a semicolon, then appends each pair as
            // key:value;, giving ...2.0;a:1;b:2;.
            ToolMetering.SendMeteringTail("2.0", new KeyValuePair<string, string>("a", "1"), new KeyValuePair<string, string>("b", "2"));
            Assert.Equal("OscarMetric: " + TAIL + "2.0;a:1;b:2;", _trace.Next(line => line.StartsWith("OscarMetric: ")));
        }

        [Fact]
        public void BuildInfoReadsTheRegistryAndTheRtdServerBesideTheLibrary()
        {
            // Two GetDirectoryName calls climb from the assembly file to the parent of its folder;
            // with the library at C:\app\bin\x.dll, the folder checked is C:\app\activex.
            string activex = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(typeof(BuildInfo).Assembly.Location)), "activex");
            string source = typeof(JObject).Assembly.Location;

            Assert.Equal("1.0.0", BuildInfo.OfficeToolsVersion);
            Assert.Equal("1.0.0", BuildInfo.RtdServerVersion);
            SetRegistry("Office Tools", "OTVersion", "9.1.2");
            Directory.CreateDirectory(activex);
            // Any file with a version resource will do, so Newtonsoft.Json's assembly is copied in
            // as bbrtd.dll and its file version becomes the expected RTD version.
            File.Copy(source, Path.Combine(activex, "bbrtd.dll"), true);
            try
            {
                Assert.Equal("9.1.2", BuildInfo.OfficeToolsVersion);
                Assert.Equal(FileVersionInfo.GetVersionInfo(source).FileVersion, BuildInfo.RtdServerVersion);
            }
            finally
            {
                // The folder is removed even when an assertion fails, as the other tests expect
                // the 1.0.0 default.
                Directory.Delete(activex, true);
            }
        }

        [Fact]
        public void BevoEventsGoThroughTheProxyToGraphQlOrTheTracker()
        {
            Guid session = Guid.NewGuid();

            ToolMetering.SendBevoEvent("Excel", session, true, "open");
            // With no sign-in header set, nothing is expected to reach the proxy within a second.
            Assert.Null(Proxy.Next(TimeSpan.FromSeconds(1)));

            Environment.SetEnvironmentVariable("BOF_TC_AUTHORIZATION", "token");
            ToolMetering.SendBevoEvent("Excel", session, true, "open");
            // The proxy answers CONNECT with 502 and opens no tunnel, so the test only checks that
            // the request made was a CONNECT to port 443.
            Assert.StartsWith("CONNECT metrics-graph.example:443 ", Proxy.Next(TimeSpan.FromSeconds(10)));

            SetRegistry("OFC", "DISABLED_FOR_METRICS_VIA_GQL", "1");
            ToolMetering.SendBevoEvent("Excel", session, false, "close", "done");
            // A plain HTTP request sent through a proxy carries the absolute URL in its request
            // line, and Proxy records the head, a blank line and the body, so [0] is the head and
            // [1] the body.
            string[] request = Proxy.Next(TimeSpan.FromSeconds(10)).Split(new[] { "\r\n\r\n" }, StringSplitOptions.None);
            Assert.StartsWith("POST http://metrics-tracker.example:10799/ofctracker/1/0 ", request[0]);
            // messages.message holds the metric JSON as a string, so it is parsed a second time.
            JObject message = JObject.Parse((string)JObject.Parse(request[1])["messages"]["message"]);
            Assert.Equal("desktop-ui-metric-v1", (string)message["schema"]);
            JToken metric = message["metricsBatch"][0];
            // The session id is the first 16 of the 32 hex digits that the N format gives, and
            // isNewSession is the bool's text, False.
            Assert.Equal(new[] { session.ToString("N").Substring(0, 16), "Excel", "close", "done", "False" }, new[] { (string)metric["sessionId"], (string)metric["source"], (string)metric["action"], (string)metric["value"], (string)metric["isNewSession"] });
        }

        private static void SetRegistry(string section, string name, string value)
        {
            // CreateSubKey opens the key or creates it when missing; a null value deletes the
            // value, and passing false means a missing value raises no error.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Bloomberg L.P.\" + section))
            {
                if (value == null)
                {
                    key.DeleteValue(name, false);
                }
                else
                {
                    key.SetValue(name, value);
                }
            }
        }

        /// <summary>
        /// Collects the lines written to Trace.
        /// </summary>
        private sealed class Lines : TraceListener
        {
            private readonly BlockingCollection<string> _lines = new BlockingCollection<string>();

            /// <summary>
            /// Only WriteLine is collected; text written with Write alone is dropped.
            /// </summary>
            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                _lines.Add(message);
            }

            /// <summary>
            /// Takes lines in order and throws away any that don't match; returns null once no line
            /// arrives for 10 seconds. Lines taken are gone, so a later call starts after the last
            /// match.
            /// </summary>
            public string Next(Func<string, bool> match)
            {
                string line;
                while (_lines.TryTake(out line, TimeSpan.FromSeconds(10)))
                {
                    if (match(line))
                    {
                        return line;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// A proxy on 127.0.0.1 that records each request's head and body and answers it.
        /// </summary>
        private static class Proxy
        {
            /// <summary>
            /// Static, like the listener, so one proxy on one port serves every test in the
            /// process.
            /// </summary>
            private static readonly BlockingCollection<string> REQUESTS = new BlockingCollection<string>();
            private static TcpListener _listener;

            public static void Start()
            {
                // Every test's constructor calls Start, but only the first call opens the listener
                // and sets SMARTHOST_PROXY, so the proxy address never changes after ToolMetering
                // has read it.
                if (_listener != null)
                {
                    return;
                }
                _listener = new TcpListener(IPAddress.Loopback, 0);
                _listener.Start();
                Environment.SetEnvironmentVariable("SMARTHOST_PROXY", "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port);
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public static string Next(TimeSpan timeout)
            {
                string request;
                return REQUESTS.TryTake(out request, timeout) ? request : null;
            }

            private static void Serve()
            {
                while (true)
                {
                    // Connections are served one at a time; each gets one answer and is then
                    // closed, as the answer states Connection: close.
                    using (TcpClient client = _listener.AcceptTcpClient())
                    using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                    {
                        StringBuilder head = new StringBuilder();
                        int length = 0;
                        // Reads the head up to the blank line that ends it and keeps the
                        // Content-Length for the body; with no such header the body is empty.
                        for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            head.Append(line).Append("\r\n");
                            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                            {
                                length = int.Parse(line.Substring("Content-Length:".Length).Trim());
                            }
                        }
                        char[] body = new char[length];
                        // Read can return fewer characters than asked for, so it loops until the
                        // whole body is in.
                        for (int read = 0; read < length; read += reader.Read(body, read, length - read))
                        {
                        }
                        // CONNECT gets 502 so no tunnel is made; any other request gets an empty
                        // 200.
                        string answer = head.ToString().StartsWith("CONNECT") ? "HTTP/1.1 502 Bad Gateway" : "HTTP/1.1 200 OK";
                        byte[] bytes = Encoding.ASCII.GetBytes(answer + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        client.GetStream().Write(bytes, 0, bytes.Length);
                        // The request is recorded only after the answer is written, as head, blank
                        // line and body, the form the Bevo test splits apart.
                        REQUESTS.Add(head + "\r\n" + new string(body));
                    }
                }
            }
        }
    }
}
