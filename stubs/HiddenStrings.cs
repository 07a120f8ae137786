// Stand-in for the program's hidden-string table: each lookup hands its key back unchanged as text.
namespace HiddenStrings
{
    public static class Table
    {
        public static string Lookup(int id)
        {
            return id.ToString();
        }

        public static string Lookup(string key)
        {
            return key;
        }
    }
}
