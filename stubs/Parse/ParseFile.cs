// Stands in for Parse.ParseFile of the Parse .NET/Unity SDK: a file uploaded to the game's Parse
// server (ParseServer.cs). A row holds the file by name and address; ParseServer.ReadFile(Url) reads it back.
using System.Threading.Tasks;

namespace Parse
{
    public class ParseFile
    {
        internal readonly byte[] data;

        public ParseFile(string name, byte[] data)
        {
            Name = name;
            this.data = data;
        }

        // The server's unique name once saved.
        public string Name { get; internal set; }

        // Null until saved.
        public string Url { get; internal set; }

        public Task SaveAsync()
        {
            return ParseServer.Run(() => ParseServer.SaveFile(this));
        }
    }
}
