/*
 * Reports a file as locked when it cannot be opened exclusively for reading; any IOException
 * counts, including a missing file, while other exceptions such as access denial propagate.
 */
using DevExpress.Pdf;
using System.IO;

namespace lifelineweb_addons
{
    public static class Utils
    {
        public static bool IsFileLocked(FileInfo file)
        {
            try
            {
                using (FileStream stream = file.Open(FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                return true;
            }
            //file is not locked
            return false;
        }

    }
}
