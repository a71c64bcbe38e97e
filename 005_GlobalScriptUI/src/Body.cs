/*
 * Body of a JsonInfo message, carrying a password, a file path and references as strings.
 */
namespace GlobalScriptUI
{
    public struct Body
    {
        public string password;
        public string filePath;
        public string refrences;
    }
}
