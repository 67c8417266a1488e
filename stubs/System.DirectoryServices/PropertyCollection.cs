// Stand-in for System.DirectoryServices.PropertyCollection and PropertyValueCollection (a DirectoryEntry's
// attributes, as ADSI gives them) on non-Windows hosts: see DirectoryServer.cs and stubs/README.md.
// Only the members ScanWin calls.
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;

namespace System.DirectoryServices
{
    public class PropertyCollection : IEnumerable
    {
        private readonly List<PropertyValueCollection> _properties = new List<PropertyValueCollection>();

        internal PropertyCollection(SearchResultEntry entry)
        {
            foreach (DirectoryAttribute attribute in entry.Attributes.Values)
            {
                _properties.Add(new PropertyValueCollection(attribute.Name, DirectoryServer.GetValues(attribute)));
            }
        }

        public int Count
        {
            get { return _properties.Count; }
        }

        /// <summary>
        /// The named attribute (case-insensitive); an attribute the object lacks gives an empty collection (Value null).
        /// </summary>
        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                var property = _properties.Find(p => p.PropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
                return property ?? new PropertyValueCollection(propertyName, new object[0]);
            }
        }

        // enumerates the PropertyValueCollection of each attribute
        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }

    public class PropertyValueCollection
    {
        private readonly object[] _values;

        internal PropertyValueCollection(string propertyName, object[] values)
        {
            PropertyName = propertyName;
            _values = values;
        }

        public string PropertyName { get; private set; }

        /// <summary>
        /// null without a value, the value itself when there is one, else an object[] of the values.
        /// </summary>
        public object Value
        {
            get
            {
                if (_values.Length == 0)
                {
                    return null;
                }

                return _values.Length == 1 ? _values[0] : _values;
            }
        }
    }
}
