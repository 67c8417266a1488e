// Stand-in for System.Management (WMI) on non-Windows hosts, reading the machine files in $SCANWIN_WMI_MACHINES
// (stubs/README.md). This file: the scope (connecting), the searcher, objects, classes and their properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace System.Management
{
    #region Scope and searcher
    public class ManagementScope
    {
        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = new ManagementPath(path);
            Options = options ?? new ConnectionOptions();
        }

        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }
        public bool IsConnected { get; private set; }
        internal Machine Machine { get; private set; }
        internal string Namespace { get; private set; }
        internal string User { get; private set; }

        // "\\HOST\root\cimv2", "\\.\root\cimv2" or "root\cimv2" (this computer); no namespace means root\cimv2
        public void Connect()
        {
            var path = (Path?.Path ?? "").Replace('/', '\\');
            var remote = path.StartsWith("\\\\", StringComparison.Ordinal);
            var end = remote ? (path.IndexOf('\\', 2) + path.Length + 1) % (path.Length + 1) : 0;
            var host = remote ? path.Substring(2, end - 2) : ".";
            var space = path.Substring(end).Split(':')[0].Trim('\\');
            space = space.Length == 0 ? "root\\cimv2" : space;
            var machine = Machine.Find(host, out var local) ?? throw new COMException(
                "The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
            User = machine.Logon(Options, local)
                ?? throw new UnauthorizedAccessException("Access is denied. (Exception from HRESULT: 0x80070005 (E_ACCESSDENIED))");
            Namespace = machine.NamespaceExists(space) ? space : throw new ManagementException(ManagementStatus.InvalidNamespace);
            machine.Publish(host, local);
            Machine = machine;
            IsConnected = true;
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!scope.IsConnected)
            {
                scope.Connect();
            }

            var wql = WqlQuery.Parse(query.QueryString);
            var rows = scope.Machine.GetRows(scope.Namespace, wql.ClassName, out var className)?.ToList()
                ?? throw new ManagementException(ManagementStatus.InvalidClass);

            // the columns in the data's spelling: the selected ones (system properties apart), or every one any row has
            var spelling = new Dictionary<string, string>(Machine.Ignore);
            rows.SelectMany(r => r.Keys).ToList().ForEach(k => spelling.TryAdd(k, k));
            var columns = (wql.Select ?? spelling.Keys.ToList()).Select(c => spelling.GetValueOrDefault(c) ?? c)
                .Where(c => spelling.ContainsKey(c) || !c.StartsWith("__", StringComparison.Ordinal)).Distinct(Machine.Ignore).ToList();

            var result = new List<ManagementObject>();
            foreach (var row in rows)
            {
                var item = new ManagementObject(scope, className == "meta_class" ? (string)row["__CLASS"] : className, row);
                if (wql.Where == null || wql.Where(name => row.TryGetValue(name, out var v) ? v : item.SystemProperties.GetValueOrDefault(name)))
                {
                    columns.ForEach(c => item.Values[c] = row.GetValueOrDefault(c));
                    result.Add(item);
                }
            }

            return new ManagementObjectCollection(result);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void Dispose()
        {
            items.Clear();
        }
    }
    #endregion

    #region Objects
    public class ManagementBaseObject : IDisposable
    {
        internal readonly Row Values = new Row(Machine.Ignore);
        internal string ClassName;

        internal ManagementBaseObject(string className)
        {
            ClassName = className;
        }

        // __CLASS: readable by name and in WHERE, not listed in Properties
        internal Row SystemProperties => new Row(Machine.Ignore) { ["__CLASS"] = ClassName };

        public object this[string propertyName]
        {
            get
            {
                Bind();
                return Values.TryGetValue(propertyName, out var value) || SystemProperties.TryGetValue(propertyName, out value)
                    ? value : throw new ManagementException(ManagementStatus.NotFound);
            }
            set
            {
                Bind();
                Values[Values.ContainsKey(propertyName) ? propertyName : throw new ManagementException(ManagementStatus.NotFound)] = value;
            }
        }

        public PropertyDataCollection Properties
        {
            get
            {
                Bind();
                return new PropertyDataCollection(this);
            }
        }

        // a class object looks its class up on first use (ManagementClass); the others are complete
        internal virtual Machine Bind()
        {
            return null;
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }
    }

    public class PropertyData
    {
        private readonly ManagementBaseObject owner;

        internal PropertyData(ManagementBaseObject owner, string name)
        {
            this.owner = owner;
            Name = name;
        }

        public string Name { get; }
        public object Value => owner.Values[Name];
    }

    public class PropertyDataCollection : IEnumerable
    {
        private readonly ManagementBaseObject owner;

        internal PropertyDataCollection(ManagementBaseObject owner)
        {
            this.owner = owner;
        }

        public IEnumerator GetEnumerator()
        {
            return owner.Values.Keys.Select(k => new PropertyData(owner, k)).ToList().GetEnumerator();
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal readonly ManagementScope Scope;
        internal readonly Row Source;   // the machine's row behind an instance (for its methods); null for a class

        internal ManagementObject(ManagementScope scope, string className, Row source) : base(className)
        {
            Scope = scope;
            Source = source;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            Bind();
            return Methods.InParameters(this, methodName);
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            return Methods.Invoke(this, Bind() ?? Scope.Machine, methodName, inParameters);
        }
    }

    public class ManagementClass : ManagementObject
    {
        private bool bound;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options) : base(scope, path.ClassName, null)
        {
        }

        // connects when needed and finds the class (ManagementException NotFound when its namespace lacks it)
        internal override Machine Bind()
        {
            if (!Scope.IsConnected)
            {
                Scope.Connect();
            }

            if (!bound)
            {
                var rows = Scope.Machine.GetRows(Scope.Namespace, ClassName, out var name) ?? throw new ManagementException(ManagementStatus.NotFound);
                ClassName = name;
                rows.SelectMany(r => r.Keys).ToList().ForEach(k => Values.TryAdd(k, null));
                bound = true;
            }

            return Scope.Machine;
        }
    }
    #endregion
}
