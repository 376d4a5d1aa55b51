using System.IO;

namespace LorreLor
{
    /// <summary>
    /// Reads the file a configuration library call wrote (error memory, self-test log) together
    /// with the call's result. Without a successful result there is nothing to read; a successful
    /// call that left no file gives FileAccessError. The file is temporary and belongs to the
    /// reader: disposing the reader deletes it.
    /// </summary>
    public class ConfigApiStreamReader : StreamReader
    {
        private readonly string fileName;

        public ConfigApiStreamReader(ConfigApiResult result, string fileName)
            : base(Open(ref result, fileName))
        {
            Result = result;
            this.fileName = fileName;
        }

        public ConfigApiResult Result { get; }

        private static Stream Open(ref ConfigApiResult result, string fileName)
        {
            if (result != ConfigApiResult.Success)
            {
                return Stream.Null;
            }
            try
            {
                return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (System.Exception ex) when (ex is IOException || ex is System.UnauthorizedAccessException || ex is System.ArgumentException)
            {
                result = ConfigApiResult.FileAccessError;
                return Stream.Null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            try
            {
                if (disposing && !string.IsNullOrEmpty(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch
            {
            }
        }
    }
}
