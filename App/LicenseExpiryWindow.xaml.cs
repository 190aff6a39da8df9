using System;
using System.Windows;

namespace App
{
    /// <summary>
    /// Shown after a key is accepted: the key's start and the end of the 365 days it covers, and the
    /// date of this build (TrialGuard.Validate's out values, passed as build date, start date).
    /// </summary>
    public partial class LicenseExpiryWindow : Window
    {
        public LicenseExpiryWindow(DateTime buildDate, DateTime startDate)
        {
            InitializeComponent();
            ResultText.Text = "The key is registered from " + startDate.ToShortDateString()
                + " and covers the versions built until " + startDate.AddDays(365).ToShortDateString()
                + "." + Environment.NewLine + "This version was built on " + buildDate.ToShortDateString() + ".";
        }
    }
}
