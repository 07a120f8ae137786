// Stand-in for the program's hidden-string tables: each hands its key back unchanged as text.
namespace i8ZMilaSgNIYA6yKpo
{
    public static class tXFgUpHdrTVydiieH0
    {
        public static string dESSSle51(int id)
        {
            return id.ToString();
        }
    }
}

namespace g7SSggyoE
{
    public static class fwIi0ZcbvJ5irEtr
    {
        public static string wwFnvmcP129(string s)
        {
            return s;
        }
    }
}

namespace CopyPP
{
    public static class StringTable
    {
        public static string Get(int id)
        {
            return id.ToString();
        }
    }
}
