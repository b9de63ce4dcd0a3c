// Stand-in for the telemetry portal that the StoreServ module imports installed arrays from.
// It listens on 127.0.0.1 only and answers the calls the module's client makes: sign in and out
// (a session cookie), the signed-in user, the list of systems (filters "f", paging by start and
// count) and each system's node pairs and disks. Program.cs starts it as its own process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace InfosightPortal
{
    public sealed class InfosightPortal : IDisposable
    {
        const string Cookie = "session";
        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, string> _users = new Dictionary<string, string>();
        readonly List<JObject> _systems = new List<JObject>();
        readonly Dictionary<string, JArray> _lists = new Dictionary<string, JArray>();
        readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();

        /// <summary>
        /// Starts the portal on a free port of this machine for one user.
        /// </summary>
        public InfosightPortal(string userName, string password) : this(null) => AddUser(userName, password);

        /// <summary>
        /// Starts the portal at baseUrl, or on a free port of this machine when it is null.
        /// </summary>
        public InfosightPortal(string baseUrl)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = baseUrl ?? $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        public void AddUser(string userName, string password) => _users[userName] = password;

        /// <summary>
        /// Adds a system; its nodePairs.membersUri and disks.membersUri are set to this portal's
        /// lists of the given node pairs and disks.
        /// </summary>
        public void AddSystem(JObject system, JArray nodePairs, JArray disks)
        {
            var id = "api/storeserv/systems/" + _systems.Count;
            _lists[id + "/nodepairs"] = nodePairs;
            _lists[id + "/disks"] = disks;
            ((JObject)(system["nodePairs"] ?? (system["nodePairs"] = new JObject())))["membersUri"] = id + "/nodepairs";
            ((JObject)(system["disks"] ?? (system["disks"] = new JObject())))["membersUri"] = id + "/disks";
            lock (_systems) _systems.Add(system);
        }

        public void Dispose() => _listener.Close();

        void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(context.Request, context.Response); }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        void Answer(HttpListenerRequest request, HttpListenerResponse response)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            var session = request.Cookies[Cookie]?.Value;
            string userName = null;
            var signedIn = session != null && _sessions.TryGetValue(session, out userName);
            if (path == "auth/authenticate" && request.HttpMethod == "POST")
            {
                var form = new StreamReader(request.InputStream).ReadToEnd().Split('&').Select(p => p.Split('=')).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => WebUtility.UrlDecode(p.Length > 1 ? p[1] : ""));
                if (!form.TryGetValue("username", out var user) || !_users.TryGetValue(user, out var known) || !form.TryGetValue("password", out var password) || password != known)
                {
                    response.StatusCode = 401;
                    return;
                }
                session = Guid.NewGuid().ToString("N");
                _sessions.Add(session, user);
                response.Headers.Add("Set-Cookie", $"{Cookie}={session}; Path=/");
                Write(response, User(user));
            }
            else if (path == "auth/authenticate" && request.HttpMethod == "DELETE")
                _sessions.Remove(session ?? "");
            else if (!signedIn)
                response.StatusCode = 401;
            else if (path == "auth/authenticate" || path == "auth/user")
                Write(response, User(userName));
            else if (path == "api/storeserv/systems")
                Write(response, Systems(request.QueryString));
            else if (_lists.TryGetValue(path, out var list))
                Write(response, new JObject { ["total"] = list.Count, ["count"] = list.Count, ["members"] = list });
            else
                response.StatusCode = 404;
        }

        JObject User(string userName) => new JObject { ["userName"] = userName, ["expires"] = DateTime.UtcNow.AddHours(1) };

        /// <summary>
        /// Every "f" must match: "field:value" compares the value at the dotted field path; a
        /// parenthesised, space-separated list matches when any of its terms does.
        /// </summary>
        JObject Systems(System.Collections.Specialized.NameValueCollection query)
        {
            var filters = query.GetValues("f") ?? new string[0];
            List<JObject> matches;
            lock (_systems) matches = _systems.Where(s => filters.All(f => f.Trim('(', ')').Split(' ').Any(t => Matches(s, t)))).ToList();
            int.TryParse(query["start"], out var start);
            var count = int.TryParse(query["count"], out var c) ? c : 10;
            var page = matches.Skip(start).Take(count).ToList();
            string Page(int from) => $"api/storeserv/systems?{string.Join("&", filters.Select(f => "f=" + Uri.EscapeDataString(f)))}&start={from}&count={count}";
            return new JObject
            {
                ["total"] = matches.Count,
                ["count"] = page.Count,
                ["members"] = new JArray(page),
                ["nextPageUri"] = start + count < matches.Count ? Page(start + count) : null,
                ["prevPageUri"] = start > 0 ? Page(Math.Max(0, start - count)) : null,
            };
        }

        static bool Matches(JObject system, string term)
        {
            var i = term.IndexOf(':');
            return i > 0 && string.Equals((string)system.SelectToken(term.Substring(0, i)), term.Substring(i + 1), StringComparison.OrdinalIgnoreCase);
        }

        static void Write(HttpListenerResponse response, JObject body)
        {
            var bytes = Encoding.UTF8.GetBytes(body.ToString());
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
