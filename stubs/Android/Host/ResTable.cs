// Stand-in of the Android host (Mono.Android / Android.Support) for running the app off-device:
// the app's resources: the generated Resource class (names <-> ids), Resources/values, layout and
// menu files, Assets and AndroidManifest.xml, all read from the folder of the app's assembly.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Android.Host;

internal static class ResTable
{
    internal const string AndroidNs = "http://schemas.android.com/apk/res/android";
    internal static string Dir;
    internal static string Package = "app", VersionName = "1.0", AppLabel;
    internal static int VersionCode = 1;
    static Type _resource;
    static readonly Dictionary<string, Dictionary<string, int>> _ids = new(StringComparer.OrdinalIgnoreCase);
    static readonly Dictionary<int, (string kind, string name)> _names = new Dictionary<int, (string, string)>();
    static readonly Dictionary<string, string> _strings = new();
    static readonly Dictionary<string, string[]> _arrays = new();
    static readonly Dictionary<string, string> _values = new();
    static readonly Dictionary<string, string> _files = new();
    static readonly Dictionary<string, XElement> _xml = new();
    static int _nextDynamic = 0x7f7f0000;

    static readonly Dictionary<string, string> Kinds = new Dictionary<string, string>
    {
        ["Attribute"] = "attr", ["Dimension"] = "dimen", ["Boolean"] = "bool", ["Animation"] = "anim", ["Id"] = "id", ["Layout"] = "layout",
        ["String"] = "string", ["Menu"] = "menu", ["Array"] = "array", ["Styleable"] = "styleable", ["Drawable"] = "drawable",
        ["Color"] = "color", ["Style"] = "style", ["Mipmap"] = "mipmap", ["Integer"] = "integer", ["Xml"] = "xml", ["Raw"] = "raw",
    };

    internal static void Load(Assembly app)
    {
        _ids.Clear(); _names.Clear(); _strings.Clear(); _arrays.Clear(); _values.Clear(); _files.Clear(); _xml.Clear();
        Dir = Path.GetDirectoryName(Path.GetFullPath(app.Location));
        var designer = app.GetCustomAttribute<Android.Runtime.ResourceDesignerAttribute>();
        _resource = designer != null ? app.GetType(designer.FullName) : null;
        _resource ??= AndroidHost.TypesOf(app).FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
        if (_resource == null) AndroidHost.WriteLog("W", "Resources", "no Resource class found in " + app.GetName().Name);
        foreach (var nested in _resource?.GetNestedTypes() ?? new Type[0])
        {
            var kind = Kinds.TryGetValue(nested.Name, out var k) ? k : nested.Name.ToLowerInvariant();
            foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
            {
                int v = (int)f.GetValue(null);
                Table(kind)[f.Name] = v;
                if (kind != "styleable" && !_names.ContainsKey(v)) _names[v] = (kind, f.Name);
            }
        }
        var res = Path.Combine(Dir, "Resources");
        if (Directory.Exists(res))
            foreach (var d in Directory.GetDirectories(res).OrderBy(d => Path.GetFileName(d).Length))
            {
                var kind = Path.GetFileName(d).Split('-')[0].ToLowerInvariant();
                foreach (var f in Directory.GetFiles(d))
                {
                    var key = kind + "/" + Path.GetFileNameWithoutExtension(f).ToLowerInvariant();
                    if (!_files.ContainsKey(key)) _files[key] = f;
                }
                if (Path.GetFileName(d) == "values") foreach (var f in Directory.GetFiles(d, "*.xml")) LoadValues(f);
            }
        else AndroidHost.WriteLog("W", "Resources", "no Resources folder next to the app assembly: " + res);
        LoadManifest(Path.Combine(Dir, "AndroidManifest.xml"));
    }

    static Dictionary<string, int> Table(string kind)
    {
        if (!_ids.TryGetValue(kind, out var t)) _ids[kind] = t = new Dictionary<string, int>(StringComparer.Ordinal);
        return t;
    }

