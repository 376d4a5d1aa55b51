using System.Windows;
using System.Windows.Controls;

namespace VCIConfig.UserControls
{
    /// <summary>
    /// A password field whose text can be shown in clear with the button beside it.
    /// </summary>
    public partial class PasswordInput : UserControl
    {
        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register(
            nameof(Password), typeof(string), typeof(PasswordInput),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordChanged));

        public PasswordInput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The entered text; binds two-way by default.
        /// </summary>
        public string Password
        {
            get => (string)GetValue(PasswordProperty);
            set => SetValue(PasswordProperty, value);
        }

        private static void OnPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordInput input = (PasswordInput)d;
            string text = (string)e.NewValue ?? string.Empty;
            // PasswordBox.Password is no dependency property, so both fields are kept in step here;
            // a field that already holds the text is left alone so its caret stays while typing.
            if (input.xPasswordBox.Password != text)
            {
                input.xPasswordBox.Password = text;
            }
            if (input.xTextBox.Text != text)
            {
                input.xTextBox.Text = text;
            }
        }

        private void OnPasswordBoxChanged(object sender, RoutedEventArgs e)
        {
            Password = xPasswordBox.Password;
        }

        private void OnTextBoxChanged(object sender, TextChangedEventArgs e)
        {
            Password = xTextBox.Text;
        }

        private void OnShowPasswordChanged(object sender, RoutedEventArgs e)
        {
            bool show = xShowPassword.IsChecked == true;
            xTextBox.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            xPasswordBox.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
            xShowPassword.ToolTip = show ? LangResources.Resources.ToolTipHidePassword : LangResources.Resources.ToolTipViewPassword;
        }
    }
}
