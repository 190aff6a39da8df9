// Stand-in for the program's hidden string table (see README).
// The texts behind the ids are not in this repository: every id reads as empty text, and nothing decodes them.
namespace App
{
    public static class EncodedStringTable
    {
        public static string ReadString(int id)
        {
            return string.Empty;
        }
    }
}
