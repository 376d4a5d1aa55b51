/*
 * The CA certificate summary, filled from the ca_* keys. Its validity uses only the base class
 * checks, since it needs no private key.
 */
using lre = VCIConfig.LangResources.Resources;

namespace VCIConfig.ViewModel
{
    public class ServerCertInfo : CertInfoBase
    {
        public ServerCertInfo(CertItemList certInfos)
            : base()
        {
            IsPresentString = certInfos.TryGet("ca_cert_present");
            Issuer = ExtractCommonName(certInfos.TryGet("ca_issuer"));
            Subject = ExtractCommonName(certInfos.TryGet("ca_subject"));
            StartDate = CertInfoBase.ParseDateTime(certInfos.TryGet("ca_start"));
            EndDate = CertInfoBase.ParseDateTime(certInfos.TryGet("ca_end"));
        }

        public override WlanCertType CertType { get { return WlanCertType.Server; } }
    }
}
