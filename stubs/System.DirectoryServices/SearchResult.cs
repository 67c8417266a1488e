// Stand-in for System.DirectoryServices.SearchResult, SearchResultCollection, ResultPropertyCollection and
// ResultPropertyValueCollection (the results of an ADSI search of Active Directory) on non-Windows hosts: see
// DirectoryServer.cs and stubs/README.md. Only the members ScanWin calls.
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices
{
    public class SearchResult
    {
        private readonly DirectoryEntry _searchRoot;

        internal SearchResult(string path, SearchResultEntry entry, DirectoryEntry searchRoot)
        {
            Path = path;
            _searchRoot = searchRoot;
            Properties = new ResultPropertyCollection(entry);
        }

        public string Path { get; private set; }

        public ResultPropertyCollection Properties { get; private set; }

        /// <summary>
        /// The found object as a DirectoryEntry, bound with the search root's credentials.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry(Path) { Username = _searchRoot.Username, Password = _searchRoot.Password };
        }
    }

    public class SearchResultCollection : IEnumerable, IDisposable
    {
        private readonly List<SearchResult> _results;

        internal SearchResultCollection(List<SearchResult> results)
        {
            _results = results;
        }

        public IEnumerator GetEnumerator()
        {
            return _results.GetEnumerator();
        }

        public void Dispose()
        {
            _results.Clear();
        }
    }

    public class ResultPropertyCollection
    {
        private readonly Dictionary<string, ResultPropertyValueCollection> _properties =
            new Dictionary<string, ResultPropertyValueCollection>(StringComparer.OrdinalIgnoreCase);

        internal ResultPropertyCollection(SearchResultEntry entry)
        {
            foreach (DirectoryAttribute attribute in entry.Attributes.Values)
            {
                _properties[attribute.Name] = new ResultPropertyValueCollection(DirectoryServer.GetValues(attribute));
            }
        }

        /// <summary>
        /// The named attribute's values (case-insensitive); an attribute the object lacks gives an empty collection.
        /// </summary>
        public ResultPropertyValueCollection this[string name]
        {
            get
            {
                return _properties.TryGetValue(name, out var values) ? values : new ResultPropertyValueCollection(new object[0]);
            }
        }
    }

    public class ResultPropertyValueCollection
    {
        private readonly object[] _values;

        internal ResultPropertyValueCollection(object[] values)
        {
            _values = values;
        }

        public int Count
        {
            get { return _values.Length; }
        }

        public object this[int index]
        {
            get { return _values[index]; }
        }
    }
}
