/*
 * Packs save text into compact strings and spreads long strings over numbered dictionary entries.
 * Text is gzipped and Base64-encoded, or decoded back, with the raw input returned when decoding
 * fails. Long text is cut into fixed-size packages under the key plus an index. The package count
 * can be written at the front of the first package, so a reader knows how many entries to fetch.
 */
namespace Evrivik.RCTM.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Ionic.Zlib;

    public class SaveFileUtils
    {
        //https://msdn.microsoft.com/en-us/library/windows/apps/hh465448.aspx#Roaming_data_limits
        public static readonly int MAX_NUM_PACKAGES_SUPPORTED = 10;

        /// <summary>
        /// Shared scratch space that decompression reads into, 4096 bytes at a time.
        /// </summary>
        private static byte[] buffer = new byte[4096];

        public static string CompressSaveFileString(string input)
        {
            byte[] compressed = Encoding.UTF8.GetBytes(input.Trim());
            using (MemoryStream postCompressionMemoryStream = new MemoryStream()) {
                // The gzip stream is disposed before ToArray so its final block and trailer reach
                // the memory stream.
                using (GZipStream compressor = new GZipStream(postCompressionMemoryStream, CompressionMode.Compress,
                           CompressionLevel.BestCompression)) {
                    compressor.Write(compressed, 0, compressed.Length);
                }

                compressed = postCompressionMemoryStream.ToArray();
            }

            return Convert.ToBase64String(compressed);
        }

        /// <summary>
        /// Text that is not Base64 or not gzip lands in the catch and comes back unchanged, so
        /// uncompressed saves pass through.
        /// </summary>
        public static string DecompressSaveFileString(string input)
        {
            try {
                byte[] compressed = Convert.FromBase64String(input.Trim());
                MemoryStream compressedMemoryStream = new MemoryStream(compressed);
                using (GZipStream decompressor =
                       new GZipStream(compressedMemoryStream, CompressionMode.Decompress, false)) {
                    using (MemoryStream decompressedMemoryStream = new MemoryStream()) {
                        int count = 0;
                        while ((count = decompressor.Read(buffer, 0, buffer.Length)) > 0) {
                            decompressedMemoryStream.Write(buffer, 0, count);
                        }

                        // Writing left the position at the end, so rewind before reading.
                        decompressedMemoryStream.Seek(0, SeekOrigin.Begin);
                        StreamReader reader = new StreamReader(decompressedMemoryStream);
                        string decompressedContent = reader.ReadToEnd();
                        return decompressedContent;
                    }
                }
            }
            catch (Exception) {
                return input;
            }
        }

        /// <summary>
        /// Only checks for non-empty Base64; plain text made of Base64 characters also returns
        /// true.
        /// </summary>
        public static bool IsStringCompressed(string input)
        {
            try {
                byte[] compressed = Convert.FromBase64String(input.Trim());
                if (compressed != null && compressed.Length > 0) {
                    return true;
                }
            }
            catch (Exception) {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Length 10 with size 4 gives chunks of 4, 4 and 2; empty text gives an empty list.
        /// </summary>
        public static List<string> SplitByLength(StringBuilder str, int maxPackageSize)
        {
            List<string> list = new List<string>();
            for (int index = 0; index < str.Length; index += maxPackageSize) {
                list.Add(str.ToString(index, Math.Min(maxPackageSize, str.Length - index)));
            }

            return list;
        }

        /// <summary>
        /// Returns the package count even when it reaches maxNumPackagesSupported and nothing is
        /// written.
        /// </summary>
        public static int AddPackagesToDictionary(Dictionary<string, string> dictionary, StringBuilder key,
            StringBuilder str, int maxNumPackagesSupported, bool appendNumKeyIntoData, int maxPackageSize)
        {
            var packages = SaveFileUtils.SplitByLength(str, maxPackageSize);
            if (packages.Count < maxNumPackagesSupported) {
                string keyAsString = key.ToString();

                //My novel solution is to include the number of packages into their own package.  So, when we read back, we can read only enough packages as we need.
                //It kinda is a form of subpackaging.  (:
                if (appendNumKeyIntoData && packages.Count > 0) {
                    // Three packages make the first one start with "3".
                    packages[0] = packages.Count + packages[0];
                }

                for (int i = 0; i < packages.Count; i++) {
                    // Keys run key0, key1 and so on, overwriting existing values.
                    string keyForThisPart = keyAsString + i;
                    if (!dictionary.ContainsKey(keyForThisPart)) {
                        dictionary.Add(keyForThisPart, string.Empty);
                    }

                    dictionary[keyForThisPart] = packages[i];
                }
            }

            return packages.Count;
        }
    }
}
