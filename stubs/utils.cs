// Stand-in for the utils library's hidden-string decoder: it hands its argument back unchanged.
namespace utils
{
    public static class code
    {
        public static string decode(string s)
        {
            return s;
        }
    }
}
