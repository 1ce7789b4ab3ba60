/*
 * Forwards file-name cleaning to the shared Parser utility method.
 */
namespace Configuration
{
    internal class Utils
    {
        public static string MakeValidFileName(string name)
        {
            return Parser.Utils.MakeValidFileName(name);
        }
    }
}
