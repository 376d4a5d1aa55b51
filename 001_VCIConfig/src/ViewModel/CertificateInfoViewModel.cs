/*
 * Holds the WLAN certificate status of one device serial number and authentication type, and
 * builds the row groups the view shows. SetCertificateInfo parses the device's "key=value" text
 * into a CertItemList, builds ClientCertInfo and ServerCertInfo from it, and fills the groups: the
 * CA group alone for Tls, CA and client groups for Ttls. IsCertInfoDownloadRequired serves as a
 * cache check and clears everything when the serial number or authentication type changes. A
 * PropertyChanged listener keeps at most one listed group expanded and, once one is collapsed,
 * re-expands another so one stays open.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using lre = VCIConfig.LangResources.Resources;
using LorreLor.Data;
using VocomViewModel;

namespace VCIConfig.ViewModel
{
    public class CertificateInfoViewModel : INotifyPropertyChangedDictionaryImpl
    {
        public CertificateInfoViewModel()
            : base()
        {
            NoCert = new NoCertInfo();
            ClientCertViewItems = new CertificateInfoList() { Header = ClientCertificateText };
            // The listener is attached before Clear runs. It has no effect there, because Clear
            // empties ViewItemsList first.
            ClientCertViewItems.PropertyChanged += ViewItemsPropertyChanged;
            ServerCertViewItems = new CertificateInfoList() { Header = CertificateAuthorityText };
            ServerCertViewItems.PropertyChanged += ViewItemsPropertyChanged;
            ViewItemsList = new ObservableCollection<CertificateInfoList>();

            Clear();

        }

        /// <summary>
        /// The order matters: SetCertificateInfo looks for keys in this order, and each value ends
        /// where a later key in this list begins. Keys sent in a different order are not found
        /// after the search position has moved past them.
        /// </summary>
        private readonly static string[] KeywordList = new string[] { "ca_cert_present", "ca_issuer", "ca_subject", "ca_start", "ca_end", "client_cert_present", "client_issuer", "client_subject", "client_start", "client_end", "private_key_present" };

        private string SerialNumber
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        private string CertificateAuthorityText
        {
            get
            {
                return "CA Certificate";
            }
        }
        private string ClientCertificateText
        {
            get
            {
                return "Client Certificate";
            }
        }

        private CertInfoBase NoCert
        {
            get;
        }

        public ClientCertInfo ClientCert
        {
            get { return this.GetValue<ClientCertInfo>(); }
            private set { this.SetValue(value); }
        }

        public ServerCertInfo ServerCert
        {
            get { return this.GetValue<ServerCertInfo>(); }
            private set { this.SetValue(value); }
        }

        public CertificateInfoList ClientCertViewItems
        {
            get;
        }

        public CertificateInfoList ServerCertViewItems
        {
            get;
        }

        public ObservableCollection<CertificateInfoList> ViewItemsList
        {
            get;
        }

        public WlanAuthType SelectedAuthenticationType
        {
            get { return this.GetValue<WlanAuthType>(); }
            private set { this.SetValue(value); }
        }

        /// <summary>
        /// Ttls depends on the client certificate, and every other type depends on the CA
        /// certificate. A null certificate counts as absent.
        /// </summary>
        public bool IsPresent
        {
            get
            {
                if (SelectedAuthenticationType == WlanAuthType.Ttls)
                {
                    return ClientCert?.IsPresent == true;
                }
                else
                {
                    return ServerCert?.IsPresent == true;
                }
            }
        }

        public void Clear()
        {
            SerialNumber = null;
            // Emptied before the groups are reset. With no listed groups, the IsExpanded changes
            // made by ResetViewItems do not trigger the re-expand logic.
            ViewItemsList.Clear();
            ResetViewItems(ServerCertViewItems);
            ResetViewItems(ClientCertViewItems);
            ClientCert = null;
            ServerCert = null;
            SelectedAuthenticationType = WlanAuthType.None;
        }

        /// <summary>
        /// After a serial number or authentication change, the clear leaves SerialNumber null, so a
        /// download is required unless the type is None. For an unchanged pair, it is required when
        /// the CA certificate is invalid, or for Ttls when the client certificate is invalid.
        /// </summary>
        public bool IsCertInfoDownloadRequired(string serialNumber, WlanAuthType selectedAuth)
        {
            if (string.IsNullOrWhiteSpace(serialNumber) || (SerialNumber != serialNumber) || (SelectedAuthenticationType != selectedAuth))
            {
                Clear();
            }

            if (selectedAuth == WlanAuthType.None)
            {
                return false;
            }

            // SerialNumber is set only by SetCertificateInfo, which also creates both
            // certificates, so the empty check guards the ServerCert and ClientCert dereferences.
            return string.IsNullOrEmpty(SerialNumber) || !ServerCert.IsValid || ((selectedAuth == WlanAuthType.Ttls) && !ClientCert.IsValid);
        }

        /// <summary>
        /// FindKey
        /// Searches in certInfo for key starting from startIndex.
        /// </summary>
        /// <param name="certInfo"></param>
        /// <param name="key"></param>
        /// <param name="index"></param>
        /// <param name="shiftToValue">true: index is set to position after the found key.</param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private static bool FindKey(string certInfo, string key, out int index, bool shiftToValue, int startIndex = 0)
        {
            // The leading space and trailing '=' make a match start at a word boundary. Text
            // inside a value such as "xca_issuer=" does not count as a key.
            key = " " + key + "=";
            index = certInfo.IndexOf(key, startIndex);
            if ((index >= 0) && shiftToValue)
            {
                index += key.Length;
            }

            return index >= 0;
        }

        /// <summary>
        /// Parses text of the form "key=value key=value ...". Each value runs up to the next listed
        /// key, so values may contain spaces and '='. Example: " ca_cert_present=1 ca_issuer=CN=A"
        /// gives ca_cert_present "1" and ca_issuer "CN=A". Keys that are missing are skipped.
        /// </summary>
        public void SetCertificateInfo(string serialNumber, string certInfo, WlanAuthType selectedAuth)
        {
            Clear();
            SerialNumber = serialNumber;

            // insert a space before the first keyword
            certInfo = " " + certInfo;

            SelectedAuthenticationType = selectedAuth;
            CertItemList certInfos = new CertItemList();

            // get all relevant contents
            for (int pos = 0, j = 0; (j < KeywordList.Length && pos >= 0); j++)
            {
                string keyword = KeywordList[j];
                int iStart;
                if (FindKey(certInfo, keyword, out iStart, true, pos))
                {
                    // find end position of this subject
                    bool found = false;
                    int iEnd = -1;
                    for (int i = j + 1; !found && (i < KeywordList.Length); i++)
                    {
                        string nextKeyword = KeywordList[i];
                        found = FindKey(certInfo, nextKeyword, out iEnd, false, iStart);
                    }

                    // The end index points at the space before the next key, so a value like "1"
                    // in " ca_cert_present=1 ca_issuer=..." comes out without that space.
                    string content = found ? certInfo.Substring(iStart, iEnd - iStart) : certInfo.Substring(iStart);  // if next keyword not found, end is end-of-string
                    certInfos.Add(keyword, content);

                    pos = iEnd;
                }
            }

            // Both are built from the same list whatever the authentication type. Their missing
            // keys simply yield null fields.
            ClientCert = new ClientCertInfo(certInfos);
            ServerCert = new ServerCertInfo(certInfos);

            switch (selectedAuth)
            {
                case WlanAuthType.Tls:
                    SetViewItems(ServerCert, ServerCertViewItems, true, false);
                    ViewItemsList.Add(ServerCertViewItems);
                    break;
                case WlanAuthType.Ttls:
                    // The CA group opens only when the CA certificate is invalid and the client
                    // certificate is valid; otherwise the client group opens. This leaves exactly
                    // one group expanded. The groups are added to ViewItemsList only after being
                    // set up, so the listener does not interfere.
                    bool serverCertIsExpanded = ((ServerCert?.IsValid == false) && ClientCert.IsValid);
                    SetViewItems(ServerCert, ServerCertViewItems, serverCertIsExpanded, true);
                    SetViewItems(ClientCert, ClientCertViewItems, !serverCertIsExpanded, true);
                    ViewItemsList.Add(ServerCertViewItems);
                    ViewItemsList.Add(ClientCertViewItems);
                    break;
            }

            if (ClientCert.IsPresent)
            {
                Logger.Debug(string.Format("ClientCert: <{0}>", ClientCert), Logger.Actual());
            }
            if (ServerCert.IsPresent)
            {
                Logger.Debug(string.Format("ServerCert: <{0}>", ServerCert), Logger.Actual());
            }
        }

        /// <summary>
        /// Shows the "no certificate loaded" text followed by four blank rows, the same five-row
        /// count SetViewItems writes. Every row is flagged invalid.
        /// </summary>
        public void ResetViewItems(CertificateInfoList viewItems, bool isExpanded = false, bool isClickable = false)
        {
            if (viewItems == null)
            {
                return;
            }

            viewItems.Items.Clear();
            viewItems.Add(lre.NoCertificateLoaded, "", true);
            viewItems.Add("", "", true);
            viewItems.Add("", "", true);
            viewItems.Add("", "", true);
            viewItems.Add("", "", true);
            viewItems.IsExpanded = isExpanded;
            viewItems.IsClickable = isClickable;
        }

        /// <summary>
        /// A certificate that is not present falls back to the placeholder rows. Otherwise each
        /// row's invalid flag comes from the matching check on certInfo, so an expired end date is
        /// shown as invalid.
        /// </summary>
        public void SetViewItems(CertInfoBase certInfo, CertificateInfoList viewItems, bool isExpanded, bool isClickable)
        {
            if (viewItems == null)
            {
                return;
            }

            if (!certInfo.IsPresent)
            {
                ResetViewItems(viewItems, isExpanded, isClickable);
                return;
            }

            viewItems.Items.Clear();
            viewItems.Add(lre.CertificateIssuer, certInfo.Issuer, certInfo.IsInvalidIssuer);
            viewItems.Add(lre.CertificateSubject, certInfo.Subject, certInfo.IsInvalidSubject);
            viewItems.Add(lre.CertificateStartDate, certInfo.StartDateString, certInfo.IsInvalidStartDate);
            viewItems.Add(lre.CertificateEndDate, certInfo.EndDateString, certInfo.IsInvalidEndDate);
            viewItems.Add("", "", true);
            viewItems.IsExpanded = isExpanded;
            viewItems.IsClickable= isClickable;
        }

        /// <summary>
        /// Expanding one group collapses all the others. When a group collapses and nothing is left
        /// open, the other group is expanded if there are two, or the same group is re-expanded if
        /// it is the only one. Collapsing another group from here re-enters this handler, but the
        /// sender is still expanded, so no re-expand happens.
        /// </summary>
        void ViewItemsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is CertificateInfoList certificateInfoList)
            {
                if (e.PropertyName == "IsExpanded")
                {
                    if (certificateInfoList.IsExpanded)
                    {
                        foreach (CertificateInfoList viewItem in ViewItemsList)
                        {
                            if (viewItem != sender)
                            {
                                viewItem.IsExpanded = false;
                            }
                        }
                    }
                    else
                    {
                        if (ViewItemsList.Count == 2) // one is already now not expanded
                        {
                            if (ViewItemsList.All(viewItem => !viewItem.IsExpanded)) // both not expanded --> expand the other one
                            {
                                foreach (CertificateInfoList viewItem in ViewItemsList)
                                {
                                    if (viewItem != sender)
                                    {
                                        viewItem.IsExpanded = true;
                                    }
                                }
                            }
                        }
                        else if (ViewItemsList.Count > 0) // no other item: no other choice - at least one must be expanded
                        {
                            if (ViewItemsList.All(viewItem => !viewItem.IsExpanded)) // just set this one expanded
                            {
                                certificateInfoList.IsExpanded = true;
                            }
                        }
                    }
                }
            }
        }
    }
}
