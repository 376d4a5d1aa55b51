/*
 * Certificate type None with every field unset, so IsPresent and IsValid are false.
 */
using lre = VCIConfig.LangResources.Resources;

namespace VCIConfig.ViewModel
{
    public class NoCertInfo : CertInfoBase
    {
        public override WlanCertType CertType { get { return WlanCertType.None; } }
    }
}
