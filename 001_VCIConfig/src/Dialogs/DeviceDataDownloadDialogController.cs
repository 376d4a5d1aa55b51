/*
 * Builds one ZIP of diagnostic logs for a device when the dialog's OK action runs. It first picks
 * a target folder: the default under local application data, or else one the user browses to. It
 * then creates a stamped working folder with two subfolders, downloads the device's service-data
 * archive into it and unpacks it (or copies it whole when it is encrypted), and copies recent
 * Windows-side log files beside it. Finally it zips the working folder into the target folder and
 * opens the result in Explorer. A Designator created once in the constructor supplies every name,
 * so they share one serial number and timestamp, and each step reports through SetError, which
 * keeps only the first failure in Result and ResultMessage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

using System.IO.Compression;
using VocomDevices.Compression;
using LorreLor;
using LorreLor.Settings;
using VocomViewModel.Wpf;

using VCIConfig.LangResources;

namespace VCIConfig.Dialogs
{
    internal class DeviceDataDownloadDialogController
    {
        // ===== Definitions =====

        private class DescendingLastWriteTimeComparer : IComparer<FileInfo>
        {
            /// <summary>
            /// Swaps the operands, so a sort with this comparer puts the most recently written file
            /// first.
            /// </summary>
            public int Compare(FileInfo x, FileInfo y)
            {
                return y.LastWriteTime.CompareTo(x.LastWriteTime);
            }
        }

        private class Designator
        {
            public Designator(string serialNumber)
            {
                SerialNumber = serialNumber;
                // Fixed once per Designator, so the archive and the working folder of one download
                // carry the same stamp; the format uses only dashes and underscores, so it is
                // valid in file names and sorts chronologically as text.
                Timestamp = DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
            }

            private string SerialNumber { get; }
            private string Timestamp { get; }

            public string DefaultTargetFolder
            {
                get
                {
                    // Recomputed on every read; GetDefaultTargetFolder creates the folder when it
                    // is missing.
                    var parentFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    return Path.Combine(parentFolder, "TALRIRIX_TORBERA_GmbH\\Communication Unit VOCOM II\\Logs");
                }
            }

            // The suite's common log folder, where the drivers and the programs write their logs.
            public string RP1210LogsFolder => LorreLor.Logging.ManagedLogOut.LogFolder;

            /// <summary>
            /// Name of the archive the device gate writes into the working folder;
            /// UnzipDeviceLogFiles deletes it once its contents are in place.
            /// </summary>
            public string ServiceDataLogFileName => string.Concat("VocomII_ServiceData_", SerialNumber, "_", Timestamp, ".zip");
            /// <summary>
            /// Also the base name of the final archive, since ZipMergedLogFiles appends .zip to the
            /// working folder's name.
            /// </summary>
            public string WorkingFolderName => string.Concat("VocomII_Logs_", SerialNumber, "_", Timestamp);
            /// <summary>
            /// Subfolder for the device's files; CreateWorkingFolder creates it and the Windows one
            /// below.
            /// </summary>
            public string TargetDeviceLogsFolderName => "Vocom II Device";
            public string TargetRP1210LogsFolderName => "Vocom II Windows";
        }

        // ===== Members =====

        readonly Designator designator;
        /// <summary>
        /// The folder lookup and the folder browser are run through this dispatcher, so they
        /// execute on its thread even when the OK action is called from a worker thread.
        /// </summary>
        readonly Dispatcher m_dDispatcher;

        // ===== Properties =====

        public MaterialDialogViewModel ViewModel { get; }
        /// <summary>
        /// Starts as Passed and is changed at most once, by the first failing SetError call.
        /// </summary>
        public ConfigApiResult Result { get; private set; } = ConfigApiResult.Passed;
        public string ResultMessage { get; private set; } = string.Empty;
        /// <summary>
        /// Set only when the ZIP is both created and shown in Explorer.
        /// </summary>
        public string TargetOutputFilename { get; private set; } = string.Empty;
        /// <summary>
        /// Set only when zipping fails after at least one source succeeded; it then points to the
        /// working folder that was opened instead.
        /// </summary>
        public string TargetOutputFolder { get; private set; } = string.Empty;

        // ===== [Con|De]structors =====

        public DeviceDataDownloadDialogController(FrameworkMaster master, Dispatcher _dDispatcher)
        {
            if (master == null)
            { throw new ArgumentNullException(nameof(master), "Framework master must not be null"); }

            if (_dDispatcher == null)
            { throw new ArgumentNullException(nameof(_dDispatcher), "Dispatcher must not be null"); }
            m_dDispatcher = _dDispatcher;

            var title = Resources.Download;
            var msgs = new []
            {
                Resources.MsgDeviceDataDownload
            };

            // MaterialDialog.PerformOkClick uses the bool returned by DownloadCopyMergeWorkHorse
            // as the dialog result.
            ViewModel = MaterialDialog.CreateVM(master).SetContent(title, msgs)
                        .SetOkButton(Resources.DownloadButton)
                        .SetOkButtonAction(DownloadCopyMergeWorkHorse);

            // Built after the view model so the serial number can be read from it; the timestamp
            // is therefore taken when the dialog is created, not when OK is pressed.
            designator = new Designator(ViewModel.SerialNumber);
        }

        // ===== Methods =====

        private bool DownloadCopyMergeWorkHorse(MaterialDialogViewModel vm)
        {
            // Returns true only when download and unzip, gathering and packaging all pass; a
            // partial success still leaves output (a ZIP or an opened working folder) but returns
            // false.
            string targetFolder = null;
            string workingFolder = null;
            m_dDispatcher?.Invoke(() => {
                // The default folder is tried with setError false, so a failure there does not
                // become the reported Result when the user fallback below can still succeed.
                targetFolder = GetDefaultTargetFolder(false);
                if (!string.IsNullOrEmpty(targetFolder))
                {
                    workingFolder = CreateWorkingFolder(targetFolder, false);
                    // If the working folder cannot be made under the default, clearing
                    // targetFolder sends control to the folder browser.
                    if (string.IsNullOrEmpty(workingFolder))
                    { targetFolder = null; }
                }

                if (string.IsNullOrEmpty(targetFolder))
                {
                    // A cancelled or invalid choice leaves targetFolder null, and the method
                    // returns false before anything is downloaded.
                    targetFolder = GetTargetFolderAskUser(true);
                    if (!string.IsNullOrEmpty(targetFolder))
                    {
                        workingFolder = CreateWorkingFolder(targetFolder, true);
                    }
                }
            });

            if (string.IsNullOrEmpty(targetFolder) || string.IsNullOrEmpty(workingFolder))
            { return false; }


            var title = Resources.Download;
            var msgs = new [] {
                Resources.MsgDeviceDataDownloading
            };

            vm.SetWaitContent(title, msgs);

            string downloadedFilename;
            // The && short-circuits, so unzipping is skipped when the download fails and there is
            // no archive to open.
            var downloadSucceeded = CheckResult(DownloadDeviceLogFiles(workingFolder, out downloadedFilename)) &&
                                    CheckResult(UnzipDeviceLogFiles(workingFolder, downloadedFilename));

            // Runs whatever the device download did, so Windows logs are still collected when the
            // device cannot be read.
            var gatherSucceeded = CheckResult(GatherWindowsLogFiles(workingFolder));

            var dResultPackaging = false;
            // With both sources failed, nothing is packaged or shown and the working folder stays
            // as created.
            if (downloadSucceeded || gatherSucceeded)
            {
                string targetOutputFilename;
                dResultPackaging = CheckResult(ZipMergedLogFiles(targetFolder, workingFolder, out targetOutputFilename));
                if (dResultPackaging)
                {
                    dResultPackaging = CheckResult(PresentFile(targetOutputFilename));
                    if (dResultPackaging)
                    {
                        TargetOutputFilename = targetOutputFilename;
                    }
                }
                else
                {
                    // When packaging fails the working folder is opened instead, so the collected
                    // files are still reachable.
                    CheckResult(PresentFolder(workingFolder));
                    TargetOutputFolder = workingFolder;
                }
            }

            return dResultPackaging && downloadSucceeded && gatherSucceeded;
        }

        /// <summary>
        /// Public with setError defaulting to true; the download path passes false because a
        /// failure here is followed by the user fallback.
        /// </summary>
        public string GetDefaultTargetFolder(bool setError = true)
        {
            var targetFolder = designator.DefaultTargetFolder;

            try
            {
                if (!Directory.Exists(targetFolder))
                {
                    Directory.CreateDirectory(targetFolder);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Error accessing download folder.", ex);

                if (setError)
                { SetError(ConfigApiResult.FileAccessError, ex.Message); }

                // Null marks failure; the caller treats null and empty alike.
                targetFolder = null;
            }

            return targetFolder;
        }

        private string GetTargetFolderAskUser(bool setError = true)
        {
            string targetFolder = null;

            try
            {
                // The using declaration disposes the browser when the try block ends.
                using var selectFolder = new FolderBrowserDialog();
                var dialogResult = selectFolder.ShowDialog();
                if (dialogResult == DialogResult.OK)
                {
                    // Cancel, an empty path or a path that does not exist all leave the result
                    // null.
                    if (!string.IsNullOrWhiteSpace(selectFolder.SelectedPath) &&
                        Directory.Exists(selectFolder.SelectedPath))
                    {
                        targetFolder = selectFolder.SelectedPath;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Error selecting target folder.", ex);

                if (setError)
                { SetError(ConfigApiResult.FileAccessError, ex.Message); }
            }

            return targetFolder;
        }

        private string CreateWorkingFolder(string targetFolder, bool setError = true)
        {
            string workingFolder = Path.Combine(targetFolder, designator.WorkingFolderName);

            try
            {
                // CreateDirectory does not fail on an existing folder, so running this again for
                // the same target reuses what is there.
                Directory.CreateDirectory(workingFolder);
                Directory.CreateDirectory(Path.Combine(workingFolder, designator.TargetDeviceLogsFolderName));
                Directory.CreateDirectory(Path.Combine(workingFolder, designator.TargetRP1210LogsFolderName));
            }
            catch (Exception ex)
            {
                Logger.Exception("Error creating working folder.", ex);

                if (setError)
                { SetError(ConfigApiResult.FileAccessError, ex.Message); }

                workingFolder = null;
            }

            return workingFolder;
        }

        private ConfigApiResult DownloadDeviceLogFiles(string workingFolder, out string downloadedFilename)
        {
            downloadedFilename = Path.Combine(workingFolder, designator.ServiceDataLogFileName);
            // The out path is set before the call so the caller knows where the archive was
            // written.
            return ViewModel.Master.mVocom2DeviceGate.GetServiceData(ViewModel.SerialNumber, downloadedFilename);
        }

        private bool IsZipFilePasswordProtected(string zipFilename)
        {
            // Reading one byte from each non-empty entry for which IsDirectory() is false makes
            // the decompressor raise InvalidDataException on encrypted data; any other exception,
            // such as an unreadable file, is logged and reported as not protected, leaving
            // UnzipDeviceLogFiles to fail on its own open.
            var isPasswordProtected = false;

            try
            {
                using (var archive = ZipFile.OpenRead(zipFilename))
                {
                    foreach (var zipArchiveEntry in archive.Entries)
                    {
                        if (!zipArchiveEntry.IsDirectory() && zipArchiveEntry.Length > 0)
                        {
                            using (var stream = zipArchiveEntry.Open())
                            {
                                stream.ReadByte(); // this throws an InvalidDataException when the ZIP archive is password protected
                            }
                        }
                    }
                }
            }
            catch (InvalidDataException ex)
            {
                Logger.Warning($"The ZIP file is password protected: {ex.Message}", nameof(IsZipFilePasswordProtected));
                isPasswordProtected = true;
            }
            catch (Exception ex)
            {
                Logger.Warning($"{nameof(IsZipFilePasswordProtected)} reports {ex.Message}", nameof(IsZipFilePasswordProtected));
            }

            return isPasswordProtected;
        }

        private ConfigApiResult UnzipDeviceLogFiles(string workingFolder, string downloadedFilename)
        {
            try
            {
                // For password protected files, simply copy the downloaded zip
                if (IsZipFilePasswordProtected(downloadedFilename))
                {
                    // An encrypted archive cannot be extracted, so it is copied whole into the
                    // device subfolder under its own name.
                    File.Copy(downloadedFilename, Path.Combine(workingFolder, designator.TargetDeviceLogsFolderName, Path.GetFileName(downloadedFilename)));
                }
                else
                {
                    using (var archive = ZipFile.OpenRead(downloadedFilename))
                    {
                        // ExtractToDirectory without overwrite throws when a target file already
                        // exists, which the catch reports as General_Error.
                        archive.ExtractToDirectory(Path.Combine(workingFolder, designator.TargetDeviceLogsFolderName));
                    }
                }

                // Deleted only after its contents are in the device subfolder, so the archive does
                // not appear twice in the final ZIP.
                SafeDeleteFile(downloadedFilename);
                return ConfigApiResult.Passed;
            }
            catch (Exception ex)
            {
                Logger.Exception("Error extracting ZIP file.", ex);
                return SetError(ConfigApiResult.General_Error, ex.Message);
            }
        }

        private ConfigApiResult GatherWindowsLogFiles(string workingFolder)
        {
            try
            {
                var rp1210FolderInfo = new DirectoryInfo(designator.RP1210LogsFolder);
                if (!rp1210FolderInfo.Exists)
                {
                    // A missing log folder is not an error: nothing is gathered.
                    return ConfigApiResult.Passed;
                }

                var logFileInfoList = rp1210FolderInfo.EnumerateFiles().ToList();
                logFileInfoList.Sort(new DescendingLastWriteTimeComparer());

                // The loop keeps files from the newest gatherLogDays distinct write dates but
                // never fewer than gatherLogMinFiles files.
                var gatherLogDays = Vocom2Registry.GatherLogDays;
                var gatherLogMinFiles = Vocom2Registry.GatherLogMinFiles;
                var diffDays = 0;
                var lastWriteTimeDay = DateTime.MinValue;
                for (var idx = 0; idx < logFileInfoList.Count; idx++)
                {
                    if (lastWriteTimeDay != logFileInfoList[idx].LastWriteTime.Date)
                    {
                        ++diffDays;
                        lastWriteTimeDay = logFileInfoList[idx].LastWriteTime.Date;
                    }
                    // Days count distinct dates that have files, not calendar span. Example with
                    // gatherLogDays 2 and gatherLogMinFiles 3, dates D, D, D-1, D-3, D-4: at idx 3
                    // diffDays is 3, 3 > 2 and 3 >= 3, so three files are kept. With
                    // gatherLogMinFiles 5 the test never holds and all five stay.
                    if (diffDays > gatherLogDays && idx >= gatherLogMinFiles)
                    {
                        logFileInfoList.RemoveRange(idx, logFileInfoList.Count - idx);
                        break;
                    }
                }

                foreach (var logFileInfo in logFileInfoList)
                {
                    var dstFilename = Path.Combine(workingFolder, designator.TargetRP1210LogsFolderName, logFileInfo.Name);
                    // A failing copy stops the remaining copies and is reported as
                    // FileAccessError.
                    logFileInfo.CopyTo(dstFilename);
                }
                return ConfigApiResult.Passed;
            }
            catch (Exception ex)
            {
                Logger.Exception("GatherWindowsLogFiles failed.", ex);
                return SetError(ConfigApiResult.FileAccessError, ex.Message);
            }
        }

        private ConfigApiResult ZipMergedLogFiles(string targetFolder, string workingFolder, out string targetOutputFilename)
        {
            try
            {
                // The archive sits beside the working folder in the target folder, not inside the
                // folder being zipped.
                targetOutputFilename = Path.Combine(targetFolder, Path.GetFileName(workingFolder) + ".zip");
                ZipFile.CreateFromDirectory(workingFolder, targetOutputFilename);
                // The working folder is removed only after the archive has been written.
                SafeDeleteDirectory(workingFolder);
                return ConfigApiResult.Passed;
            }
            catch (Exception ex)
            {
                Logger.Exception("Error creating ZIP file.", ex);
                targetOutputFilename = null;
                // Any failure here, whatever its cause, is reported as DiskFullError.
                return SetError(ConfigApiResult.DiskFullError, ex.Message);
            }
        }

        private ConfigApiResult PresentFile(string targetFilename)
        {
            try
            {
                // The /select, switch opens Explorer with the file highlighted; the Process is
                // disposed at once because only the launch matters.
                Process.Start("explorer.exe", "/select,\"" + targetFilename + "\"")?.Dispose();
                return ConfigApiResult.Passed;
            }
            catch (Exception ex)
            {
                Logger.Warning($"Error presenting ZIP file in explorer: {ex.Message}");
                return SetError(ConfigApiResult.MaxRetryError, ex.Message);
            }
        }

        private ConfigApiResult PresentFolder(string targetFolder)
        {
            try
            {
                Process.Start("explorer.exe", "\"" + targetFolder + "\"")?.Dispose();
                return ConfigApiResult.Passed;
            }
            catch (Exception ex)
            {
                Logger.Warning($"Error presenting folder in explorer: {ex.Message}");
                return SetError(ConfigApiResult.MaxRetryError, ex.Message);
            }
        }

        private static void SafeDeleteFile(string file)
        {
            // Up to five attempts one second apart, for failures such as a file still held open; a
            // missing file ends the loop, and the fifth failure rethrows to the caller.
            var retries = 5;
            while (true)
            {
                try
                {
                    File.Delete(file);
                    break;
                }
                catch (FileNotFoundException)
                {
                    // ignore, file doesn't exist
                    break;
                }
                catch
                {
                    if (--retries == 0)
                    {
                        throw;
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        private static void SafeDeleteDirectory(string directory)
        {
            // Same retry scheme as SafeDeleteFile, with a recursive delete of the whole tree.
            int retries = 5;
            while (true)
            {
                try
                {
                    Directory.Delete(directory, true);
                    break;
                }
                catch (DirectoryNotFoundException)
                {
                    // ignore, directory doesn't exist
                    break;
                }
                catch
                {
                    if (--retries == 0)
                    {
                        throw;
                    }

                    Thread.Sleep(1000);
                }
            }
        }

        private bool CheckResult(ConfigApiResult result)
        {
            // Records a failure with the text "General Error" only if nothing was recorded yet, so
            // a step that already called SetError keeps its own message; a device gate failure
            // from DownloadDeviceLogFiles, which never calls SetError, gets this text.
            return SetError(result, "General Error") == ConfigApiResult.Passed;
        }

        private ConfigApiResult SetError(ConfigApiResult result, string resultMessage)
        {
            // Later failures and Passed never overwrite the first recorded failure.
            if (result != ConfigApiResult.Passed && Result == ConfigApiResult.Passed)
            {
                Result = result;
                ResultMessage = resultMessage;
            }

            return result;
        }
    }
}
