/*
 * Deletes the BExPrecalc folder under the system temp path, together with everything in it, if
 * that folder exists.
 */
using System.IO;

namespace com.sap.bi.et.precalculation
{
    public class BExFileUtilities
    {
        private const string cTempFolder = "BExPrecalc";

        public static void Dispose()
        {
            string folder = Path.Combine(Path.GetTempPath(), cTempFolder);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}