    static void LoadValues(string file)
    {
        XElement root;
        try { root = XDocument.Load(file).Root; } catch (Exception e) { AndroidHost.WriteLog("E", "Resources", file + ": " + e.Message); return; }
        foreach (var e in root.Elements())
        {
            var name = (string)e.Attribute("name");
            if (name == null) continue;
            switch (e.Name.LocalName)
            {
                case "string": _strings[name] = Unescape(e.Value); break;
                case "string-array": case "array": case "integer-array": _arrays[name] = e.Elements("item").Select(i => i.Value.Trim()).ToArray(); break;
                case "color": case "integer": case "bool": case "dimen": case "fraction": _values[e.Name.LocalName + "/" + name] = e.Value.Trim(); break;
                case "item": if ((string)e.Attribute("type") is string t && t != "id") _values[t + "/" + name] = e.Value.Trim(); break;
            }
        }
    }

    static void LoadManifest(string file)
    {
        if (!File.Exists(file)) { AndroidHost.WriteLog("W", "Resources", "no AndroidManifest.xml next to the app assembly"); return; }
        var m = XDocument.Load(file).Root;
        XNamespace a = AndroidNs;
        Package = (string)m.Attribute("package") ?? Package;
        VersionCode = int.TryParse((string)m.Attribute(a + "versionCode"), out var vc) ? vc : VersionCode;
        VersionName = (string)m.Attribute(a + "versionName") ?? VersionName;
        var label = (string)m.Element("application")?.Attribute(a + "label");
        AppLabel = label == null ? null : ResolveText(label);
    }

    // ---- names and ids ----
    internal static int Id(string kind, string name) => _ids.TryGetValue(kind, out var t) && t.TryGetValue(name, out var v) ? v : 0;

    internal static bool IsFramework(int id) => (id >> 24) == 0x01;
    static readonly Dictionary<string, Type> FwKinds = new Dictionary<string, Type>
    {
        ["id"] = typeof(Android.Resource.Id), ["layout"] = typeof(Android.Resource.Layout), ["string"] = typeof(Android.Resource.String),
        ["color"] = typeof(Android.Resource.Color),
    };
    static string Norm(string s) => s.Replace("_", "").Replace(".", "").ToLowerInvariant();
    static int Framework(string kind, string name) =>
        FwKinds.TryGetValue(kind, out var t) && t.GetFields().FirstOrDefault(f => Norm(f.Name) == Norm(name)) is FieldInfo f ? (int)f.GetValue(null) : 0;
    static string FrameworkName(int id) =>
        FwKinds.Values.SelectMany(t => t.GetFields()).Where(f => (int)f.GetValue(null) == id).Select(f => f.Name.ToLowerInvariant()).FirstOrDefault();

    /// <summary>The entry name of any resource id (app or framework "android:..."), or null.</summary>
    internal static string Name(int id) => _names.TryGetValue(id, out var n) ? n.name : IsFramework(id) && FrameworkName(id) is string f ? "android:" + f : null;
    internal static string KindOf(int id) => _names.TryGetValue(id, out var n) ? n.kind : null;
    internal static string IdLabel(int id) => "#" + (Name(id) ?? (id == -1 ? "(no id)" : "0x" + id.ToString("x")));

    /// <summary>An id for a name: the app's Resource.Id, "android:name" for a framework id, or 0.</summary>
    internal static int IdOf(string name)
    {
        if (name == null) return 0;
        if (name.StartsWith("android:")) return Framework("id", name.Substring(8));
        var t = Table("id");
        if (t.TryGetValue(name, out var v)) return v;
        return t.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
    }

    /// <summary>Resolves "@[+][android:]kind/name" (and plain numbers) to a resource id; unknown @+id names get a new id.</summary>
    internal static int ResolveRef(string raw, int def)
    {
        if (string.IsNullOrWhiteSpace(raw)) return def;
        raw = raw.Trim();
        if (int.TryParse(raw, out var n)) return n;
        if (!raw.StartsWith("@")) return def;
        var body = raw.TrimStart('@', '+', '*');
        bool fw = body.StartsWith("android:");
        var slash = body.IndexOf('/');
        if (slash < 0) return def;
        var kind = body.Substring(0, slash); var colon = kind.IndexOf(':'); if (colon >= 0) kind = kind.Substring(colon + 1);
        var name = body.Substring(slash + 1);
        if (fw) { var f = Framework(kind, name); return f != 0 ? f : def; }
        var id = Id(kind, name);
        if (id != 0) return id;
        if (kind == "id" || _files.ContainsKey(kind + "/" + name.ToLowerInvariant()))
        {
            id = _nextDynamic++;
            Table(kind)[name] = id; _names[id] = (kind, name);
            return id;
        }
        AndroidHost.WriteLog("W", "Resources", "unknown resource " + raw);
        return def;
    }

