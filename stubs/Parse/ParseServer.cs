// Stands in for the game's Parse server behind the Parse client: an in-process store of users
// (unique names, passwords), class tables of rows and files. Rows are kept as Parse's JSON, so values
// come back as Parse returns them: whole numbers as long, other numbers as double, dates as DateTime
// (UTC), pointers as ParseObject, files as ParseFile, objects as Dictionary<string, object>, arrays as
// List<object>. Failures are exceptions that the tasks carry (Task.Exception is an AggregateException).
// Settings: the client must be pointed at a server address (ParseInitializeBehaviour.serverURL); when the
// environment variable GAME_PARSE_STORE names a folder, the store is kept in parse-store.json there
// between runs, otherwise in memory only. Tests empty the server with ParseServer.Reset().
// The game's cloud functions are in CloudFunctions.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Parse
{
    public static partial class ParseServer
    {
        internal const int QueryLimit = 100;
        private const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss.fff'Z'";

        // Set by ParseInitializeBehaviour.Awake.
        internal static string ServerURL;

        // {"classes": {className: {objectId: row}}, "passwords": {objectId: password}, "files": {name: base64}}
        private static JsonObject store;

        private static JsonObject Store
        {
            get
            {
                if (store == null)
                {
                    string path = StorePath();
                    store = path != null && File.Exists(path)
                        ? JsonNode.Parse(File.ReadAllText(path)).AsObject()
                        : NewStore();
                }
                return store;
            }
        }

        /// <summary>Empties the server (and its file when GAME_PARSE_STORE is set) and signs the client out.</summary>
        public static void Reset()
        {
            store = NewStore();
            ParseUser.CurrentUser = null;
            Persist();
        }

        /// <summary>Reads back the data of a saved file, given its Url (or its name).</summary>
        public static byte[] ReadFile(string url)
        {
            string name = url.Substring(url.LastIndexOf('/') + 1);
            JsonNode data = Store["files"][name];
            if (data == null)
                throw new FileNotFoundException("No file " + name + " on the server.");
            return Convert.FromBase64String((string)data);
        }

        /// <summary>
        /// The action runs at once on the calling thread, so the returned task is already finished
        /// or already faulted; the SDK's tasks complete later, after the request to the server
        /// returns.
        /// </summary>
        internal static Task Run(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        internal static Task<T> Run<T>(Func<T> func)
        {
            try
            {
                return Task.FromResult(func());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        internal static void SignUp(ParseUser user)
        {
            CheckClient();
            if (user.ObjectId != null)
                throw new Exception("Cannot sign up a user that has already signed up.");
            if (string.IsNullOrEmpty(user.Username))
                throw new Exception("Cannot sign up user with an empty name.");
            if (string.IsNullOrEmpty(user.Password))
                throw new Exception("Cannot sign up user with an empty password.");

            foreach (var row in Table("_User"))
            {
                // A taken name or email fails here with a plain Exception and its own message;
                // Parse Server rejects these with error codes 202 (username taken) and 203 (email
                // taken), which the SDK raises as a ParseException.
                if (Text(row.Value, "username") == user.Username)
                    throw new Exception("username " + user.Username + " already taken");
                if (!string.IsNullOrEmpty(user.Email) && Text(row.Value, "email") == user.Email)
                    throw new Exception("email " + user.Email + " already taken");
            }

            Save(user);
            Store["passwords"][user.ObjectId] = user.Password;
            Persist();
            ParseUser.CurrentUser = user;
        }

        internal static ParseUser LogIn(string username, string password)
        {
            CheckClient();
            foreach (var row in Table("_User"))
            {
                if (username != null && Text(row.Value, "username") == username
                    && password != null && (string)Store["passwords"][row.Key] == password)
                {
                    var user = (ParseUser)ToParseObject("_User", row.Value.AsObject(), null);
                    ParseUser.CurrentUser = user;
                    return user;
                }
            }
            // Parse answers a failed login with error code 101 and this message, which the SDK
            // raises as a ParseException; here it is a plain Exception with no code.
            throw new Exception("Invalid username/password.");
        }

        /// <summary>A new object gets an ObjectId; a saved one has its fields overwritten. Unsaved objects
        /// and files among the values are saved first.</summary>
        internal static void Save(ParseObject obj)
        {
            CheckClient();
            var fields = new List<KeyValuePair<string, JsonNode>>();
            foreach (var pair in obj)
            {
                if (pair.Key == "objectId" || pair.Key == "createdAt" || pair.Key == "updatedAt")
                    throw new Exception("Invalid field name: " + pair.Key + ".");
                fields.Add(new KeyValuePair<string, JsonNode>(pair.Key, Encode(pair.Value, pair.Key)));
            }

            JsonObject table = Table(obj.ClassName);
            DateTime now = Now();
            JsonObject row;
            if (obj.ObjectId == null)
            {
                string id = NewObjectId(table);
                row = new JsonObject { ["objectId"] = id, ["createdAt"] = EncodeDate(now) };
                table[id] = row;
            }
            else
            {
                row = table[obj.ObjectId] as JsonObject;
                if (row == null)
                    throw new Exception("Object not found.");
            }

            foreach (var field in fields)
                row[field.Key] = field.Value;
            row["updatedAt"] = EncodeDate(now);

            obj.ObjectId = (string)row["objectId"];
            obj.UpdatedAt = now;
            Persist();
        }

        internal static void Delete(ParseObject obj)
        {
            CheckClient();
            // Parse reports deleting a missing object as error code 101, raised by the SDK as a
            // ParseException; here it is a plain Exception.
            if (obj.ObjectId == null || !Table(obj.ClassName).Remove(obj.ObjectId))
                throw new Exception("Object not found.");
            Persist();
        }

        internal static void SaveFile(ParseFile file)
        {
            CheckClient();
            if (file.Url != null)
                return;
            string name = Guid.NewGuid().ToString("N") + "_" + file.Name;
            Store["files"][name] = Convert.ToBase64String(file.data);
            file.Name = name;
            file.Url = ServerURL.TrimEnd('/') + "/files/" + name;
            Persist();
        }

        /// <summary>Rows of the class equal to every filter value, in the order they were created; pointers
        /// under the included keys come back fetched.</summary>
        internal static List<ParseObject> Find(string className, IDictionary<string, object> where,
                                               ICollection<string> includes, int limit)
        {
            CheckClient();
            var filter = new List<KeyValuePair<string, JsonNode>>();
            foreach (var pair in where)
                filter.Add(new KeyValuePair<string, JsonNode>(pair.Key, Encode(pair.Value, pair.Key)));

            var result = new List<ParseObject>();
            foreach (var row in Table(className))
            {
                if (result.Count == limit)
                    break;
                bool matches = true;
                foreach (var pair in filter)
                    matches = matches && JsonNode.DeepEquals(row.Value[pair.Key], pair.Value);
                if (matches)
                    result.Add(ToParseObject(className, row.Value.AsObject(), includes));
            }
            return result;
        }

        private static void CheckClient()
        {
            if (string.IsNullOrEmpty(ServerURL))
                throw new Exception("The Parse client is not initialized: no server URL.");
        }

        private static JsonObject NewStore()
        {
            return new JsonObject
            {
                ["classes"] = new JsonObject(),
                ["passwords"] = new JsonObject(),
                ["files"] = new JsonObject()
            };
        }

        private static string StorePath()
        {
            string folder = Environment.GetEnvironmentVariable("GAME_PARSE_STORE");
            return string.IsNullOrEmpty(folder) ? null : Path.Combine(folder, "parse-store.json");
        }

        private static void Persist()
        {
            string path = StorePath();
            if (path == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Store.ToJsonString());
        }

        private static JsonObject Table(string className)
        {
            var classes = Store["classes"].AsObject();
            if (classes[className] == null)
                classes[className] = new JsonObject();
            return classes[className].AsObject();
        }

        private static string NewObjectId(JsonObject table)
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            while (true)
            {
                var id = new char[10];
                for (int i = 0; i < id.Length; i++)
                    id[i] = letters[Random.Shared.Next(letters.Length)];
                string result = new string(id);
                if (!table.ContainsKey(result))
                    return result;
            }
        }

        private static DateTime Now()
        {
            DateTime now = DateTime.UtcNow;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
        }

        private static string Text(JsonNode row, string key)
        {
            JsonNode node = row[key];
            return node != null && node.GetValueKind() == JsonValueKind.String ? (string)node : null;
        }

        private static ParseObject NewObject(string className)
        {
            return className == "_User" ? new ParseUser() : new ParseObject(className);
        }

        private static ParseObject ToParseObject(string className, JsonObject row, ICollection<string> includes)
        {
            ParseObject obj = NewObject(className);
            obj.ObjectId = (string)row["objectId"];
            foreach (var pair in row)
            {
                if (pair.Key == "objectId" || pair.Key == "createdAt")
                    continue;
                // Only top-level keys named exactly in includes are fetched, so a dotted path such
                // as a.b fetches nothing here, not even a; in Parse it fetches a and then b inside
                // it.
                object value = Decode(pair.Value, includes != null && includes.Contains(pair.Key));
                if (pair.Key == "updatedAt")
                    obj.UpdatedAt = (DateTime)value;
                else
                    obj.Set(pair.Key, value);
            }
            return obj;
        }

        /// <summary>The value as Parse's JSON, read back from its text as the server would receive it.</summary>
        private static JsonNode Encode(object value, string key)
        {
            JsonNode node = EncodeValue(value, key);
            return node == null ? null : JsonNode.Parse(node.ToJsonString());
        }

        private static JsonNode EncodeValue(object value, string key)
        {
            switch (value)
            {
                case null:
                    return null;
                case string text:
                    return JsonValue.Create(text);
                case bool flag:
                    return JsonValue.Create(flag);
                case DateTime date:
                    return EncodeDate(date);
                case byte[] bytes:
                    return new JsonObject { ["__type"] = "Bytes", ["base64"] = Convert.ToBase64String(bytes) };
                case ParseFile file:
                    SaveFile(file);
                    return new JsonObject { ["__type"] = "File", ["name"] = file.Name, ["url"] = file.Url };
                case ParseObject obj:
                    if (obj.ObjectId == null)
                        Save(obj);
                    return new JsonObject { ["__type"] = "Pointer", ["className"] = obj.ClassName, ["objectId"] = obj.ObjectId };
                case IDictionary dictionary:
                    var result = new JsonObject();
                    foreach (DictionaryEntry entry in dictionary)
                        result[Convert.ToString(entry.Key, CultureInfo.InvariantCulture)] = EncodeValue(entry.Value, key);
                    return result;
                case IEnumerable list:
                    var array = new JsonArray();
                    foreach (object item in list)
                        array.Add(EncodeValue(item, key));
                    return array;
                case float number:
                    return JsonValue.Create(number);
                case double number:
                    return JsonValue.Create(number);
                case decimal number:
                    return JsonValue.Create(number);
                case ulong number:
                    return JsonValue.Create(number);
                case sbyte _:
                case byte _:
                case short _:
                case ushort _:
                case int _:
                case uint _:
                case long _:
                    return JsonValue.Create(Convert.ToInt64(value));
            }
            throw new Exception("Cannot save a value of type " + value.GetType() + " in field " + key + ".");
        }

        private static JsonObject EncodeDate(DateTime date)
        {
            if (date.Kind == DateTimeKind.Local)
                date = date.ToUniversalTime();
            return new JsonObject
            {
                ["__type"] = "Date",
                ["iso"] = date.ToString(DateFormat, CultureInfo.InvariantCulture)
            };
        }

        private static object Decode(JsonNode node, bool fetchPointer)
        {
            if (node == null)
                return null;

            switch (node.GetValueKind())
            {
                case JsonValueKind.String:
                    return (string)node;
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    long whole;
                    if (node.AsValue().TryGetValue(out whole))
                        return whole;
                    return (double)node;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonNode item in node.AsArray())
                        list.Add(Decode(item, false));
                    return list;
            }

            JsonObject obj = node.AsObject();
            switch (Text(obj, "__type"))
            {
                case "Date":
                    return DateTime.ParseExact(Text(obj, "iso"), DateFormat, CultureInfo.InvariantCulture,
                                               DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
                case "Bytes":
                    return Convert.FromBase64String(Text(obj, "base64"));
                case "File":
                    return new ParseFile(Text(obj, "name"), null) { Url = Text(obj, "url") };
                case "Pointer":
                    string className = Text(obj, "className");
                    string objectId = Text(obj, "objectId");
                    var target = fetchPointer ? Table(className)[objectId] as JsonObject : null;
                    if (target != null)
                        return ToParseObject(className, target, null);
                    ParseObject pointer = NewObject(className);
                    pointer.ObjectId = objectId;
                    return pointer;
            }

            var dictionary = new Dictionary<string, object>();
            foreach (var pair in obj)
                dictionary[pair.Key] = Decode(pair.Value, false);
            return dictionary;
        }
    }
}
