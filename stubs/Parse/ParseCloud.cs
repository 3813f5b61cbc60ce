// Stands in for Parse.ParseCloud of the Parse .NET/Unity SDK: calls the game's cloud functions
// (CloudFunctions.cs) on the in-process Parse server.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public static class ParseCloud
    {
        public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
        {
            return ParseServer.Run(() =>
            {
                object result = ParseServer.CallFunction(name, parameters);
                if (result != null && !(result is T))
                    throw new Exception("The result of " + name + " is not a " + typeof(T) + ".");
                return (T)result;
            });
        }
    }
}
