/*
 * Reads the boot and application firmware versions and file names from a VERSION_INFO entry inside
 * a firmware zip. The static entry point finds that entry by file name, copies it into memory, and
 * parses it line by line. It throws when the entry or either version/file pair is missing, so a
 * returned object always has all four values set.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;

namespace VocomDevices
{
    public class FirmwareVersionInfo
    {
        private const string VERSION_INFO = "VERSION_INFO";
        private const string BOOT = "BOOT";
        private const string APP = "APP";

        public string BootFirmwareVersion { get; }
        public string BootFirmwareFile { get; }
        public string AppFirmwareVersion { get; }
        public string AppFirmwareFile { get; }

        /// <summary>
        /// Each line is split on '=' or ':' and is used only if that gives exactly three parts;
        /// "APP=2.1.0:app.bin" sets AppFirmwareVersion "2.1.0" and AppFirmwareFile "app.bin". Keys
        /// are matched case-sensitively, a later line overrides an earlier one, and any line with
        /// an extra separator is skipped. Disposing the reader also closes the stream that was
        /// passed in.
        /// </summary>
        public FirmwareVersionInfo(Stream firmwareVersionStream)
        {
            using (StreamReader reader = new StreamReader(firmwareVersionStream, Encoding.UTF8))
            {
                while (!reader.EndOfStream)
                {
                    string[] parts = reader.ReadLine().Split('=', ':');
                    if (parts.Length == 3)
                    {
                        switch (parts[0])
                        {
                            case BOOT:
                                this.BootFirmwareVersion = parts[1];
                                this.BootFirmwareFile = parts[2];
                                break;

                            case APP:
                                this.AppFirmwareVersion = parts[1];
                                this.AppFirmwareFile = parts[2];
                                break;
                        }
                    }
                }
            }
        }

        public static FirmwareVersionInfo ExtractFirmwareVersionInfoFromZip(string path)
        {
            using (Stream versionInfoStream = ExtractFileStreamFromZip(path, VERSION_INFO))
            {
                if (null == versionInfoStream) throw new FileNotFoundException(string.Format("Resource {0} could not be found inside firmware file {1}", VERSION_INFO, Path.GetFileName(path)));
                FirmwareVersionInfo versionInfo = new FirmwareVersionInfo(versionInfoStream);
                if (string.IsNullOrEmpty(versionInfo.BootFirmwareVersion) || string.IsNullOrEmpty(versionInfo.BootFirmwareFile)) throw new FileNotFoundException(string.Format("Resource {0} could not be found inside firmware file {1}", BOOT, Path.GetFileName(path)));
                if (string.IsNullOrEmpty(versionInfo.AppFirmwareVersion) || string.IsNullOrEmpty(versionInfo.AppFirmwareFile)) throw new FileNotFoundException(string.Format("Resource {0} could not be found inside firmware file {1}", APP, Path.GetFileName(path)));
                return versionInfo;
            }
        }

        /// <summary>
        /// Matches on the entry's file name alone, ignoring its folder, and takes the first match.
        /// The entry is copied into a buffer of its uncompressed size, and the position is rewound
        /// so that reading starts at the first byte. The copy stays usable after the zip is closed,
        /// and null is returned when no entry matches.
        /// </summary>
        internal static Stream ExtractFileStreamFromZip(string path, string file)
        {
            MemoryStream ms = null;
            using (ZipFile zip = ZipFile.Read(path))
            {
                foreach (var entry in zip.Entries)
                {
                    if (!entry.IsDirectory && Path.GetFileName(entry.FileName) == file)
                    {
                        ms = new MemoryStream(new byte[entry.UncompressedSize], true);
                        entry.Extract(ms);
                        ms.Position = 0;
                        break;
                    }
                }
            }
            return ms;
        }
    }
}