    // ---- values ----
    internal static string ResolveText(string raw)
    {
        if (raw == null) return null;
        if (raw == "@null") return "";
        if (raw.StartsWith("@") && (raw.Contains("string/") || raw.Contains("array/"))) return String(ResolveRef(raw, 0));
        return raw.StartsWith("@") ? raw : Unescape(raw);
    }
    internal static string ResolveValue(string raw)
    {
        for (int i = 0; i < 8 && raw != null && raw.StartsWith("@") && !raw.StartsWith("@android"); i++)
        {
            var body = raw.TrimStart('@', '+');
            if (!_values.TryGetValue(body, out var v)) { if (body.StartsWith("string/")) return String(ResolveRef(raw, 0)); break; }
            raw = v;
        }
        return raw;
    }
    internal static string Value(int id) => Name(id) is string n && KindOf(id) is string k && _values.TryGetValue(k + "/" + n, out var v) ? ResolveValue(v) : null;

    internal static string String(int id)
    {
        if (IsFramework(id))
            return id == Android.Resource.String.Ok ? "OK" : id == Android.Resource.String.Cancel ? "Cancel" : id == Android.Resource.String.Yes ? "Yes"
                : id == Android.Resource.String.No ? "No" : Name(id);
        var name = Name(id);
        if (name != null && _strings.TryGetValue(name, out var s)) return s.StartsWith("@string/") ? String(ResolveRef(s, 0)) : s;
        // Unlike Android's Resources.getString, which throws Resources.NotFoundException for an id
        // with no string value, this logs a warning and returns the entry name, or an empty string
        // when the id has no name.
        AndroidHost.WriteLog("W", "Resources", "no string value for " + (name ?? "0x" + id.ToString("x")));
        return name ?? "";
    }
    internal static string[] StringArray(int id) => Name(id) is string n && _arrays.TryGetValue(n, out var a) ? a.Select(i => ResolveText(i)).ToArray() : null;
    internal static int Color(int id)
    {
        if (id == Android.Resource.Color.Transparent) return 0;
        if (id == Android.Resource.Color.White) return unchecked((int)0xFFFFFFFF);
        if (id == Android.Resource.Color.Black) return unchecked((int)0xFF000000);
        // A color id with no value, or with a value that does not parse, yields 0 (transparent)
        // here, where Android's Resources.getColor throws Resources.NotFoundException.
        return ParseColor(Value(id), 0);
    }

