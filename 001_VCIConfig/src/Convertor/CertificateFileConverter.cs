/*
 * Lets a certificate file be handed to a parser that only reads Base64 text. The constructor
 * decides once whether a temporary Base64 copy is needed and creates it. CertificateFile then
 * gives that copy, or the original path when no copy exists or creating it failed. Callers should
 * read CertificateFile while the object is alive and dispose it afterwards, because Dispose
 * deletes the temporary copy.
 */
using System;
using System.Text;

namespace VCIConfig.Convertor
{
    // Converter to support both, Base64-encoded and binary certificates
    // Underlying client certificate parser can import Base64 encoded files (extension .cer)
    //   which is the supported format for android devices
    // But on Windows certificates are provided in a binary format which is either:
    // Personal Information Exchange (*.p12, *.pfx) or P7B (PKCS#7) files.
    //   The P7B has the recommended type (*.cer)
    internal class CertificateFileConverter : IDisposable
    {
        /// <summary>
        /// The fallback to the original path also covers a failed conversion, since
        /// ConvertToBase64EncodedFile returns null in that case.
        /// </summary>
        public string CertificateFile => TemporaryCertificateFile ?? OriginalCertificateFile;

        public string OriginalCertificateFile { get; }
        public string TemporaryCertificateFile { get; }

        public CertificateFileConverter(string certificateFilePath, LorreLor.Data.WlanAuthType authType)
        {
            OriginalCertificateFile = certificateFilePath;
            // A copy is made only for EapTlsPsk and only when the file does not decode as Base64.
            // A missing file also fails the Base64 check, so conversion is tried, fails to open
            // the file and leaves the property null.
            TemporaryCertificateFile = authType == LorreLor.Data.WlanAuthType.EapTlsPsk && !CheckIsBase64EncodedFile(certificateFilePath) ? ConvertToBase64EncodedFile(certificateFilePath) : null;
        }

        public void Dispose()
        {
            // When no copy was made the path is null, and the cleanup helper ignores it.
            CleanupBase64EncodedFile(TemporaryCertificateFile);
        }

        #region Private Members

        private static bool CheckIsBase64EncodedFile(string certificateFile)
        {
            // Any exception in the block, whether from opening the file or from decoding it, turns
            // the result to false.
            var result = true;
            try
            {
                // Encoding.Default is used unless the reader finds a byte order mark, because the
                // last argument turns BOM detection on.
                using (var reader = new System.IO.StreamReader(certificateFile, Encoding.Default, true))
                {
                    // build certificate base64 chunk
                    var chunk = new StringBuilder();
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        // Blank lines and lines starting with "--" are skipped, so the
                        // "-----BEGIN/END ...-----" marker lines are not part of the decoded text.
                        // A binary file usually contains characters outside the Base64 alphabet,
                        // so decoding it throws and the method returns false.
                        if (!string.IsNullOrEmpty(line) && !line.StartsWith("--"))
                        {
                            chunk.Append(line);
                        }
                    }

                    // decode base64
                    Convert.FromBase64String(chunk.ToString());
                }
            }
            catch (Exception ex)
            {
                // A non-Base64 file is the expected case for binary certificates, so it is logged
                // at debug level rather than as an error.
                Logger.Debug("File is not BASE64-encoded: " + ex.Message, nameof(CheckIsBase64EncodedFile));
                result = false;
            }

            return result;
        }

        private static string ConvertToBase64EncodedFile(string certificateFile)
        {
            string result = null;
            try
            {
                // create temporary file
                result = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".cer"); // IMPORTANT: Always use valid extension for certificate parsing
                // The temp path is assigned before the source is opened, so a failure at any later
                // point can still reach the cleanup of a partly written file.
                using (var file = new System.IO.FileStream(certificateFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    // read certificate
                    var bytes = new byte[file.Length];
                    // The whole certificate is read into one buffer sized from the file length.
                    file.Read(bytes, 0, bytes.Length);
                    // InsertLineBreaks splits the output into lines of 76 characters, which
                    // matches the wrapped text layout the reader in CheckIsBase64EncodedFile skips
                    // markers around.
                    var base64 = Convert.ToBase64String(bytes, Base64FormattingOptions.InsertLineBreaks);

                    using (var writer = new System.IO.StreamWriter(result, false, Encoding.ASCII))
                    {
                        // The BEGIN and END markers give the output the PEM-style layout of a .cer
                        // text certificate, written as ASCII.
                        writer.WriteLine("-----BEGIN CERTIFICATE-----");
                        writer.WriteLine(base64);
                        writer.WriteLine("-----END CERTIFICATE-----");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Creating BASE64-encoded certificate file failed.", ex, nameof(ConvertToBase64EncodedFile));
                // Deletes the temp file if it got created, and returning null makes
                // CertificateFile fall back to the original path.
                CleanupBase64EncodedFile(result);
                result = null;
            }

            return result;
        }

        private static void CleanupBase64EncodedFile(string encodedCertificateFile)
        {
            try
            {
                // Null or empty paths and files that are already gone are skipped, and any delete
                // error is swallowed, so Dispose does not throw from here.
                if (!string.IsNullOrEmpty(encodedCertificateFile) && System.IO.File.Exists(encodedCertificateFile))
                {
                    System.IO.File.Delete(encodedCertificateFile);
                }
            }
            catch
            {
            }
        }

        #endregion        
    }
}
