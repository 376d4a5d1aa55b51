/*
 * Checks the parsing of a bootloader version line into version, extended version, revision,
 * creation date and time, both from a string and from the first such line inside a binary file.
 * Input lacking the parts the parser needs throws InvalidOperationException.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace VocomDevices.Tests
{
    public class BootloaderVersionInfoTests
    {
        const string Version = "U-Boot 2016.03-vcom-2.4 Rev: 1a2b3c (Mar 05 2021 - 14:07:09)";

        [Fact]
        public void VersionStringIsSplitIntoItsParts()
        {
            var info = new BootloaderVersionInfo(Version);
            // The extended version is the whole token after the first word; the short version
            // stops at its first dash.
            Assert.Equal("2016.03-vcom-2.4", info.BootloaderVersionEx);
            Assert.Equal("2016.03", info.BootloaderVersion);
            Assert.Equal("1a2b3c", info.BootloaderRevision);
            Assert.Equal("Mar 05 2021", info.BootloaderCreationDate);
            Assert.Equal("14:07:09", info.BootloaderCreationTime);
        }

        [Fact]
        public void VersionIsFoundInsideABinFile()
        {
            string path = Path.GetTempFileName();
            // The line sits between binary bytes and text with its own parentheses, so the parser
            // has to locate the version line itself rather than the first parenthesis.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("\u0001\u0002garbage(x) " + Version + " trailing)"));
            Assert.Equal("1a2b3c", BootloaderVersionInfo.ExtractVersionInfoFromBin(path).BootloaderRevision);
            File.WriteAllText(path, "no boot loader here");
            Assert.Throws<InvalidOperationException>(() => BootloaderVersionInfo.ExtractVersionInfoFromBin(path));
            File.Delete(path);
        }

        [Fact]
        public void BadInputIsRefused()
        {
            // A line without the revision part is refused.
            Assert.Throws<InvalidOperationException>(() => new BootloaderVersionInfo("U-Boot 2016.03 (Mar 05 2021)"));
        }
    }
}
