/*
 * Installs WLAN certificates on the device whose serial number is captured at construction, and
 * keeps the infrastructure view model's certificate info in step with the device. LoadCertificate
 * lets the user pick a file, starting in a per-user AppData folder into which the bundled default
 * certificates are copied, and asks for a password for Ttls. InstallCertificate then runs
 * SetCertificate and GetCertificateInformation in a background task under a progress dialog. It
 * refreshes the displayed info, reports the outcome in a snackbar and, on success, keeps a copy of
 * the file in the AppData folder. RestoreRootCertificate installs the first bundled file the same
 * way. UpdateCertificateData downloads certificate info only when the view model says its cached
 * copy is stale.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using LorreLor;
using LorreLor.Data;
using lre = VCIConfig.LangResources.Resources;
using VCIConfig.Convertor;
using VCIConfig.Dialogs;

namespace VCIConfig.ViewModel
{
    internal class CertificateInfoController
    {
        private readonly FrameworkMaster master;
        private readonly FrameworkElement owner;
        private readonly MainWindowViewModel mmvmViewModel;
        /// <summary>
        /// Only the Infra part of the WLAN view model is kept. The serial number is also copied
        /// once, so a later change in the view model is not seen here.
        /// </summary>
        private readonly WlanInfraConfigurationViewModel viewModel;
        private readonly string serialNumber;

        public CertificateInfoController(FrameworkMaster master, FrameworkElement owner, MainWindowViewModel mmvmViewModel, WlanConfigurationViewModel viewModel)
        {
            this.master = master;
            this.owner = owner;
            this.mmvmViewModel = mmvmViewModel;
            this.viewModel = viewModel.Infra;
            this.serialNumber = viewModel.SerialNumber;
        }

        /// <summary>
        /// Returns the per-user certificate folder under LocalApplicationData, creating it if
        /// needed. Returns null if creation throws.
        /// </summary>
        private string GetCertFolder()
        {
            // create folder in AppData
            string appData = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string certFolder = System.IO.Path.Combine(appData, "TALRIRIX_TORBERA_GmbH\\Communication Unit VOCOM II\\Certificate");
            if (!System.IO.Directory.Exists(certFolder))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(certFolder);
                }
                catch (Exception ex)
                {
                    Logger.Exception("Error creating Certificate folder.", ex, Logger.Actual());
                    certFolder = null;
                }
            }

            return certFolder;
        }

        /// <summary>
        /// Copies every file from the "Certificate" folder beside the entry assembly into
        /// certFolder. Missing targets are always copied. Existing ones are overwritten only when
        /// update is set and the source is newer. A failed file marks the result false, but the
        /// remaining files are still tried. A missing source folder also returns false.
        /// </summary>
        private bool PrepareCertFolder(string certFolder, bool update)
        {
            bool completed = true;
            try
            {
                // copy default certificate files to AppData
                System.IO.DirectoryInfo sourceFolder = new System.IO.DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Certificate"));
                if (sourceFolder.Exists)
                {
                    foreach (System.IO.FileInfo sourceFile in sourceFolder.EnumerateFiles())
                    {
                        try
                        {
                            System.IO.FileInfo targetFile = new System.IO.FileInfo(System.IO.Path.Combine(certFolder, sourceFile.Name));
                            if (!targetFile.Exists || (update && (sourceFile.LastWriteTime.CompareTo(targetFile.LastWriteTime) > 0)))
                            {
                                Logger.Info("Updating certificate file \"" + targetFile.FullName + "\"", Logger.Actual());
                                sourceFile.CopyTo(targetFile.FullName, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception("Error copying source file \"" + sourceFile.FullName + "\" to folder \"" + certFolder + "\".", ex, Logger.Actual());
                            completed = false;
                        }
                    }
                }
                else
                {
                    completed = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Error preparing certificate folder.", ex, Logger.Actual());
                completed = false;
            }

            return completed;
        }

        private string PrepareCertFolder()
        {
            string certFolder = GetCertFolder();
            if (!string.IsNullOrEmpty(certFolder))
            {
                // The overwrite pass runs until it once completes fully. The flag is stored only
                // when every copy succeeded, so a partial failure retries on the next call.
                bool update = !Generics.Utils.PropertiesSettingsUtil.DefaultCertificateUpdated;
                bool completed = PrepareCertFolder(certFolder, update);
                if (update && completed)
                {
                    Generics.Utils.PropertiesSettingsUtil.DefaultCertificateUpdated = true;
                }
            }

            // The folder is returned even when copying failed, so the dialog can still start
            // there.
            return certFolder;
        }

        public void LoadCertificate()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            switch (viewModel.Authentication.Value)
            {
                case WlanAuthType.Tls:
                    // Tls picks PEM/CER/CRT files and Ttls picks PKCS#12 files. For any other
                    // authentication type, no filter is set.
                    dialog.Filter = "*.pem, *.cer, *.crt|*.pem; *.cer; *.crt|" + lre.AllFiles + "|*.*";
                    break;
                case WlanAuthType.Ttls:
                    dialog.Filter = "*.pfx, *.p12|*.pfx; *.p12|" + lre.AllFiles + "|*.*";
                    break;
            }

            string certFolder = PrepareCertFolder();
            if (!string.IsNullOrEmpty(certFolder))
            {
                dialog.InitialDirectory = certFolder;
            }

            if (dialog.ShowDialog() == false)
            {
                return;
            }

            if (string.IsNullOrEmpty(dialog.FileName))
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(dialog.FileName))
            {
                return;
            }
            if (!System.IO.File.Exists(dialog.FileName))
            {
                return;
            }

            // Only Ttls needs a password. An empty result, such as a cancelled prompt, aborts
            // without installing.
            string certPassword = string.Empty;
            if (viewModel.Authentication.Value == WlanAuthType.Ttls)
            {
                certPassword = master.ExecuteCertificateEnterPassword(owner);
                if (string.IsNullOrEmpty(certPassword))
                {
                    return;
                }
            }

            InstallCertificate(dialog.FileName, certPassword);
        }

        public void RestoreRootCertificate()
        {
            try
            {
                System.IO.DirectoryInfo sourceFolder = new System.IO.DirectoryInfo(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Certificate"));
                // Takes whichever file the enumeration yields first.
                System.IO.FileInfo certificateFile = sourceFolder.EnumerateFiles().FirstOrDefault();
                if (certificateFile == null || !certificateFile.Exists)
                {
                    Logger.Warning("Error restoring the root certificate: Not found.", Logger.Actual());
                    return;
                }

                string certFolder = PrepareCertFolder();
                // Prefers the copy in the AppData folder that PrepareCertFolder just refreshed,
                // and falls back to the bundled file when that folder is unavailable.
                string certificateFilename = !string.IsNullOrEmpty(certFolder) ? System.IO.Path.Combine(certFolder, certificateFile.Name) : certificateFile.FullName;
                InstallCertificate(certificateFilename, string.Empty);

            }
            catch (Exception ex)
            {
                Logger.Exception("Error restoring the root certificate.", ex, Logger.Actual());
            }
        }

        /// <summary>
        /// Returns silently without any message when the master, owner, serial number or file name
        /// is missing.
        /// </summary>
        private void InstallCertificate(string certificateFilename, string certificatePassword)
        {
            if (master == null)
            {
                return;
            }
            if (owner == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            if (string.IsNullOrEmpty(certificateFilename))
            {
                return;
            }

            // Both results start as failure values, so if the task never assigns them, the outcome
            // still counts as failed.
            ConfigApiResult Result = ConfigApiResult.INVALID_DEVICE_ID;
            ConfigApiResult Result2 = ConfigApiResult.INVALID_DEVICE_ID;
            string certInfo = null;
            // Result, Result2 and certInfo are assigned inside the background task and read after
            // ShowDialog returns. The task reports success only when both the install and the
            // read-back succeeded.
            MaterialDialog.ShowDialog(owner, MaterialDialog.CreateTaskVM(master, System.Threading.Tasks.Task.Run(() =>
            {
                // The converter is disposed only after both device calls have used its
                // CertificateFile.
                using (CertificateFileConverter certificateFileConverter = new CertificateFileConverter(certificateFilename, viewModel.Authentication.Value))
                {
                    Result = master.mVocom2DeviceGate.SetCertificate(serialNumber, certificateFileConverter.CertificateFile, certificatePassword);
                    Result2 = master.mVocom2DeviceGate.GetCertificateInformation(serialNumber, out certInfo);
                }

                return (Result == ConfigApiResult.SUCCESS) && (Result2 == ConfigApiResult.SUCCESS);
            }), lre.SetCertificateTitle, lre.MsgSetCertificate), true);

            // Runs before the checks below, so CertificateInfo.IsPresent reflects the info just
            // read. When Result2 failed, the info is cleared and an error snackbar is shown.
            UpdateCertificateData(Result2, certInfo);
            if (Result != ConfigApiResult.SUCCESS)
            {
                // The extra note is added only if a certificate is still reported present after
                // the failed install.
                string text = viewModel.CertificateInfo.IsPresent ? Environment.NewLine + lre.MsgWLANPrevCertificateUsed : string.Empty;
                mmvmViewModel.ErrorSnackbarMessage(lre.MsgWLANSetCertificateFailed + text, Result, Logger.Actual());
            }
            else if (Result2 == ConfigApiResult.SUCCESS)
            {
                mmvmViewModel.InfoSnackbarMessage(lre.MsgWLANSetCertificateSucceeded, Logger.Actual());
                StoreCertificateFile(certificateFilename);
            }
            viewModel.Validate();
        }

        /// <summary>
        /// Keeps a copy of an installed file in the AppData folder, overwriting any same-named
        /// file. Nothing is copied when the source already is that path (compared
        /// case-insensitively) or has no directory part. Exceptions are only logged.
        /// </summary>
        private void StoreCertificateFile(string certificateFilename)
        {
            try
            {
                if (string.IsNullOrEmpty(certificateFilename) || !System.IO.File.Exists(certificateFilename))
                {
                    return;
                }
                if (string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(certificateFilename)))
                {
                    return;
                }

                string certFolder = GetCertFolder();
                if (string.IsNullOrEmpty(certFolder))
                {
                    return;
                }

                string appDataCertificateFilename = System.IO.Path.Combine(certFolder, System.IO.Path.GetFileName(certificateFilename));
                if (certificateFilename.ToLowerInvariant().Equals(appDataCertificateFilename.ToLowerInvariant()))
                {
                    return;
                }

                System.IO.File.Copy(certificateFilename, appDataCertificateFilename, true);
            }
            catch (Exception ex)
            {
                Logger.Exception("Storing file <" + certificateFilename + "> in AppData failed.", ex, Logger.Actual());
            }
        }

        /// <summary>
        /// With certInfo supplied, the given Result decides success. Otherwise the device is
        /// queried, but only when IsCertInfoDownloadRequired says the cached info is stale.
        /// </summary>
        public void UpdateCertificateData(ConfigApiResult Result = ConfigApiResult.INVALID_DEVICE_ID, string certInfo = null)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return;
            }
            
            // Short-circuits, so IsCertInfoDownloadRequired, which may clear the cached info, is
            // skipped when certInfo is supplied.
            if (certInfo != null || viewModel.CertificateInfo.IsCertInfoDownloadRequired(serialNumber, viewModel.Authentication.Value))
            {
                Cursor cursor;
                if (certInfo == null)
                {
                    cursor = Mouse.OverrideCursor;
                    // The wait cursor is shown during the blocking device call. The previous
                    // cursor is restored in finally, even if the call throws.
                    Mouse.OverrideCursor = Cursors.Wait;
                    try
                    {
                        Result = master.mVocom2DeviceGate.GetCertificateInformation(serialNumber, out certInfo);
                    }
                    finally
                    {
                        Mouse.OverrideCursor = cursor;
                    }
                }

                if (Result == ConfigApiResult.SUCCESS)
                {
                    viewModel.CertificateInfo.SetCertificateInfo(serialNumber, certInfo, viewModel.Authentication.Value);
                }
                else
                {
                    // An empty info string resets the view to "no certificate". Because ServerCert
                    // then reports invalid, the next check asks for a download again.
                    viewModel.CertificateInfo.SetCertificateInfo(serialNumber, string.Empty, viewModel.Authentication.Value);

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    // CERTIFICATE_NOT_INSTALLED shows only its own text. Any other code shows the
                    // Error line and the numeric code, followed by the parse-failure text for the
                    // three certificate-parsing codes or "ResultStatus" plus the enum name.
                    if (Result == ConfigApiResult.CERTIFICATE_NOT_INSTALLED)
                    {
                        sb.Append(lre.MsgCertificateNotInstalled);
                    }
                    else
                    {
                        sb.AppendLine(lre.Error);
                        sb.Append((int)Result);
                        if (Result == ConfigApiResult.CERT_DATA_NOT_READABLE || Result == ConfigApiResult.CERT_INPUT_PARAMETER_INVALID || Result == ConfigApiResult.CERT_STORE_NOT_INITIALIZED)
                        {
                            sb.Append(": ");
                            sb.Append(lre.MsgParseCertificateFailed);
                        }
                        else
                        {
                            string resultString = string.Format("ResultStatus{0}", Result);
                            if (!string.IsNullOrEmpty(resultString))
                            {
                                sb.Append(": ");
                                sb.Append(resultString);
                            }
                        }
                    }
                    mmvmViewModel.ErrorSnackbarMessage(sb.ToString(), Result, Logger.Actual());
                }
            }
        }
    }
}
