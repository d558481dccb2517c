using System;
using System.IO;
using System.IO.Compression;

namespace NetShop.Common
{
    /// <summary>
    /// Packs a folder into a zip file.
    /// </summary>
    public static class Zip
    {
        /// <summary>
        /// Packs every file under folder (paths kept relative to it) into zipFileName, replacing
        /// an older file; false with the reason in errorMsg when it fails.
        /// </summary>
        public static bool PackFiles(string zipFileName, string folder, out string errorMsg)
        {
            errorMsg = string.Empty;
            try
            {
                if (File.Exists(zipFileName))
                {
                    File.Delete(zipFileName);
                }
                ZipFile.CreateFromDirectory(folder, zipFileName, CompressionLevel.Optimal, false);
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = ex.Message;
                return false;
            }
        }
    }
}
