// Stands in for Parse.ParseUser of the Parse .NET/Unity SDK: a row of the "_User" class, signed up
// and logged in against the game's Parse server (ParseServer.cs), with the members ParseManager calls.
using System.Threading.Tasks;

namespace Parse
{
    public class ParseUser : ParseObject
    {
        public ParseUser()
            : base("_User")
        {
        }

        public static ParseUser CurrentUser { get; internal set; }

        public string Username
        {
            get { return Get("username") as string; }
            set { Set("username", value); }
        }

        public string Email
        {
            get { return Get("email") as string; }
            set { Set("email", value); }
        }

        // Sent when signing up, never stored on the object's fields.
        public string Password { internal get; set; }

        public Task SignUpAsync()
        {
            return ParseServer.Run(() => ParseServer.SignUp(this));
        }

        public static Task<ParseUser> LogInAsync(string username, string password)
        {
            return ParseServer.Run(() => ParseServer.LogIn(username, password));
        }

        public static Task LogOutAsync()
        {
            return ParseServer.Run(() => { CurrentUser = null; });
        }
    }
}
