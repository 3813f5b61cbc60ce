// Stands in for Parse.ParseInitializeBehaviour of the Parse Unity SDK: the component whose Awake
// points the Parse client at the server address in serverURL (the setting); until then every request fails.
using UnityEngine;

namespace Parse
{
    public class ParseInitializeBehaviour : MonoBehaviour
    {
        public string applicationID;
        public string dotnetKey;
        public string serverURL;

        void Awake()
        {
            ParseServer.ServerURL = serverURL;
        }
    }
}
