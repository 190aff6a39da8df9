/*
 * A WPF user control for entering a time of day through an hour box and a minutes box. As the user
 * types, each box's TextChanged handler strips non-digit characters with filterNonDigit and cuts
 * three or more characters down to one digit. When a box loses focus, text that doesn't parse or
 * is out of range becomes "00". Value reads the two boxes back into a DateTime and writes a time
 * into them.
 */
using System;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// Interaction logic for TimePicker.xaml
    /// </summary>
    public partial class TimePicker : UserControl
    {
        public TimePicker()
        {
            InitializeComponent();
        }

        public DateTime? Value
        {
            get
            {
                int hours;
                // TryParse fails on empty text, so an empty hour box gives null.
                if (!Int32.TryParse(HourBox.Text, out hours) || hours > 23)
                    return null;
                int minutes;
                if (!Int32.TryParse(MinutesBox.Text, out minutes) || minutes > 59)
                    return null;
                // An hour past 23 or minutes past 59 typed before the box loses focus gives no
                // time, as an empty box does. The date part comes from DateTime.MinValue; only
                // the time counts.
                return new DateTime(DateTime.MinValue.Year, DateTime.MinValue.Month, DateTime.MinValue.Day, hours, minutes, 0);
            }
            set
            {
                // The hour is written without padding while minutes get two digits, so 7:05 shows
                // as "7" and "05".
                HourBox.Text = value.Value.Hour.ToString();
                MinutesBox.Text = value.Value.Minute.ToString("00");
            }
        }

        /// <summary>
        /// Setting Text inside this handler raises TextChanged again whenever the filtered text
        /// differs, so the handler runs once more on its own result.
        /// </summary>
        private void textbox_hour_TextChanged(object sender, TextChangedEventArgs e)
        {
            HourBox.Text = filterNonDigit(HourBox.Text);
            // Three characters means a digit was typed into a full box, and only one digit is
            // kept. With text "123" and the caret at 0 the second character "2" stays, and with
            // the caret further right the third character "3" stays.
            if (HourBox.Text.Length >= 3)
            {
                if (HourBox.CaretIndex == 0)
                {
                    HourBox.Text = HourBox.Text.Substring(1, 1);
                    HourBox.CaretIndex = 1;
                }
                else if (HourBox.CaretIndex >= 1)
                {
                    HourBox.Text = HourBox.Text.Substring(2, 1);
                    HourBox.CaretIndex = 2;
                }
            }
        }

        /// <summary>
        /// Removes the first non-digit character it meets, along with every copy of that character,
        /// so "1a2a" gives "122". Digit-only input comes back unchanged.
        /// </summary>
        private string filterNonDigit(string input)
        {
            var result = input;
            for (int i = 0; i < input.Length; i++)
            {
                Char ch = input[i];
                if (ch == '0' ||
                    ch == '1' ||
                    ch == '2' ||
                    ch == '3' ||
                    ch == '4' ||
                    ch == '5' ||
                    ch == '6' ||
                    ch == '7' ||
                    ch == '8' ||
                    ch == '9')
                    continue;

                result = input.Replace(ch.ToString(), String.Empty);
                filterNonDigit(result);
                break;
            }
            return result;
        }

        private void textbox_hour_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            int val;
            // Text that doesn't parse, including an empty box, is reset to "00".
            if (!Int32.TryParse(HourBox.Text, out val))
            {
                HourBox.Text = "00";
                val = 0;
            }

            // An hour above 23, e.g. "25", becomes "00", and a valid hour is left as typed.
            if (val < 0 || val > 23)
            {
                HourBox.Text = "00";
            }
        }

        private void textbox_minutes_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same filtering and one-digit trimming as the hour box.
            MinutesBox.Text = filterNonDigit(MinutesBox.Text);
            if (MinutesBox.Text.Length >= 3)
            {
                if (MinutesBox.CaretIndex == 0)
                {
                    MinutesBox.Text = MinutesBox.Text.Substring(1, 1);
                    MinutesBox.CaretIndex = 1;
                }
                else if (MinutesBox.CaretIndex >= 1)
                {
                    MinutesBox.Text = MinutesBox.Text.Substring(2, 1);
                    MinutesBox.CaretIndex = 2;
                }
            }
        }

        /// <summary>
        /// Mirrors the hour handler with 59 as the upper limit, so "75" becomes "00".
        /// </summary>
        private void textbox_minutes_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            int val;
            if (!Int32.TryParse(MinutesBox.Text, out val))
            {
                MinutesBox.Text = "00";
                val = 0;
            }

            if (val < 0 || val > 59)
            {
                MinutesBox.Text = "00";
            }
        }
    }
}
