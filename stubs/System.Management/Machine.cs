// Stand-in for System.Management (WMI) on non-Windows hosts, reading the machine files in $SCANWIN_WMI_MACHINES
// (stubs/README.md). This file: one machine file (logon, namespaces, class tables, registry, files, admin share).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Text.RegularExpressions;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace System.Management
{
    internal sealed class Machine
    {
        #region Fields
        internal static readonly StringComparer Ignore = StringComparer.OrdinalIgnoreCase;
        internal static readonly string[] Hives = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS", "", "HKEY_CURRENT_CONFIG" };
        private static readonly string[] HiveAbbreviations = { "HKCR", "HKCU", "HKLM", "HKU", "", "HKCC" };
        private static readonly Dictionary<string, Machine> Loaded = new Dictionary<string, Machine>();

        private string username;
        private string password;
        private DateTime fileTime;
        private readonly Dictionary<string, Dictionary<string, List<Row>>> classes = new Dictionary<string, Dictionary<string, List<Row>>>(Ignore);
        private readonly Dictionary<string, RegKey> registry = new Dictionary<string, RegKey>(Ignore);
        private readonly Dictionary<string, (byte[] Contents, Row Metadata, HashSet<string> Published)> files =
            new Dictionary<string, (byte[] Contents, Row Metadata, HashSet<string> Published)>(Ignore);

        internal string Name { get; private set; }

        internal sealed class RegKey
        {
            internal readonly List<string> Children = new List<string>();
            internal readonly Dictionary<string, (int Type, object Data)> Values = new Dictionary<string, (int Type, object Data)>(Ignore);
        }
        #endregion

        #region Loading
        // The machine file of a computer name ("localhost.json" for this computer), null when there is none
        internal static Machine Find(string host, out bool local)
        {
            var isLocal = local = host == "." || host.Length == 0 || Ignore.Equals(host, "localhost") || host == "127.0.0.1"
                || host == "::1" || Ignore.Equals(host, Environment.MachineName);
            var folder = Environment.GetEnvironmentVariable("SCANWIN_WMI_MACHINES");
            var candidates = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.json") : new string[0];
            var wanted = local ? "localhost" : host;
            var file = candidates.FirstOrDefault(f => Ignore.Equals(Path.GetFileNameWithoutExtension(f), wanted))
                // a fully qualified name answers as its computer name
                ?? candidates.FirstOrDefault(f => !isLocal && !host.All(c => char.IsDigit(c) || c == '.')
                    && Ignore.Equals(Path.GetFileNameWithoutExtension(f), host.Split('.')[0]));
            lock (Loaded)
            {
                // created processes and deleted files live on until the machine file itself changes
                if (file != null && (!Loaded.TryGetValue(file, out var machine) || machine.fileTime != File.GetLastWriteTimeUtc(file)))
                {
                    Loaded[file] = Load(file, local);
                }

                return file == null ? null : Loaded[file];
            }
        }

        private static Machine Load(string file, bool local)
        {
            JObject json;
            using (var reader = new JsonTextReader(new StreamReader(file)) { DateParseHandling = DateParseHandling.None })
            {
                json = JObject.Load(reader);
            }

            var machine = new Machine
            {
                Name = local ? Environment.MachineName : Path.GetFileNameWithoutExtension(file).ToUpperInvariant(),
                username = (string)json["Username"],
                password = (string)json["Password"],
                fileTime = File.GetLastWriteTimeUtc(file)
            };
            machine.Table("root\\cimv2", null);
            machine.Table("root\\default", null);
            foreach (var space in Children(json["Classes"]))
            {
                foreach (var table in Children(space.Value))
                {
                    machine.Table(space.Name, table.Name).AddRange(table.Value.Select(row => ((ManagementBaseObject)ToValue(row)).Values));
                }
            }

            foreach (var key in Children(json["Registry"]))
            {
                var values = machine.AddKey(key.Name).Values;
                foreach (var value in Children(key.Value))
                {
                    values[value.Name] = ToRegValue(ToValue(value.Value));
                }
            }

            // text, "base64:..." or an object of metadata with optional Contents
            foreach (var entry in Children(json["Files"]))
            {
                var metadata = entry.Value is JObject ? ((ManagementBaseObject)ToValue(entry.Value)).Values : new Row(Ignore);
                var contents = entry.Value.Type == JTokenType.String ? (string)entry.Value : metadata.GetValueOrDefault("Contents") as string;
                metadata.Remove("Contents");
                machine.files[entry.Name] = (contents == null ? null : contents.StartsWith("base64:", StringComparison.Ordinal)
                    ? Convert.FromBase64String(contents.Substring(7)) : Encoding.UTF8.GetBytes(contents), metadata, new HashSet<string>());
            }

            return machine;
        }

        private static IEnumerable<JProperty> Children(JToken token)
        {
            return (token as JObject)?.Properties() ?? Enumerable.Empty<JProperty>();
        }

        // JSON as WMI gives it: int (long, ulong, double when larger), string, bool, arrays, embedded objects
        internal static object ToValue(JToken token)
        {
            switch (token)
            {
                case JObject json:
                    var embedded = new ManagementBaseObject("__PARAMETERS");
                    foreach (var property in json.Properties())
                    {
                        embedded.Values[property.Name] = ToValue(property.Value);
                    }

                    return embedded;
                case JArray array:
                    var items = array.Select(ToValue).ToList();
                    return items.Count == 0 ? new string[0] : items.All(i => i is int) ? items.Cast<int>().ToArray()
                        : items.All(i => i is int || i is long) ? items.Select(Convert.ToInt64).ToArray()
                        : items.All(i => i is ManagementBaseObject) ? items.Cast<ManagementBaseObject>().ToArray()
                        : (object)items.Select(i => Convert.ToString(i, CultureInfo.InvariantCulture)).ToArray();
                case JValue value when value.Value is long number:
                    return number >= int.MinValue && number <= int.MaxValue ? (int)number : (object)number;
                case JValue value when value.Value is BigInteger big:
                    return big >= 0 && big <= ulong.MaxValue ? (ulong)big : (object)(double)big;
                default:
                    return (token as JValue)?.Value;
            }
        }
        #endregion

        #region Logon and admin share
        // The account the connection runs as ("DOMAIN\user"), null when the credentials are refused
        internal string Logon(ConnectionOptions options, bool local)
        {
            if (string.IsNullOrEmpty(options.Username))
            {
                return local || string.IsNullOrEmpty(username) ? Environment.UserDomainName + "\\" + Environment.UserName : null;
            }

            var given = Account(options.Username);
            var wanted = Account(username ?? options.Username);
            var refused = !Ignore.Equals(given.User, wanted.User) || (username != null && (options.Password ?? "") != (password ?? ""))
                || (given.Domain != null && wanted.Domain != null && !Ignore.Equals(given.Domain, wanted.Domain));
            return refused ? null : (given.Domain ?? Name) + "\\" + given.User;
        }

        // "DOMAIN\user", "user@domain.tld" (domain = its first label) or "user"
        private static (string Domain, string User) Account(string name)
        {
            var slash = name.IndexOf('\\');
            var at = name.IndexOf('@');
            var domain = slash >= 0 ? name.Substring(0, slash) : at >= 0 ? name.Substring(at + 1).Split('.')[0] : null;
            return (domain?.ToUpperInvariant(), slash >= 0 ? name.Substring(slash + 1) : at >= 0 ? name.Substring(0, at) : name);
        }

        // Writes each file that has contents where .NET on Linux finds the admin share: "\\HOST\C$\rest" for the
        // name connected to (not "."), and the local path itself for the local computer
        internal void Publish(string host, bool local)
        {
            foreach (var file in files.Where(f => f.Value.Contents != null && f.Key.Length >= 3 && f.Key[1] == ':'))
            {
                var names = new[] { local ? file.Key : null, host != "." && host.Length > 0 ? $"\\\\{host}\\{file.Key[0]}${file.Key.Substring(2)}" : null };
                foreach (var name in names.Where(n => n != null))
                {
                    File.WriteAllBytes(Path.Combine(Environment.CurrentDirectory, name), file.Value.Contents);
                    file.Value.Published.Add(name);
                }
            }
        }
        #endregion

        #region Namespaces and classes
        internal bool NamespaceExists(string name)
        {
            return Ignore.Equals(name, "root") || classes.Keys.Any(n => Ignore.Equals(n, name) || n.StartsWith(name + "\\", StringComparison.OrdinalIgnoreCase));
        }

        // The rows of a class in a namespace and the class's own spelling; null when the namespace has no such class
        internal IEnumerable<Row> GetRows(string space, string className, out string name)
        {
            var tables = classes.GetValueOrDefault(space) ?? new Dictionary<string, List<Row>>(Ignore);
            var cimv2 = Ignore.Equals(space, "root\\cimv2");
            var builtIn = cimv2 ? new[] { "StdRegProv", "Win32_Process", "CIM_DataFile", "Win32_Directory" } : new[] { "StdRegProv" };
            name = builtIn.Concat(new[] { "__NAMESPACE", "meta_class" }).Concat(tables.Keys).FirstOrDefault(n => Ignore.Equals(n, className));
            var rows = name == null ? null : tables.GetValueOrDefault(name) ?? new List<Row>();
            switch (name)
            {
                case "__NAMESPACE":
                    return classes.Keys.Where(n => n.StartsWith(space + "\\", StringComparison.OrdinalIgnoreCase))
                        .Select(n => n.Substring(space.Length + 1).Split('\\')[0]).Distinct(Ignore).Select(n => new Row(Ignore) { ["Name"] = n }).ToList();
                case "meta_class":
                    return tables.Keys.Concat(builtIn).Distinct(Ignore).Select(n => new Row(Ignore) { ["__CLASS"] = n }).ToList();
                case "CIM_DataFile" when cimv2:
                case "Win32_Directory" when cimv2:
                    return FileRows(name == "Win32_Directory").Concat(rows).ToList();
                default:
                    return rows;
            }
        }

        // A class's table (made when missing); a null class only makes the namespace
        internal List<Row> Table(string space, string className)
        {
            space = space.Replace('/', '\\').Trim('\\');
            var tables = classes.GetValueOrDefault(space) ?? (classes[space] = new Dictionary<string, List<Row>>(Ignore));
            return className == null ? null : tables.GetValueOrDefault(className) ?? (tables[className] = new List<Row>());
        }
        #endregion

        #region Files
        // CIM_DataFile rows of the files, or Win32_Directory rows of every folder their paths imply (not drive roots)
        private IEnumerable<Row> FileRows(bool directories)
        {
            var seen = new HashSet<string>(Ignore);
            foreach (var file in files.Where(f => f.Key.Length >= 3 && f.Key[1] == ':'))
            {
                var lower = file.Key.ToLowerInvariant();
                var folders = lower.Select((c, i) => i).Where(i => i > 2 && lower[i] == '\\').Select(i => lower.Substring(0, i));
                foreach (var path in directories ? folders.Where(seen.Add) : new[] { file.Key })
                {
                    var slash = path.LastIndexOf('\\');
                    var name = path.Substring(slash + 1);
                    var dot = directories ? -1 : name.LastIndexOf('.');
                    var extension = dot >= 0 ? name.Substring(dot + 1).ToLowerInvariant() : "";
                    var row = new Row(Ignore)
                    {
                        ["Name"] = path,
                        ["Drive"] = lower.Substring(0, 2),
                        ["Path"] = path.Substring(2, slash - 1).ToLowerInvariant(),
                        ["FileName"] = (dot >= 0 ? name.Substring(0, dot) : name).ToLowerInvariant(),
                        ["Extension"] = extension
                    };
                    if (!directories)
                    {
                        row["FileSize"] = (ulong)(file.Value.Contents?.Length ?? 0);
                        row["Manufacturer"] = row["Version"] = null;
                        row["Description"] = lower;
                        file.Value.Metadata.ToList().ForEach(m => row[m.Key] = m.Value);
                    }

                    yield return row;
                }
            }
        }

        // Removes the file from the computer and from its published share; false when it is not there
        internal bool DeleteFile(string path)
        {
            if (path == null || !files.Remove(path, out var file))
            {
                return false;
            }

            file.Published.ToList().ForEach(name => File.Delete(Path.Combine(Environment.CurrentDirectory, name)));
            return true;
        }
        #endregion

        #region Registry
        private RegKey AddKey(string path)
        {
            path = path.Trim('\\');
            var hive = Array.FindIndex(HiveAbbreviations, a => a.Length > 0 && Ignore.Equals(a, path.Split('\\')[0]));
            path = hive >= 0 ? Hives[hive] + path.Substring(HiveAbbreviations[hive].Length) : path;
            if (!registry.TryGetValue(path, out var key))
            {
                registry[path] = key = new RegKey();
                var slash = path.LastIndexOf('\\');
                if (slash > 0)
                {
                    AddKey(path.Substring(0, slash)).Children.Add(path.Substring(slash + 1));
                }
            }

            return key;
        }

        // A key by hive name and sub-key ("" or null: the hive itself); null when it does not exist
        internal RegKey GetKey(string hive, string subKey)
        {
            subKey = subKey?.Trim('\\');
            return registry.GetValueOrDefault(string.IsNullOrEmpty(subKey) ? hive : hive + "\\" + subKey)
                ?? (string.IsNullOrEmpty(subKey) ? new RegKey() : null);
        }

        // %NAME% from the machine's system environment (HKLM\...\Session Manager\Environment); unknown names stay
        internal string Expand(string text)
        {
            var environment = GetKey(Hives[2], "SYSTEM\\CurrentControlSet\\Control\\Session Manager\\Environment") ?? new RegKey();
            return Regex.Replace(text, "%([^%]+)%", m => environment.Values.TryGetValue(m.Groups[1].Value, out var value)
                ? Convert.ToString(value.Data, CultureInfo.InvariantCulture) : m.Value);
        }

        // Type and data: text REG_SZ, "expand:" REG_EXPAND_SZ, "hex:"/"base64:" REG_BINARY, string array REG_MULTI_SZ,
        // integer REG_DWORD (REG_QWORD beyond 32 bits), integer array REG_BINARY
        private static (int Type, object Data) ToRegValue(object value)
        {
            var text = value as string ?? "";
            var prefix = text.Contains(':') ? text.Substring(0, text.IndexOf(':') + 1) : "";
            var data = text.Substring(prefix.Length);
            switch (value)
            {
                case string _ when prefix == "expand:": return (2, data);
                case string _ when prefix == "base64:": return (3, Convert.FromBase64String(data));
                case string _ when prefix == "hex:": return (3, Convert.FromHexString(new string(data.Where(Uri.IsHexDigit).ToArray())));
                case string[] texts: return (7, texts);
                case int[] bytes: return (3, bytes.Select(b => (byte)b).ToArray());
                case int number: return (4, unchecked((uint)number));
                case long number: return number >= 0 && number <= uint.MaxValue ? (4, (uint)number) : (11, unchecked((ulong)number));
                case ulong number: return (11, number);
                default: return (1, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
        #endregion
    }
}
