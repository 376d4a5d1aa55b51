/*
 * One caption/content row of a certificate panel, kept in the base class's GetValue/SetValue store
 * and flagged valid or invalid.
 */
using VocomViewModel;

namespace VCIConfig.ViewModel
{
    public class CertificateInfoItem : INotifyPropertyChangedDictionaryImpl
    {
        public string Caption
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public string Content
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public bool IsValid
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        public override string ToString()
        {
            // Invalid rows are marked with a trailing "(!)" in log output.
            return "<" + Caption + ": " + Content + ">" + (IsValid ? "" : "(!)");
        }
    }
}
