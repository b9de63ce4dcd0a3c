// Stand-in for the remote sizing service, written for this project: an HttpListener on this
// machine answering the two calls the module's client makes. POST /login hands out a token;
// POST /api/InfosightService/1.0 (with that token) works out the workloads' capacity needs, each
// model's expected CPU load and cache need, and the workload histograms from the request. The
// models and the address it serves on when started (Program.cs) come from InfosightService.json.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace InfosightService
{
    public sealed class InfosightStandIn : IDisposable
    {
        internal static readonly JObject Data = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(InfosightStandIn).Assembly.Location), "InfosightService.json")));

        // Model, series, IOPS at full load, hybrid.
        static readonly (string Model, string Series, double Iops, bool Hybrid)[] Models =
            Data["models"].Select(m => ((string)m["model"], (string)m["series"], (double)m["iops"], (bool)m["hybrid"])).ToArray();

        readonly HttpListener _listener = new HttpListener();
        readonly string _token = Guid.NewGuid().ToString("N");

        public InfosightStandIn(string baseAddress)
        {
            BaseAddress = baseAddress.TrimEnd('/');
            _listener.Prefixes.Add(BaseAddress + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        public string BaseAddress { get; }

        public void Dispose() => _listener.Close();

        async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); } catch (Exception) { return; }
                var status = 200;
                string reply;
                try
                {
                    var body = JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd());
                    var path = context.Request.Url.AbsolutePath;
                    if (path == "/login")
                    {
                        reply = new JObject { ["access_token"] = _token, ["expires_on"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString() }.ToString();
                    }
                    else if (path == "/api/InfosightService/1.0" && context.Request.Headers["Authorization"] == "Bearer " + _token)
                    {
                        var answer = AllStats(JObject.Parse((string)body["answer"]));
                        reply = new JObject { ["success"] = true, ["outputParameters"] = new JObject { ["answer"] = answer.ToString(Formatting.None) } }.ToString();
                    }
                    else
                    {
                        status = path == "/login" ? 400 : 401;
                        reply = "{\"error\":\"unauthorized\"}";
                    }
                }
                catch (Exception ex)
                {
                    status = 400;
                    reply = JsonConvert.SerializeObject(new { error = ex.Message });
                }
                var bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The answer in columns, as the service gives it.</summary>
        static JObject AllStats(JObject inputs)
        {
            var years = (double?)inputs["projection_years"] ?? 0;
            var series = inputs["selectedSeries"]?.Values<string>().ToList();
            var apps = ((JObject)inputs["Data"]["apps"]).Properties().Select(p => p.Value).ToList();
            var needs = apps.Select(a => (double)a["cap"]["sizeTB"] * Math.Pow(1 + (double)a["cap"]["yoy_growth"] / 100, years)).ToList();
            var iops = apps.Sum(a => (double)a["perf"]["iops"]);
            var models = Models.Where(m => series == null || series.Contains(m.Series)).ToList();
            var cpu = models.Select(m => Math.Round(iops / m.Iops * 100, 1)).ToList();
            var hybrid = models.Where(m => m.Hybrid).ToList();
            var histogram = apps.SelectMany(a => new[] { "pct_reads", "ns_read_kB", "ns_write_kB" }
                .Select(p => new { p, app = (string)a["name"], bin = (double)a["perf"][p], value = (double)a["perf"]["iops"] })).ToList();
            return new JObject
            {
                ["capacity"] = new JObject
                {
                    ["app"] = new JArray(apps.Select(a => a["name"])),
                    ["group"] = new JArray(apps.Select(a => a["app_cat"])),
                    ["needs_TB"] = new JArray(needs),
                },
                ["controller"] = new JObject
                {
                    ["model"] = new JArray(models.Select(m => m.Model)),
                    ["product_family_name"] = new JArray(models.Select(m => m.Series)),
                    ["cpu"] = new JArray(cpu),
                    ["cpu_over100"] = new JArray(cpu.Select(c => c > 100 ? 1 : 0)),
                    ["number"] = new JArray(models.Select(m => 1)),
                    ["model_disp"] = new JArray(models.Select(m => m.Model)),
                    ["cpu_disp"] = new JArray(cpu.Select(c => (long)Math.Round(c))),
                    ["rec"] = new JArray(cpu.Select(c => c <= 80 ? "yes" : "no")),
                },
                ["cache"] = new JObject
                {
                    ["model"] = new JArray(hybrid.Select(m => m.Model)),
                    ["variable"] = new JArray(hybrid.Select(m => "cache_TB")),
                    ["value"] = new JArray(hybrid.Select(m => Math.Round(needs.Sum() * 0.1, 2))),
                },
                ["wk_hist"] = new JObject
                {
                    ["parameter"] = new JArray(histogram.Select(h => h.p)),
                    ["app"] = new JArray(histogram.Select(h => h.app)),
                    ["bin"] = new JArray(histogram.Select(h => h.bin)),
                    ["value"] = new JArray(histogram.Select(h => h.value)),
                },
            };
        }
    }
}
