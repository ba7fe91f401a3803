using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SlideImageShow.Views.Controls
{
    /// <summary>
    /// Interaktionslogik für NumericUpDown.xaml
    /// </summary>
    public partial class NumericUpDown : UserControl
    {
        /// <summary>
        /// Raised on every Value assignment, even when the number did not change, including the
        /// re-assignment on focus loss.
        /// </summary>
        public event EventHandler? ValueChanged;

        // Property, um Dezimaleingaben zu erlauben
        public bool IsDecimalAllowed { get; set; } = false;

        public double Maximum { get; set; } = double.MaxValue;
        public double Step { get; set; } = 1;


        public NumericUpDown()
        {
            InitializeComponent();
            ValueBox.PreviewTextInput += ValueBox_PreviewTextInput;
            ValueBox.LostFocus += ValueBox_LostFocus;
        }

        /// <summary>
        /// Erlaubt nur numerische Eingaben im TextBox-Feld.
        /// </summary>
        private void ValueBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // 1. Die Absenderin erkennen (als TextBox casten)
            if (sender is not TextBox box) return;

            // 2. Den zukünftigen Textstring berechnen
            //    (Aktueller Text + eingetippter Text - eventuelle Auswahl)
            var currentText = box.Text;
            // Predicts the text after this input: the selection is replaced by the typed text, and
            // a comma is turned into a dot so both separators are accepted.
            var newText = currentText
                .Remove(box.SelectionStart, box.SelectionLength)
                .Insert(box.SelectionStart, e.Text)
                .Replace(',', '.');

            // 3. Regex je nachdem, ob Dezimalstellen erlaubt sind (Komma wurde oben zu Punkt vereinheitlicht)
            Regex regex;
            if (IsDecimalAllowed)
            {
                // Allows at most one decimal place, matching the F1 display format: "12.3" passes,
                // "12.34" is rejected. No minus sign is ever accepted, so negative values cannot
                // be typed.
                regex = new Regex("^[0-9]*\\.?[0-9]{0,1}$");
            }
            else
            {
                regex = new Regex("^[0-9]*$");
            }
            // 4. Prüfung
            bool isValid = regex.IsMatch(newText);

            // Wenn es nicht gültig ist -> Event schlucken (ignorieren)
            if (!isValid)
            {
                // Marking the event handled cancels the typed characters.
                e.Handled = true;
            }
        }

        private void ValueBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Re-parses, clamps and reformats the typed text when focus leaves, and raises
            // ValueChanged.
            Value = Value;
        }

        public double Minimum { get; set; } = 0;

        public double Value
        {
            get
            {
                // The comma is replaced before invariant parsing, so text written with either
                // separator reads back, e.g. "2,5" gives 2.5.
                if (double.TryParse(ValueBox.Text.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double currentValue))
                {
                    // Gibt den geparsten Wert zurück, begrenzt ihn aber auf Min/Max
                    return Math.Clamp(currentValue, Minimum, Maximum);
                }
                // Empty or unparsable text reads as Minimum.
                return Minimum; // Fällt auf das Minimum zurück, wenn der Text ungültig ist.
            }
            set
            {
                // Stellt sicher, dass der gesetzte Wert gültig ist
                double clampedValue = Math.Clamp(value, Minimum, Maximum);

                // Bestimmt das Format basierend auf IsDecimalAllowed
                string format = IsDecimalAllowed ? "F1" : "F0"; // Einstellige Dezimale erlauben  

                // Den Text im gewählten Format setzen, damit der korrekt formatierte Wert angezeigt wird.
                ValueBox.Text = clampedValue.ToString(format, CultureInfo.CurrentCulture);

                // Benachrichtigt über die Wertänderung
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// A null brush clears the local value so the foreground comes from the style or
        /// inheritance again.
        /// </summary>
        public void SetTextColor(System.Windows.Media.Brush color)
        {
            // Prüfen, ob die Farbe null ist (das bedeutet, die Vererbung soll verwendet werden).
            if (color == null)
            {
                // Löscht den lokalen Wert und erlaubt die Vererbung vom TextBox-Stil/System.
                ValueBox.ClearValue(Control.ForegroundProperty);
            }
            else
            {
                // Setzt die explizite Farbe.
                ValueBox.Foreground = color;
            }
        }

        private void Up_Click(object sender, RoutedEventArgs e)
        {
            // Step is applied to the already clamped value, e.g. Value 9.5, Step 1 and Maximum 10
            // give 10.
            Value = Math.Clamp(Value + Step, Minimum, Maximum);
        }

        private void Down_Click(object sender, RoutedEventArgs e)
        {
            Value = Math.Clamp(Value - Step, Minimum, Maximum);
        }
    }
}
