// Part of the stand-in for Enterprise Library Logging, written from its callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Configuration
{
    /// <summary>
    /// Configuration data kept in order and looked up by name (ordinal comparison); names are
    /// unique within one collection.
    /// </summary>
    public class NamedDataCollection<T> : IEnumerable<T>, ICloneable
        where T : NamedConfigurationData
    {
        private readonly List<T> items = new List<T>();

        internal NamedDataCollection()
        {
        }

        /// <summary>
        /// Appends the item; throws when an item of the same name is already present.
        /// </summary>
        public void Add(T item)
        {
            if (Contains(item.Name))
            {
                throw new ArgumentException("An entry named \"" + item.Name + "\" already exists.", "item");
            }
            items.Add(item);
        }

        /// <summary>
        /// Returns the item of that name, or null when there is none.
        /// </summary>
        public T Get(string name)
        {
            return items.Find(i => string.Equals(i.Name, name, StringComparison.Ordinal));
        }

        public bool Contains(string name)
        {
            return Get(name) != null;
        }

        /// <summary>
        /// Removes the item of that name; nothing happens when there is none.
        /// </summary>
        public void Remove(string name)
        {
            items.RemoveAll(i => string.Equals(i.Name, name, StringComparison.Ordinal));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns a new collection holding a deep copy of each item.
        /// </summary>
        public object Clone()
        {
            var copy = new NamedDataCollection<T>();
            foreach (var item in items)
            {
                copy.items.Add((T)item.Clone());
            }
            return copy;
        }
    }
}
