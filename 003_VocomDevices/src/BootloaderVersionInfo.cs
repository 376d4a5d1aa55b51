/*
 * Parses a U-Boot bootloader banner into version, revision and build date and time, either from a
 * given string or from the first banner found in a file read as text. The static extractor cuts
 * the text from the marker to the next closing parenthesis and passes it to the constructor, which
 * does all the splitting.
 */
using System;
using System.IO;
using System.Text;

namespace VocomDevices
{
    public class BootloaderVersionInfo
    {
        const string UBOOT = "U-Boot";
        const string REV = "Rev:";

        public string BootloaderVersionRaw { get; }
        public string BootloaderVersion { get; }
        public string BootloaderVersionEx { get; }
        public string BootloaderRevision { get; }
        public string BootloaderCreationDate { get; }
        public string BootloaderCreationTime { get; }

        public BootloaderVersionInfo(string bootLoaderVersionString)
        {
            BootloaderVersionRaw = bootLoaderVersionString;
            // Must leave exactly three pieces, e.g. "U-Boot 2013.01-a Rev:7 (Jan 1 2020 - 10:00)"
            // gives "2013.01-a", "7" and the date-time.
            var spl = bootLoaderVersionString.Split(new[] { UBOOT, REV, "(", ")" }, StringSplitOptions.RemoveEmptyEntries);
            if (spl.Length != 3)
                throw new InvalidOperationException("Unknown U-Boot version input");
            BootloaderVersionEx = spl[0].Trim();
            // Keeps only the text before the first hyphen, so "2013.01-a" becomes "2013.01".
            BootloaderVersion = BootloaderVersionEx.Split(new[] { '-' })[0].Trim();
            BootloaderRevision = spl[1].Trim();
            // Without a hyphen in the date-time piece, reading timeSplit[1] throws
            // IndexOutOfRangeException.
            string[] timeSplit = spl[2].Split(new[] { '-' });
            BootloaderCreationDate = timeSplit[0].Trim();
            BootloaderCreationTime = timeSplit[1].Trim();
        }

        /// <summary>
        /// Extract bootloader version information from bin file
        /// </summary>
        public static BootloaderVersionInfo ExtractVersionInfoFromBin(string path)
        {
            // Reads the whole file as text in the system default encoding, with byte-order-mark
            // detection off.
            using (var sr = new StreamReader(path, Encoding.Default, false))
            {
                string s = sr.ReadToEnd();
                int stf = s.IndexOf(UBOOT);
                if(stf>=0)
                {
                    // The closing parenthesis is kept in the substring so the constructor's split
                    // sees the complete banner.
                    int eof = s.IndexOf(")", stf);
                    if (eof > stf)
                    {
                        return new BootloaderVersionInfo(s.Substring(stf, eof - stf + 1));
                    }
                }
            }
            throw new InvalidOperationException("Unknown U-Boot binary input");
        }
    }
}
