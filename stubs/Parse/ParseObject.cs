// Stands in for Parse.ParseObject of the Parse .NET/Unity SDK: a row of a class table on the game's
// Parse server (ParseServer.cs), with the members ParseManager calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public ParseObject(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }

        public string ObjectId { get; set; }

        public DateTime? UpdatedAt { get; internal set; }

        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            return new ParseQuery<ParseObject>(className);
        }

        public void Add(string key, object value)
        {
            data.Add(key, value);
        }

        /// <summary>
        /// A missing key gives null here, while the SDK's public Get&lt;T&gt; throws
        /// KeyNotFoundException; this accessor is also internal and untyped.
        /// </summary>
        internal object Get(string key)
        {
            object value;
            data.TryGetValue(key, out value);
            return value;
        }

        internal void Set(string key, object value)
        {
            data[key] = value;
        }

        public Task SaveAsync()
        {
            return ParseServer.Run(() => ParseServer.Save(this));
        }

        public Task DeleteAsync()
        {
            return ParseServer.Run(() => ParseServer.Delete(this));
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return data.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
