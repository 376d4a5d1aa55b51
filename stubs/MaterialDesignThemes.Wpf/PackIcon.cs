// Stand-in for MaterialDesignThemes.Wpf.PackIcon and PackIconKind (see AssemblyInfo.cs).
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The icon kinds the configurator names.
    /// </summary>
    public enum PackIconKind
    {
        ArrowLeft,
        CancelCircle,
        CheckCircleOutline,
        ChevronDown,
        CircleOutline,
        Play,
        Resistor,
        TestTube,
    }

    /// <summary>
    /// An icon drawn as one plain text character for its Kind, scaled to the icon's size and in its
    /// Foreground.
    /// </summary>
    [TemplatePart(Name = GlyphPartName, Type = typeof(TextBlock))]
    public class PackIcon : Control
    {
        private const string GlyphPartName = "PART_Glyph";

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind), OnKindChanged));

        private TextBlock glyph;

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            glyph = GetTemplateChild(GlyphPartName) as TextBlock;
            UpdateGlyph();
        }

        private static void OnKindChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PackIcon)d).UpdateGlyph();
        }

        private void UpdateGlyph()
        {
            if (glyph != null)
            {
                glyph.Text = GetGlyph(Kind);
            }
        }

        /// <summary>
        /// The library draws each kind as vector path data and defines far more kinds. In this stub
        /// a kind becomes one text character, and a value with no case gives empty text.
        /// </summary>
        private static string GetGlyph(PackIconKind kind)
        {
            switch (kind)
            {
                case PackIconKind.ArrowLeft: return "\u2190";
                case PackIconKind.CancelCircle: return "\u2297";
                case PackIconKind.CheckCircleOutline: return "\u2713";
                case PackIconKind.ChevronDown: return "\u25BE";
                case PackIconKind.CircleOutline: return "\u25CB";
                case PackIconKind.Play: return "\u25B6";
                case PackIconKind.Resistor: return "\u2393";
                case PackIconKind.TestTube: return "\u2697";
                default: return string.Empty;
            }
        }
    }
}
