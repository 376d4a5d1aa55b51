/*
 * Builds client and server certificate summaries from a string dictionary of certificate fields.
 * TLSCertInfo reads the client keys plus a private-key flag, and PEAPCertInfo reads the CA keys.
 * TryGet leaves a missing key as null, and date strings go through ParseDateTime from
 * CertInfoBase.
 */
using System;
using System.Collections.Generic;

namespace VCIConfig.ViewModel
{
    public class TLSCertInfo : CertInfoBase
    {
        public TLSCertInfo(Dictionary<String, String> certInfos)
        {
            IsPrivateKeyPresentCaption = "PK present:";
            IsPrivateKeyPresentString = certInfos.TryGet("private_key_present");
            IsPresentString = certInfos.TryGet("client_cert_present");
            Issuer = certInfos.TryGet("client_issuer");
            Subject = certInfos.TryGet("client_subject");
            StartDate = ParseDateTime(certInfos.TryGet("client_start"));
            EndDate = ParseDateTime(certInfos.TryGet("client_end"));
        }

        public override WlanCertType CertType => WlanCertType.Client;

        public bool IsPrivateKeyPresent
        {
            // True for any non-empty value except "0": "1" gives true, while "0" or a missing key
            // gives false.
            get { return !String.IsNullOrEmpty(IsPrivateKeyPresentString) && IsPrivateKeyPresentString != "0"; }
        }

        public string IsPrivateKeyPresentString { get; protected set; }
        public string IsPrivateKeyPresentCaption { get; set; }

        public System.Windows.Visibility IsPrivateKeyPresentVisibility
        {
            // The private-key row shows whenever a value was supplied, even "0", and collapses
            // only when the key was missing or empty.
            get { return !String.IsNullOrEmpty(IsPrivateKeyPresentString) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }

        public override bool IsValid
        {
            // A client certificate also needs its private key to count as valid.
            get { return base.IsValid && IsPrivateKeyPresent; }
        }
    }

    public class PEAPCertInfo : CertInfoBase
    {
        public PEAPCertInfo(Dictionary<String, String> certInfos)
        {
            IsPresentString = certInfos.TryGet("ca_cert_present");
            Issuer = certInfos.TryGet("ca_issuer");
            Subject = certInfos.TryGet("ca_subject");
            StartDate = ParseDateTime(certInfos.TryGet("ca_start"));
            EndDate = ParseDateTime(certInfos.TryGet("ca_end"));
        }

        public override WlanCertType CertType => WlanCertType.Server;
    }


}
