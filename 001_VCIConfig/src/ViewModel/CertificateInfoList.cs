/*
 * A collapsible group of certificate rows with a header and expanded/clickable flags.
 */
using System.Collections.ObjectModel;
using System.Linq;
using VocomViewModel;
using VocomViewModel.Wpf;

namespace VCIConfig.ViewModel
{
    public class CertificateInfoList : INotifyPropertyChangedDictionaryImpl
    {
        public string Header
        {
            get { return this.GetValue<string>(); }
            set { this.SetValue(value); }
        }

        public bool IsExpanded
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        public bool IsClickable
        {
            get { return this.GetValue<bool>(); }
            set { this.SetValue(value); }
        }

        public ObservableCollection<CertificateInfoItem> Items { get; } = new ObservableCollection<CertificateInfoItem>();

        public SimpleCommand HeaderClicked { get; }

        public CertificateInfoList()
            : base()
        {
            // The header command can only expand. Collapsing other groups happens in
            // CertificateInfoViewModel's PropertyChanged listener.
            HeaderClicked = new SimpleCommand(() =>
            {
                IsExpanded = true;
            });

        }

        /// <summary>
        /// Takes an isInvalid flag and stores its inverse. The default of true means a row is
        /// marked invalid unless the caller says otherwise.
        /// </summary>
        public void Add(string caption, string content, bool isInvalid = true)
        {
            Items.Add(new CertificateInfoItem()
            {
                Caption = caption,
                Content = content,
                IsValid = !isInvalid
            });
        }

        public override string ToString()
        {
            return string.Format("Header: <{0}>, IsExpanded: {1}, IsClickable: {2}, Items: <{3}>", Header, IsExpanded, IsClickable, string.Join(", ", Items));
        }
    }
}
