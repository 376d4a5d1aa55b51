/*
 * The client certificate summary, read from the client_* keys plus private_key_present. To count
 * as valid, it also needs a present private key, judged by the same rule as certificate presence:
 * any non-empty value other than "0".
 */
using lre = VCIConfig.LangResources.Resources;

namespace VCIConfig.ViewModel
{
    public class ClientCertInfo : CertInfoBase
    {
        public ClientCertInfo(CertItemList certInfos)
            : base()
        {
            IsPrivateKeyPresentString = certInfos.TryGet("private_key_present");
            IsPresentString = certInfos.TryGet("client_cert_present");
            Issuer = ExtractCommonName(certInfos.TryGet("client_issuer"));
            Subject = ExtractCommonName(certInfos.TryGet("client_subject"));
            StartDate = CertInfoBase.ParseDateTime(certInfos.TryGet("client_start"));
            EndDate = CertInfoBase.ParseDateTime(certInfos.TryGet("client_end"));
        }

        public override WlanCertType CertType { get { return WlanCertType.Client; } }

        
        public bool IsPrivateKeyPresent
        {
            get
            {
                return !string.IsNullOrEmpty(IsPrivateKeyPresentString) && (IsPrivateKeyPresentString != "0");
            }
        }
        public string IsPrivateKeyPresentString
        { get; protected set; }

        /// <summary>
        /// A client certificate without its private key is not usable, so it fails validation even
        /// when all base checks pass.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return base.IsValid && IsPrivateKeyPresent;
            }
        }

        public override string ToString()
        {
            return base.ToString() + "IsPrivateKeyPresent: " + IsPrivateKeyPresentString;
        }
    }
}
