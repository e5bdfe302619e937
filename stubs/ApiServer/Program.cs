// Stand-in for the web APIs that the Api connectors call (not the real services): Monitor G5 (login, /api/v1 queries),
// the Infor ION API (token, M3 MI calls v1 XML / v2 JSON) and plain HTTP, served on 127.0.0.1 from the files of a folder.
// Usage: ApiServer.exe http://127.0.0.1:<port>/ <folder>
// <folder>/accounts.txt holds the accepted "user:password" lines; any other request path names a file under <folder>
// (Monitor entities: <path>.json holding a JSON array; M3 transactions: <path>.json (v2) or <path>.xml (v1)).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
    public class Program
    {
        private readonly string _folder;
        private readonly ConcurrentDictionary<string, string> _sessions = new ConcurrentDictionary<string, string>();
        private readonly HttpListener _listener = new HttpListener();

        public Program(string prefix, string folder)
        {
            _folder = folder;
            _listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            var server = new Program(args[0], args[1]);
            server.Start();
            Console.WriteLine("ApiServer listening on " + args[0] + " serving " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = _listener.GetContext(); } catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => _listener.Close();

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            int status;
            string body;
            try
            {
                var form = request.HasEntityBody ? new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd() : "";
                (status, body) = Answer(request, form);
            }
            catch (Exception e)
            {
                (status, body) = (500, e.Message);
            }
            Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status}");
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = body.StartsWith("<") ? "application/xml" : "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private (int, string) Answer(HttpListenerRequest request, string requestBody)
        {
            var path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
            var auth = request.Headers["Authorization"];

            // Monitor G5: POST {lang}/{company}/login with the user as JSON; the session id goes in the answer.
            if (path.EndsWith("/login", StringComparison.OrdinalIgnoreCase))
            {
                var login = JObject.Parse(requestBody);
                if (!IsAccount((string)login["Username"], (string)login["Password"])) return (401, "{\"Message\":\"Invalid username or password\"}");
                var session = NewKey("session");
                return (200, JsonConvert.SerializeObject(new { SessionId = session, ActiveSessions = new[] { new { SessionIdentifier = session, Created = DateTimeOffset.Now } } }));
            }

            // Monitor G5: POST {lang}/{company}/api/v1/{module}/{entity} with $filter/$select/$top/$skip as a form.
            var apiV1 = path.IndexOf("/api/v1/", StringComparison.OrdinalIgnoreCase);
            if (apiV1 >= 0)
            {
                if (!_sessions.ContainsKey(request.Headers["X-Monitor-SessionId"] ?? "")) return (401, "{\"Message\":\"Session is not valid\"}");
                var file = Path.Combine(_folder, path + ".json");
                // An entity without a file has no rows.
                if (!File.Exists(file)) return (200, "[]");
                return (200, Query(JArray.Parse(File.ReadAllText(file)), HttpUtility.ParseQueryString(requestBody)).ToString());
            }

            // ION API token: the OAuth2 password grant, the client credentials (if any) as basic auth.
            var grant = HttpUtility.ParseQueryString(requestBody);
            if (grant["grant_type"] == "password")
            {
                if (!IsAccount(grant["username"], grant["password"]) || (auth != null && !IsBasicAccount(auth))) return (401, "{\"error\":\"invalid_grant\"}");
                return (200, JsonConvert.SerializeObject(new { access_token = NewKey("token"), token_type = "Bearer", expires_in = 3600 }));
            }

            // Any other call with basic auth must name an account.
            if (auth != null && auth.StartsWith("Basic ") && !IsBasicAccount(auth)) return (401, "{\"error\":\"unauthorized\"}");

            // M3 MI: .../execute/{program}/{transaction}[;matrix params]?F_xxxx=..&T_xxxx=..
            if (path.IndexOf("/execute/", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                if (auth == null || auth.StartsWith("Bearer ") && !_sessions.ContainsKey(auth.Substring(7))) return (401, "{\"error\":\"invalid_token\"}");
                var filePath = Path.Combine(_folder, path.Split(';')[0]);
                var query = HttpUtility.ParseQueryString(request.Url.Query);
                if (File.Exists(filePath + ".json")) return (200, FilterRecords(JObject.Parse(File.ReadAllText(filePath + ".json")), query).ToString());
                if (File.Exists(filePath + ".xml")) return (200, FilterRecords(XDocument.Load(filePath + ".xml"), query).ToString());
                return (404, "{\"error\":\"no such transaction\"}");
            }

            // Plain HTTP: the file at the path.
            var plain = Path.Combine(_folder, path);
            return File.Exists(plain) ? (200, File.ReadAllText(plain)) : (404, "");
        }

        private string NewKey(string kind)
        {
            var key = Guid.NewGuid().ToString("N");
            _sessions[key] = kind;
            return key;
        }

        private bool IsAccount(string user, string password)
        {
            var accounts = Path.Combine(_folder, "accounts.txt");
            return File.Exists(accounts) && File.ReadAllLines(accounts).Contains(user + ":" + password);
        }

        private bool IsBasicAccount(string authorization)
        {
            var pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6))).Split(new[] { ':' }, 2);
            return pair.Length == 2 && IsAccount(pair[0], pair[1]);
        }

        /// <summary>
        /// Monitor's query: the items that pass $filter (clauses joined by AND: "contains(Field,a,b)", "Field eq|ge|le|gt|lt value"),
        /// then $skip and $top, and only the $select fields when given.
        /// </summary>
        public static JArray Query(JArray items, System.Collections.Specialized.NameValueCollection form)
        {
            var clauses = (form["$filter"] ?? "").Split(new[] { " AND ", " and " }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).Where(c => c.Length > 0).ToArray();
            var select = form["$select"]?.Split(',');
            var result = items.OfType<JObject>()
                              .Where(item => clauses.All(c => Matches(item, c)))
                              .Skip(int.Parse(form["$skip"] ?? "0"))
                              .Take(int.Parse(form["$top"] ?? int.MaxValue.ToString()))
                              .Select(item => select == null ? item : new JObject(item.Properties().Where(p => select.Contains(p.Name))));
            return new JArray(result);
        }

        private static bool Matches(JObject item, string clause)
        {
            var contains = Regex.Match(clause, @"^contains\((\w+),(.*)\)$", RegexOptions.IgnoreCase);
            if (contains.Success)
            {
                return contains.Groups[2].Value.Split(',').Contains((string)item[contains.Groups[1].Value]);
            }
            var comparison = Regex.Match(clause, @"^(\w+)\s+(eq|ge|le|gt|lt)\s+(.+)$", RegexOptions.IgnoreCase);
            if (!comparison.Success) throw new NotSupportedException("Filter clause not understood: " + clause);
            var compared = Compare((string)item[comparison.Groups[1].Value], comparison.Groups[3].Value.Trim());
            switch (comparison.Groups[2].Value.ToLowerInvariant())
            {
                case "eq": return compared == 0;
                case "ge": return compared >= 0;
                case "le": return compared <= 0;
                case "gt": return compared > 0;
                default: return compared < 0;
            }
        }

        /// <summary>Numbers compare as numbers, anything else as text.</summary>
        private static int Compare(string value, string bound)
        {
            if (value == null) return -1;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var a) && decimal.TryParse(bound, NumberStyles.Number, CultureInfo.InvariantCulture, out var b)
                       ? a.CompareTo(b)
                       : string.CompareOrdinal(value, bound);
        }

        /// <summary>
        /// M3 list filters: F_xxxx and T_xxxx bound the record field whose name ends in xxxx (e.g. F_CINO on ESCINO).
        /// </summary>
        private static bool InBounds(Func<string, string> field, System.Collections.Specialized.NameValueCollection query)
        {
            foreach (var key in query.AllKeys.Where(k => k != null && (k.StartsWith("F_") || k.StartsWith("T_"))))
            {
                var value = field(key.Substring(2));
                if (value == null) continue;
                var compared = Compare(value, query[key]);
                if (key.StartsWith("F_") ? compared < 0 : compared > 0) return false;
            }
            return true;
        }

        private static JObject FilterRecords(JObject answer, System.Collections.Specialized.NameValueCollection query)
        {
            foreach (var result in answer["results"]?.OfType<JObject>() ?? Enumerable.Empty<JObject>())
            {
                var records = result["records"]?.OfType<JObject>().Where(r => InBounds(s => (string)r.Properties().FirstOrDefault(p => p.Name.EndsWith(s))?.Value, query)).ToList();
                if (records != null) result["records"] = new JArray(records);
            }
            return answer;
        }

        private static XDocument FilterRecords(XDocument answer, System.Collections.Specialized.NameValueCollection query)
        {
            XNamespace mi = "http://lawson.com/m3/miaccess";
            foreach (var record in answer.Descendants(mi + "MIRecord").ToList())
            {
                string Field(string suffix) => record.Elements(mi + "NameValue").FirstOrDefault(nv => ((string)nv.Element(mi + "Name") ?? "").EndsWith(suffix))?.Element(mi + "Value")?.Value;
                if (!InBounds(Field, query)) record.Remove();
            }
            return answer;
        }
    }
}
