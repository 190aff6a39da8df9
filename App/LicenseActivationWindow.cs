/*
 * Drives the license activation dialog. On load it labels the later/quit button from the trial
 * status and days remaining, and it keeps the validate button enabled only while a key is typed.
 * Validating passes the key to TrialGuard.Validate. Depending on the result, it shows an error and
 * stays open, shows a message and closes, or opens an expiry window under the same owner.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// Interaction logic for Form_license.xaml
    /// </summary>
    public partial class LicenseActivationWindow : System.Windows.Window
    {
        /// <summary>
        /// Both values are read once when the window is created, so the button label shows the
        /// state at construction rather than at load.
        /// </summary>
        private TrialGuard.TrialStatus trialStatus = TrialGuard.GetStatus();
        private int daysRemaining = TrialGuard.GetDaysRemaining();
        public LicenseActivationWindow()
        {
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs the text-change handler by hand so the validate button starts disabled for an
            // empty box; the handler ignores its arguments, so null is accepted.
            license_key_textbox_TextChanged(this, null);

            switch (trialStatus)
            {
                case TrialGuard.TrialStatus.Active:

                    LaterOrQuitButton.Content = "시험판 중단(_L)";
                    break;

                case TrialGuard.TrialStatus.Expired:

                    LaterOrQuitButton.Content = "Program 종료(_Q)" + Environment.NewLine + "(사용 중인 PC결정키 전달)";
                    break;

                case TrialGuard.TrialStatus.Expiring:

                    LaterOrQuitButton.Content = "Program 시작(_L)" + daysRemaining + "잔여";
                    break;
                default:
                    break;
            }
        }

        private void button_validate_license_key_Click(object sender, RoutedEventArgs e)
        {
            switch (TrialGuard.Validate(LicenseKeyTextBox.Text, out DateTime licenseeKeyExpirationDateTime, out DateTime razor))
            {
                case TrialGuard.ValidationResult.Expired:

                    MessageBoxResult resultinvalid = MessageBox.Show("PC키 정보가 일치하지 않습니다." + Environment.NewLine + "구매하셨던 PC키 금액에 차이가 있다면 연락 주시기 바랍니다.");
                    this.Close();

                    break;

                case TrialGuard.ValidationResult.Valid://valid
                    LicenseExpiryWindow resultvalid = new LicenseExpiryWindow(razor, licenseeKeyExpirationDateTime);
                    this.Close();
                    // The owner is copied from this window so the expiry dialog sits under the
                    // same parent after this one closes.
                    resultvalid.Owner = this.Owner;
                    resultvalid.ShowDialog();

                    break;

                case TrialGuard.ValidationResult.Invalid:

                    MessageBoxResult resultexception = MessageBox.Show("PC키의 내용이 잘못되었습니다..");
                    break;

                default:
                    break;
            }
        }

        private void button_buy_license_key_Click(object sender, RoutedEventArgs e)
        {

            Process.Start("https://www.vendor.example");
            return;

        }

        private void button_later_or_quit_Click(object sender, RoutedEventArgs e)
        {
            // The caller gets false only for an expired trial; Active, Expiring and any other
            // status return true.
            this.DialogResult = (trialStatus == TrialGuard.TrialStatus.Expired) ? false : true;
            this.Close();
        }

        private void license_key_textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.ValidateButton.IsEnabled = (this.LicenseKeyTextBox.Text.Length > 0) ? true : false;
        }
    }
}
