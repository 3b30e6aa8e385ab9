// Stand-in of the pharmacy web service for local runs: a small HTTP server on 127.0.0.1 that computes
// each answer from the request and the JSON files in its data folder (read anew on every request).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Backend;

public class ReceivedRequest
{
    public string Method { get; set; }
    public string Path { get; set; } // path + query as sent, e.g. "//push_subscriber" or "/fill_request/?"
    public string Body { get; set; }
    public string ContentType { get; set; }
    public override string ToString() => Method + " " + Path + " " + Body;
}

public class BackendServer : IDisposable
{
    static readonly string[] Transactional = { "NobackendPharmacy", "SpeedscriptPharmacy", "VoicetechPharmacy", "VipPharmacy", "NewtechPharmacy", "MevesiPharmacy" };
    static readonly string[] ProfileBased = { "CernerPharmacy", "NewtechPharmacy", "MevesiPharmacy", "Qs1Pharmacy", "KeycentrixPharmacy", "Voicetechv2Pharmacy" };
    static readonly string[] Loc = { "locationid", "location", "pharmacy", "pharmacyid", "selectedlocationid" }, First = { "firstname", "first" }, Last = { "lastname", "last" };
    // required fields of the plain posts: name in the 422 reply -> accepted key spellings (lower case, letters and digits only)
    static readonly Dictionary<string, Dictionary<string, string[]>> Required = new()
    {
        ["new_patients"] = new() { ["location_id"] = Loc, ["first_name"] = First, ["last_name"] = Last,
            ["date_of_birth"] = new[] { "dob", "dateofbirth", "dateofbirthstring", "birthdate" }, ["phone"] = new[] { "phone", "phonenumber" } },
        ["prescription_transfers"] = new() { ["location_id"] = Loc, ["first_name"] = First, ["last_name"] = Last,
            ["previous_pharmacy_name"] = new[] { "prevpharmacyname", "previouspharmacyname", "prevpharmacy", "previouspharmacy", "pharmacyname" },
            ["medication_name"] = new[] { "medicationname", "medication", "drugname", "drug" } },
        ["pharmacist_questions"] = new() { ["pharmacy"] = Loc, ["first_name"] = First, ["last_name"] = Last,
            ["patient_email"] = new[] { "patientemail", "email" }, ["question"] = new[] { "question" } },
    };

    readonly string _dataDir;
    HttpListener _listener;

    public BackendServer(string dataDir, int port = 0) { _dataDir = Path.GetFullPath(dataDir); Port = port; }

    public int Port { get; private set; }
    public string BaseUrl => "http://127.0.0.1:" + Port + "/";
    public string DataDir => _dataDir;
    public List<ReceivedRequest> Received { get; } = new();
    public Dictionary<string, string> DeviceIds { get; } = new();         // uuid -> last PUT body
    public Dictionary<string, string> PushSubscriptions { get; } = new(); // token -> POST body
    public List<ReceivedRequest> Accepted { get; } = new();                     // the 202 posts
    public TextWriter Log { get; set; } = Console.Out; // one line per request served; null = quiet