    internal static string Unescape(string s)
    {
        if (s == null) return null;
        bool quoted = s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"';
        s = quoted ? s.Substring(1, s.Length - 2) : Regex.Replace(s.Trim(), "\\s+", " ");
        if (s.IndexOf('\\') < 0) return s;
        var sb = new StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] != '\\' || i == s.Length - 1) { sb.Append(s[i]); continue; }
            char c = s[++i];
            if (c == 'n') sb.Append('\n');
            else if (c == 't') sb.Append('\t');
            else if (c == 'u' && i + 4 < s.Length && int.TryParse(s.Substring(i + 1, 4), NumberStyles.HexNumber, null, out var u)) { sb.Append((char)u); i += 4; }
            else sb.Append(c);
        }
        return sb.ToString();
    }

    /// <summary>Java's String.format for %s/%d/%n$s and friends.</summary>
    internal static string FormatJava(string fmt, object[] args)
    {
        int seq = 0;
        // Flags, width and precision are matched but ignored, and every conversion letter is
        // printed with Convert.ToString in the invariant culture. So "%.2f" of 3.14159 gives
        // "3.14159" where Java gives "3.14", and "%x" of 255 gives "255" where Java gives "ff".
        return Regex.Replace(fmt ?? "", "%(?:(\\d+)\\$)?[-#+ 0,(]*\\d*(?:\\.\\d+)?([a-zA-Z%])", m =>
        {
            if (m.Groups[2].Value == "%") return "%";
            if (m.Groups[2].Value == "n") return "\n";
            int i = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : seq++;
            return i < args.Length ? Convert.ToString(args[i], CultureInfo.InvariantCulture) : m.Value;
        });
    }

    internal static int ParseInt(string s, int def) =>
        s == null ? def : s.StartsWith("0x") && int.TryParse(s.Substring(2), NumberStyles.HexNumber, null, out var h) ? h : int.TryParse(s, out var v) ? v : def;
    internal static int ParseColor(string s, int def)
    {
        s = ResolveValue(s?.Trim());
        if (s == null || !s.StartsWith("#")) return def;
        var h = s.Substring(1);
        if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
        if (h.Length == 6) h = "FF" + h;
        return h.Length == 8 && uint.TryParse(h, NumberStyles.HexNumber, null, out var v) ? unchecked((int)v) : def;
    }

    static readonly Dictionary<string, int> InputTypeNames = new()
    {
        ["none"] = 0, ["text"] = 1, ["textCapWords"] = 0x2001, ["textMultiLine"] = 0x20001, ["textEmailAddress"] = 0x21, ["textPersonName"] = 0x61,
        ["textPostalAddress"] = 0x71, ["textPassword"] = 0x81, ["number"] = 2, ["numberDecimal"] = 0x2002, ["numberPassword"] = 0x12, ["phone"] = 3, ["date"] = 0x14,
    };
    internal static Android.Text.InputTypes ParseInputType(string s) =>
        (Android.Text.InputTypes)s.Split('|').Select(p => InputTypeNames.TryGetValue(p.Trim(), out var v) ? v : 0).Aggregate(0, (a, b) => a | b);

    /// <summary>The attribute names of a styleable array's entries, from the Styleable index fields or the Attribute names.</summary>
    internal static string[] StyleableAttributeNames(int[] attrs)
    {
        var names = new string[attrs?.Length ?? 0];
        var styleable = _resource?.GetNestedType("Styleable");
        var field = styleable?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(f => ReferenceEquals(f.GetValue(null), attrs));
        if (field != null)
            foreach (var f in styleable.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int) && f.Name.StartsWith(field.Name + "_")))
            {
                int i = (int)f.GetValue(null);
                if (i >= 0 && i < names.Length) names[i] = f.Name.Substring(field.Name.Length + 1);
            }
        for (int i = 0; i < names.Length; i++) if (names[i] == null && _names.TryGetValue(attrs[i], out var n)) names[i] = n.name;
        return names;
    }

    // ---- files ----
    internal static XElement Xml(string kind, int id) => Name(id) is string n && !IsFramework(id) ? XmlByName(kind, n) : null;
    internal static XElement XmlByName(string kind, string name)
    {
        var key = kind + "/" + name.ToLowerInvariant();
        if (_xml.TryGetValue(key, out var x)) return x;
        if (!_files.TryGetValue(key, out var path)) return null;
        return _xml[key] = XDocument.Load(path).Root;
    }
    internal static string AssetPath(string name)
    {
        var dir = Path.Combine(Dir ?? "", "Assets");
        var p = Path.Combine(dir, name);
        if (File.Exists(p)) return p;
        return Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories)
            .FirstOrDefault(f => string.Equals(Path.GetRelativePath(dir, f), name, StringComparison.OrdinalIgnoreCase)) : null;
    }
}

/// <summary>The attributes of one layout XML element, handed to view constructors as their IAttributeSet.</summary>
internal sealed class XmlAttributeSet : Java.Lang.Object, Android.Util.IAttributeSet
{
    readonly List<(string ns, string name, string value)> _a = new List<(string, string, string)>();
    internal XmlAttributeSet(XElement e)
    {
        foreach (var a in e.Attributes()) if (!a.IsNamespaceDeclaration) _a.Add((a.Name.NamespaceName, a.Name.LocalName, a.Value));
    }
    /// <summary>An android: attribute (or one without namespace).</summary>
    internal string Get(string name) => _a.FirstOrDefault(a => a.name == name && a.ns == ResTable.AndroidNs).value ?? _a.FirstOrDefault(a => a.name == name && a.ns == "").value;
    /// <summary>An app (custom) attribute, whatever its prefix; android: as a fallback.</summary>
    internal string GetCustom(string name) => _a.FirstOrDefault(a => a.name == name && a.ns != ResTable.AndroidNs && a.ns != "").value ?? _a.FirstOrDefault(a => a.name == name).value;
}
