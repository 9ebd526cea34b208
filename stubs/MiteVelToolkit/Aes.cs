// Stand-in for the maker's toolkit class Aes. The product keeps the list it reads (the graphics update
// list) encrypted from its users; this stand-in holds no decoder and yields no content, so the callers
// take the path of an empty list.
namespace MiteVel.Utilities
{
    public static class Aes
    {
        public static string GetDecryptedContent(string path)
        {
            return string.Empty;
        }
    }
}