    /// <summary>The project's data folder when run from its build output, else data/ next to the assembly.</summary>
    public static string DefaultDataDir()
    {
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "Backend.csproj"))) return Path.Combine(d.FullName, "data");
        return Path.Combine(AppContext.BaseDirectory, "data");
    }

    public void Start()
    {
        for (int attempt = 0; ; attempt++)
        {
            int port = Port;
            if (port == 0) { var t = new TcpListener(IPAddress.Loopback, 0); t.Start(); port = ((IPEndPoint)t.LocalEndpoint).Port; t.Stop(); }
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + port + "/");
            try { l.Start(); } catch (HttpListenerException) when (Port == 0 && attempt < 10) { l.Close(); continue; }
            _listener = l; Port = port; break;
        }
        Task.Run(async () =>
        {
            while (_listener is HttpListener l && l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await l.GetContextAsync(); } catch { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        });
    }

    public void Dispose()
    {
        var l = _listener; _listener = null;
        try { l?.Stop(); l?.Close(); } catch { }
    }

    void Serve(HttpListenerContext ctx)
    {
        var q = ctx.Request;
        string body;
        using (var r = new StreamReader(q.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
        var req = new ReceivedRequest { Method = q.HttpMethod, Path = q.RawUrl, Body = body, ContentType = q.ContentType };
        lock (Received) Received.Add(req);
        (int status, string text, string type) a;
        try { a = Handle(req); } catch (Exception e) { a = Txt(500, e.GetType().Name + ": " + e.Message); }
        var log = Log;
        if (log != null) lock (log) log.WriteLine("{0:HH:mm:ss} {1} {2}{3} -> {4} {5}", DateTime.Now, req.Method, req.Path,
            body.Length > 0 ? " body=" + body : "", a.status, a.text.Length > 300 ? a.text.Substring(0, 300) + "..." : a.text);
        try
        {
            var bytes = Encoding.UTF8.GetBytes(a.text);
            ctx.Response.StatusCode = a.status;
            ctx.Response.ContentType = a.type + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
        catch { }
    }

    static (int, string, string) Txt(int status, string text) => (status, text, "text/plain");
    static (int, string, string) Json(int status, JToken j) => (status, j.ToString(Formatting.None), "application/json");

    (int, string, string) Handle(ReceivedRequest req)
    {
        string raw = req.Path ?? "/", query = "";
        int qi = raw.IndexOf('?');
        if (qi >= 0) { query = raw.Substring(qi + 1); raw = raw.Substring(0, qi); }
        var seg = raw.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(s => Form.Decode(s, false)).ToArray();
        string path = string.Join("/", seg), m = req.Method.ToUpperInvariant();
        var company = ReadJson("company.json");
        string name = (string)company["name"];
        bool named = seg.Length > 1 && seg[0] == "companies" && Same(seg[1], name);

        if (m == "GET" && path == "companies/version.json")
        {
            var asked = Form.Parse(query).Get("company");
            return Same(asked, name) ? Json(200, new JObject { ["id"] = company["id"], ["version"] = company["version"] }) : Txt(404, "unknown company " + asked);
        }
        if (m == "GET" && seg.Length == 3 && seg[0] == "companies" && seg[2] == "detail.json")
        {
            if (seg[1] != (string)company["id"]) return Txt(404, "unknown company id " + seg[1]);
            foreach (var p in company.Properties().Where(p => p.Name.StartsWith("_")).ToList()) p.Remove();
            return Json(200, company);
        }
        if (m == "GET" && seg.Length == 3 && seg[2] == "messages.json")
        {
            if (!named) return Txt(404, "unknown company " + seg[1]);
            var since = Form.Parse(query, plusIsSpace: false).Get("sentsince");
            var from = DateTime.MinValue;
            if (!string.IsNullOrEmpty(since) && !DateTime.TryParse(since, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out from))
                return Txt(400, "bad sent_since " + since);
            Func<JObject, DateTime> sent = o => DateTime.Parse((string)o["send_date"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
            return Json(200, new JArray(((JArray)ReadJson("messages.json")["messages"]).OfType<JObject>().Where(o => sent(o) > from).OrderBy(sent)));
        }
        if (m == "PUT" && seg.Length == 4 && seg[2] == "device_ids")
        {
            if (!named) return Txt(404, "unknown company " + seg[1]);
            lock (DeviceIds) DeviceIds[seg[3]] = req.Body;
            return Json(200, new JObject { ["uuid"] = seg[3], ["status"] = "saved" });
        }
        if (path == "push_subscriber" && (m == "POST" || m == "DELETE"))
        {
            var token = Form.Parse(req.Body).Get("subscriptiontoken") ?? "";
            bool had;
            lock (PushSubscriptions)
            {
                had = PushSubscriptions.ContainsKey(token);
                if (m == "POST") PushSubscriptions[token] = req.Body; else PushSubscriptions.Remove(token);
            }
            return Json(200, new JObject { ["subscription_token"] = token, [m == "POST" ? "subscribed" : "removed"] = m == "POST" || had });
        }
        if (m == "POST" && Required.TryGetValue(path, out var required))
        {
            var f = Form.Parse(req.Body);
            var missing = required.Where(kv => string.IsNullOrWhiteSpace(f.Get(kv.Value))).Select(kv => new JProperty(kv.Key, new JArray("can't be blank"))).ToList();
            if (missing.Count > 0) return Json(422, new JObject { ["errors"] = new JObject(missing) });
            int id;
            lock (Accepted) { Accepted.Add(req); id = Accepted.Count; }
            return Json(202, new JObject { ["status"] = "accepted", ["id"] = id });
        }
        if (path == "request_profile" && (m == "POST" || m == "GET")) return ProfileLookup(Form.Parse(req.Body, query), company);
        if (path == "fill_request" && m == "POST") return FillRequest(Form.Parse(req.Body, query), company);
        return Txt(404, "no such resource: " + req.Method + " " + req.Path);
    }

    (int, string, string) ProfileLookup(Form f, JObject company)
    {
        var loc = f.Get("locationid");
        var pharmacy = FindPharmacy(company, loc);
        if (!string.IsNullOrEmpty(loc) && pharmacy == null) return Txt(422, "unknown location_id " + loc);
        if (pharmacy != null && !ProfileBased.Contains((string)pharmacy["type"])) return Txt(422, "location " + loc + " (" + pharmacy["type"] + ") has no profile lookup");

        string last = f.Get(Last), first = f.Get(First), rx = f.Get("rxnumber", "rxno"), code = f.Get("patientauthcode", "authcode"), dobText = f.Get("dob", "dateofbirth");
        var dob = ParseDate(dobText);
        var byName = Patients().Where(p => Same((string)p["last_name"], last)).ToList();
        if (byName.Count == 0) return Json(200, new JObject { ["confirmed"] = "false", ["auth_code_success"] = "false", ["profile"] = "nil" });

        Func<JObject, bool> hasRx = p => !string.IsNullOrWhiteSpace(rx) && Rxs(p).Any(r => SameRx((string)r["rx_number"], rx));
        Func<JObject, bool> dobOk = p => dob.HasValue && ParseDate((string)p["dob"]) == dob;
        var patient = byName.OrderByDescending(p => (hasRx(p) ? 2 : 0) + (dobOk(p) ? 1 : 0)).First();
        bool confirmed = (hasRx(patient) || dobOk(patient))
            && (string.IsNullOrWhiteSpace(first) || Same((string)patient["first_name"], first))
            && (string.IsNullOrWhiteSpace(dobText) || dobOk(patient))
            && (string.IsNullOrWhiteSpace(rx) || hasRx(patient));
        bool authOk = string.IsNullOrWhiteSpace(code) || (string)patient["auth_code"] == code;
        var profile = new JObject { ["prescriptions"] = new JArray() };
        if (confirmed && authOk)
        {
            profile["prescriptions"] = new JArray(Rxs(patient));
            if (patient["patient_record_number"] != null) profile["optional"] = new JObject { ["patient_record_number"] = patient["patient_record_number"] };
        }
        return Json(200, new JObject { ["confirmed"] = confirmed ? "true" : "false", ["auth_code_success"] = authOk ? "true" : "false", ["profile"] = profile });
    }

    (int, string, string) FillRequest(Form f, JObject company)
    {
        var loc = f.Get("locationid");
        var pharmacy = FindPharmacy(company, loc);
        if (pharmacy == null) return Txt(422, "unknown location_id " + loc);
        var rxs = f.All("refills", "rxnumber").Select(r => r.Trim()).Where(r => r.Length > 0).ToList();
        if (Transactional.Contains((string)pharmacy["type"])) return Txt(200, rxs.Count > 0 ? "success" : "error: no prescriptions in the request");
        if (rxs.Count == 0) return Txt(422, "no prescriptions in the request");

        var last = f.Get(Last);
        var onFile = Patients().Where(p => string.IsNullOrWhiteSpace(last) || Same((string)p["last_name"], last)).SelectMany(Rxs).ToList();
        var results = new JArray();
        foreach (var rx in rxs)
        {
            var hit = onFile.FirstOrDefault(r => SameRx((string)r["rx_number"], rx));
            int left = 0;
            if (hit != null) int.TryParse((string)hit["refills_rem"], out left);
            // codes from SubmissionResult.CodeList: R = submitted, NR = no refills left, N = cannot be refilled
            string c = hit == null ? "N" : left > 0 ? "R" : "NR";
            // a Telnevia pharmacy answers in its own TELNEVIA:: codes
            string code = (string)pharmacy["type"] != "TelneviaPharmacy" ? c
                : "TELNEVIA::" + (c == "R" ? "REFILL_AVAILABLE" : c == "NR" ? "SCRIPT_NO_REFILLS" : "NOT_ELIGIBLE");
            results.Add(new JObject
            {
                ["RxNo"] = rx, ["Code"] = code,
                ["Desc"] = c == "R" ? "Rx Submitted" : c == "NR" ? "No Refills Left" : "Rx cannot be refilled",
                ["Message"] = hit == null ? "Rx " + rx + " is not on file" + (string.IsNullOrWhiteSpace(last) ? "" : " for " + last)
                    : hit["name"] + (left > 0 ? ": refill requested at " + pharmacy["display_name"] + ", " + (left - 1) + " refills left after it" : ": no refills left, please call your doctor"),
            });
        }
        return Json(200, new JObject { ["RXRefill"] = results });
    }

    JObject ReadJson(string file)
    {
        for (int i = 0; ; i++)
            try { return JObject.Parse(File.ReadAllText(Path.Combine(_dataDir, file))); }
            catch (IOException) when (i < 5) { Thread.Sleep(50); } // a test may be writing it
    }

    List<JObject> Patients() => ((JArray)ReadJson("patients.json")["patients"]).OfType<JObject>().ToList();
    static IEnumerable<JObject> Rxs(JObject p) => (p["prescriptions"] as JArray ?? new JArray()).OfType<JObject>();
    static JObject FindPharmacy(JObject company, string loc)
    {
        return string.IsNullOrWhiteSpace(loc) ? null : ((JArray)company["pharmacies"]).OfType<JObject>().FirstOrDefault(p => (string)p["location_id"] == loc);
    }

    static string Norm(string s) { return string.Join(" ", (s ?? "").ToLowerInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)); }
    static bool Same(string a, string b) => a != null && b != null && Norm(a) == Norm(b);
    static bool SameRx(string a, string b) => a != null && b != null && a.Trim().TrimStart('0') == b.Trim().TrimStart('0');
    static DateTime? ParseDate(string s)
    {
        DateTime d;
        if (string.IsNullOrWhiteSpace(s)) return null;
        if (DateTime.TryParseExact(s.Trim(), new[] { "yyyy-MM-dd", "MM/dd/yyyy", "M/d/yyyy", "yyyy-MM-ddTHH:mm:ss" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)
            || DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d.Date;
        return null;
    }
}

/// <summary>Lenient reading of a request body (raw &amp;-joined pairs, form-encoded, or JSON) plus the query.</summary>
class Form
{
    readonly List<KeyValuePair<string, string>> _pairs = new();

    public static Form Parse(string body, string query = null, bool plusIsSpace = true)
    {
        var f = new Form();
        foreach (var part in new[] { query, body })
        {
            var t = (part ?? "").Trim();
            if (t.Length == 0) continue;
            if (t.StartsWith("{")) try { f.Flatten(JToken.Parse(t), ""); continue; } catch (JsonException) { }
            foreach (var piece in t.Split('&'))
            {
                int eq = piece.IndexOf('=');
                if (eq >= 0) f.Add(Decode(piece.Substring(0, eq), plusIsSpace), Decode(piece.Substring(eq + 1), plusIsSpace));
                else if (piece.Length > 0 && f._pairs.Count > 0) // a raw '&' inside a value (an unescaped company name): glue it back
                {
                    var prev = f._pairs[f._pairs.Count - 1];
                    f._pairs[f._pairs.Count - 1] = new KeyValuePair<string, string>(prev.Key, prev.Value + "&" + Decode(piece, plusIsSpace));
                }
            }
        }
        return f;
    }

    void Add(string k, string v) { _pairs.Add(new KeyValuePair<string, string>(k, v)); }

    void Flatten(JToken t, string key) // nested objects by their leaf keys; "$type"-like keys ignored; Cerner refills -> refills[]
    {
        if (t is JObject o) foreach (var p in o.Properties().Where(p => !p.Name.StartsWith("$"))) Flatten(p.Value, p.Name);
        else if (t is JArray a) foreach (var item in a) { if (key == "refills" && item is JObject r && r["rx_number"] != null) Add("refills[]", (string)r["rx_number"]); else Flatten(item, key + "[]"); }
        else if (t.Type != JTokenType.Null) Add(key, t.Type == JTokenType.Date ? ((DateTime)t).ToString("s") : t.ToString());
    }

    public static string Decode(string s, bool plusIsSpace)
    {
        if (plusIsSpace) s = s.Replace('+', ' ');
        try { return Uri.UnescapeDataString(s); } catch { return s; }
    }

    // "pharmacist_question[first_name]" -> "firstname", "refills[]" -> "refills", "dateOfBirth" -> "dateofbirth"
    static string Key(string k)
    {
        int lb = k.LastIndexOf('[');
        if (lb >= 0 && k.EndsWith("]")) k = k.Length - lb > 2 ? k.Substring(lb + 1, k.Length - lb - 2) : k.Substring(0, lb);
        return new string(k.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    public IEnumerable<string> All(params string[] names) => _pairs.Where(p => names.Contains(Key(p.Key))).Select(p => p.Value);
    public string Get(params string[] names) => All(names).FirstOrDefault(v => !string.IsNullOrWhiteSpace(v))?.Trim() ?? All(names).FirstOrDefault();
}
