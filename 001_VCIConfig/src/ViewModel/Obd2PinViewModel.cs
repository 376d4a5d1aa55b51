/*
 * Holds one connector pin's number, voltage text and color category; setting the category
 * recomputes its background brush, foreground brush and font weight from static tables that every
 * pin shares. The tables are built once in the static constructor and indexed by the integer value
 * of PinColor. The instance constructor applies the colors for the initial category, because the
 * setter only recomputes when the value actually changes.
 */
using System.Windows;
using System.Windows.Media;
using VocomViewModel;

namespace VCIConfig.ViewModel
{
    internal class Obd2PinViewModel : INotifyPropertyChangedDictionaryImpl
    {
        public int Number
        {
            get => GetValue<int>();
            set => SetValue(value);
        }

        public PinColor BackgroundColor
        {
            get => GetValue<PinColor>();
            set
            {
                // Only a changed value updates the brushes; assigning the same category again does
                // nothing.
                if (SetValue(value))
                    UpdatePinColors();
            }
        }

        public FontWeight FontWeight
        {
            get => GetValue<FontWeight>();
            set => SetValue(value);
        }

        public Brush ForegroundBrush
        {
            get => GetValue<Brush>();
            set => SetValue(value);
        }

        public Brush BackgroundBrush
        {
            get => GetValue<Brush>();
            set => SetValue(value);
        }

        public string Voltage
        {
            get => GetValue<string>();
            set => SetValue(value);
        }

        private static readonly Brush[] BackgroundBrushes;
        private static readonly Color[] BackgroundColors;
        private static readonly Brush BlackBrush;
        private static readonly Brush WhiteBrush;

        static Obd2PinViewModel()
        {
            // Indexed by the PinColor value, so this order must match the enum declaration; a
            // value past Off throws IndexOutOfRangeException.
            BackgroundColors = new[]
            {
                    Colors.White, // Default
                    Color.FromRgb(80, 162, 148), // DoIP
                    Colors.DimGray, // J1708
                    Color.FromRgb(255,160,0), // ISO9141
                    Color.FromRgb(191,0,0), // Can1
                    Color.FromRgb(43,142,222), // Can2
                    Color.FromRgb(120,184,51), // OBD1
                    Color.FromRgb(120,184,51), // OBD8
                    Color.FromRgb(120,184,51), // OBD16
                    Color.FromRgb(30,71,33), // Off
            };
            BlackBrush = new SolidColorBrush(Colors.Black);
            WhiteBrush = new SolidColorBrush(Colors.White);
            // One brush per table entry in the same order, so every pin reuses the same brush
            // objects instead of creating new ones on each update.
            BackgroundBrushes = new Brush[BackgroundColors.Length];
            for (int i = 0; i < BackgroundColors.Length; i++)
            {
                BackgroundBrushes[i] = new SolidColorBrush(BackgroundColors[i]);
            }
        }

        public Obd2PinViewModel()
            : base(true, false)
        {
            // Without this call a pin that keeps its initial category would never receive brushes
            // or a font weight.
            UpdatePinColors();
        }

        private void UpdatePinColors()
        {
            BackgroundBrush = GetBackgroundBrush(BackgroundColor);
            ForegroundBrush = GetForegroundBrush(BackgroundColor, out var fontWeight);
            FontWeight = fontWeight;
        }

        public static Color GetBackgroundColor(PinColor pinColor)
        {
            return BackgroundColors[(int) pinColor];
        }

        public static Brush GetBackgroundBrush(PinColor pinColor)
        {
            return BackgroundBrushes[(int) pinColor];
        }

        public static Color GetForegroundColor(PinColor pinColor, out FontWeight fontWeight)
        {
            // These darker backgrounds get white, normal-weight text; every other category,
            // including Default, J1708 and the OBD entries, gets black DemiBold text.
            switch (pinColor)
            {
                case PinColor.DoIP:
                case PinColor.ISO9141:
                case PinColor.CAN1:
                case PinColor.CAN2:
                case PinColor.Off:
                    {
                        fontWeight = FontWeights.Normal;
                        return Colors.White;
                    }
                default:
                    fontWeight = FontWeights.DemiBold;
                    return Colors.Black;
            }
        }

        public static Brush GetForegroundBrush(PinColor pinColor, out FontWeight fontWeight)
        {
            var color = GetForegroundColor(pinColor, out fontWeight);
            // Maps the chosen color onto the two shared brushes by comparing it with black.
            return color == Colors.Black ? BlackBrush : WhiteBrush;
        }
    }
}
