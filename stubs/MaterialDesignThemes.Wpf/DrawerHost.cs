// Stand-in for MaterialDesignThemes.Wpf.DrawerHost (see AssemblyInfo.cs).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Shows its Content and, while IsLeftDrawerOpen, the LeftDrawerContent along the left edge; a
    /// click beside the open drawer closes it.
    /// </summary>
    [TemplatePart(Name = OverlayPartName, Type = typeof(UIElement))]
    public class DrawerHost : ContentControl
    {
        private const string OverlayPartName = "PART_Overlay";

        /// <summary>
        /// Only the left drawer exists in this stub, while the library's DrawerHost also has right,
        /// top and bottom drawers with their own open flags and content.
        /// </summary>
        public static readonly DependencyProperty IsLeftDrawerOpenProperty = DependencyProperty.Register(
            nameof(IsLeftDrawerOpen), typeof(bool), typeof(DrawerHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty LeftDrawerContentProperty = DependencyProperty.Register(
            nameof(LeftDrawerContent), typeof(object), typeof(DrawerHost), new PropertyMetadata(null));

        private UIElement overlay;

        static DrawerHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DrawerHost), new FrameworkPropertyMetadata(typeof(DrawerHost)));
        }

        public bool IsLeftDrawerOpen
        {
            get => (bool)GetValue(IsLeftDrawerOpenProperty);
            set => SetValue(IsLeftDrawerOpenProperty, value);
        }

        public object LeftDrawerContent
        {
            get => GetValue(LeftDrawerContentProperty);
            set => SetValue(LeftDrawerContentProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (overlay != null)
            {
                overlay.MouseLeftButtonUp -= OnOverlayClick;
            }
            base.OnApplyTemplate();
            overlay = GetTemplateChild(OverlayPartName) as UIElement;
            if (overlay != null)
            {
                overlay.MouseLeftButtonUp += OnOverlayClick;
            }
        }

        private void OnOverlayClick(object sender, MouseButtonEventArgs e)
        {
            IsLeftDrawerOpen = false;
        }
    }
}
