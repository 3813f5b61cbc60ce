// Stands in for Parse.ParseQuery<T> of the Parse .NET/Unity SDK: equality filters and included
// pointers, run against the game's Parse server (ParseServer.cs). Each filter method returns a new query.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string className;
        private readonly Dictionary<string, object> where;
        private readonly List<string> includes;

        internal ParseQuery(string className)
            : this(className, new Dictionary<string, object>(), new List<string>())
        {
        }

        private ParseQuery(string className, Dictionary<string, object> where, List<string> includes)
        {
            this.className = className;
            this.where = where;
            this.includes = includes;
        }

        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            var query = new ParseQuery<T>(className, new Dictionary<string, object>(where), includes);
            query.where[key] = value;
            return query;
        }

        public ParseQuery<T> Include(string key)
        {
            var query = new ParseQuery<T>(className, where, new List<string>(includes));
            query.includes.Add(key);
            return query;
        }

        public Task<T> GetAsync(string objectId)
        {
            return ParseServer.Run(() =>
            {
                var filter = new Dictionary<string, object>(where);
                filter["objectId"] = objectId;
                var found = Find(filter, 1);
                // A miss fails with a plain Exception here, whereas the SDK's GetAsync fails with
                // a ParseException whose Code is ObjectNotFound.
                if (found.Count == 0)
                    throw new Exception("Object not found.");
                return found[0];
            });
        }

        public Task<IEnumerable<T>> FindAsync()
        {
            return ParseServer.Run<IEnumerable<T>>(() => Find(where, ParseServer.QueryLimit));
        }

        public Task<T> FirstOrDefaultAsync()
        {
            return ParseServer.Run(() =>
            {
                var found = Find(where, 1);
                return found.Count == 0 ? null : found[0];
            });
        }

        private List<T> Find(Dictionary<string, object> filter, int limit)
        {
            var result = new List<T>();
            foreach (var obj in ParseServer.Find(className, filter, includes, limit))
                result.Add((T)obj);
            return result;
        }
    }
}
