// Stands in for the game's cloud code on its Parse server: the functions the game calls through
// ParseCloud.CallFunctionAsync, computed from the stored rows of the game's tables (the names that
// UserSessionManager uses: "UserLoginEvent", "ProfileDBs"; accounts are the "_User" rows).
// The parameters reach a function as Parse's JSON gives them (see ParseServer.cs).
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace Parse
{
    public static partial class ParseServer
    {
        internal static object CallFunction(string name, IDictionary<string, object> parameters)
        {
            CheckClient();
            var p = (Dictionary<string, object>)Decode(
                Encode(parameters ?? new Dictionary<string, object>(), "parameters"), false);

            switch (name)
            {
                case "getTodayUserLoginEvents":
                    return GetTodayUserLoginEvents(p);
                case "getUserProgressByFacebookId":
                    return GetUserProgressByFacebookId(p);
                case "changeUserName":
                    return ChangeUserName(p);
            }
            throw new Exception("Invalid function: \"" + name + "\"");
        }

        /// <summary>{userId, userName} → the UserLoginEvent rows of that user (by userId, or by userName
        /// when no userId is given) whose deviceLoginDate falls on today's UTC date.</summary>
        private static List<ParseObject> GetTodayUserLoginEvents(Dictionary<string, object> p)
        {
            string userId = Parameter(p, "userId");
            string userName = Parameter(p, "userName");

            var result = new List<ParseObject>();
            foreach (var pair in Table("UserLoginEvent"))
            {
                JsonObject row = pair.Value.AsObject();
                bool sameUser = string.IsNullOrEmpty(userId)
                    ? Text(row, "userName") == userName
                    : Text(row, "userId") == userId;
                var date = Decode(row["deviceLoginDate"] ?? row["createdAt"], false) as DateTime?;
                if (sameUser && date.HasValue && date.Value.Date == DateTime.UtcNow.Date)
                    result.Add(ToParseObject("UserLoginEvent", row, null));
            }
            return result;
        }

        /// <summary>{facebookId} → the latest ProfileDBs row saved with that facebookId, as a stored
        /// object, with files as their bytes (so "dbFile" is a byte[]). Fails when there is no such row.</summary>
        private static ParseObject GetUserProgressByFacebookId(Dictionary<string, object> p)
        {
            string facebookId = Parameter(p, "facebookId");
            if (string.IsNullOrEmpty(facebookId))
                throw new Exception("facebookId is required.");

            JsonObject latest = null;
            foreach (var pair in Table("ProfileDBs"))
            {
                if (Text(pair.Value, "facebookId") == facebookId
                    && (latest == null || UpdatedAt(pair.Value) >= UpdatedAt(latest)))
                    latest = pair.Value.AsObject();
            }
            if (latest == null)
                throw new Exception("No progress saved for facebookId " + facebookId + ".");

            ParseObject result = ToParseObject("ProfileDBs", latest, null);
            foreach (var pair in new List<KeyValuePair<string, object>>(result))
            {
                var file = pair.Value as ParseFile;
                if (file != null)
                    result.Set(pair.Key, ReadFile(file.Name));
            }
            return result;
        }

        /// <summary>{oldUserName, newUserName} → {"result": bool}. False when another account or another
        /// user's row already carries newUserName. Otherwise the current user's account name (if it is
        /// oldUserName) and the "userName" of the current user's rows that hold oldUserName become
        /// newUserName, and the result is true.</summary>
        private static Dictionary<string, object> ChangeUserName(Dictionary<string, object> p)
        {
            string oldName = Parameter(p, "oldUserName");
            string newName = Parameter(p, "newUserName");
            if (string.IsNullOrEmpty(newName))
                throw new Exception("newUserName is required.");

            ParseUser user = ParseUser.CurrentUser;
            string userId = user == null ? null : user.ObjectId;
            var classes = Store["classes"].AsObject();

            foreach (var table in classes)
            {
                string nameKey = table.Key == "_User" ? "username" : "userName";
                foreach (var row in table.Value.AsObject())
                {
                    string owner = table.Key == "_User" ? row.Key : Text(row.Value, "userId");
                    if (Text(row.Value, nameKey) == newName && (userId == null || owner != userId))
                        return new Dictionary<string, object> { { "result", false } };
                }
            }

            if (userId != null)
            {
                DateTime now = Now();
                foreach (var table in classes)
                {
                    string nameKey = table.Key == "_User" ? "username" : "userName";
                    foreach (var row in table.Value.AsObject())
                    {
                        string owner = table.Key == "_User" ? row.Key : Text(row.Value, "userId");
                        if (owner == userId && Text(row.Value, nameKey) == oldName)
                        {
                            row.Value[nameKey] = newName;
                            row.Value["updatedAt"] = EncodeDate(now);
                        }
                    }
                }
                if (user.Username == oldName)
                    user.Username = newName;
                Persist();
            }

            return new Dictionary<string, object> { { "result", true } };
        }

        private static string Parameter(Dictionary<string, object> p, string key)
        {
            object value;
            return p.TryGetValue(key, out value) ? value as string : null;
        }

        private static DateTime UpdatedAt(JsonNode row)
        {
            return (DateTime)Decode(row["updatedAt"], false);
        }
    }
}
