/*
 * A WPF user control that shows run status, a countdown to the next automatic run, file-transfer
 * progress and output options, and persists those options through the application's Settings.
 * Quick autorun works as a chain: a DispatcherTimer fires a storyboard named
 * quick_autorun_animation, and the storyboard's completion handler raises AutorunCompleted for the
 * host. The "Running" and "Stopping" indicators share one frame counter, and starting one stops
 * the other. The checkbox and slider change handlers are attached only inside LoadSettings, so
 * until the host calls it those controls neither save settings nor retime autorun.
 * BuildScriptHeader turns the output options into script lines for the host.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.IO;
using Properties = PelleTec.Properties;
#pragma warning disable 1591
namespace App
{
    /// <summary>
    /// Interaction logic for the status and autorun panel
    /// </summary>
    public partial class AutorunPanel : UserControl
    {
        // raised when the autorun animation has completed
        public delegate void CompletedCallback();
        /// <summary>
        /// Plain delegate field rather than an event, so a host that assigns it with = replaces any
        /// earlier handler; it is invoked only when it is non-null.
        /// </summary>
        public CompletedCallback AutorunCompleted;

        // raised when the scroll to bottom button is clicked
        public delegate void ScrollRequestHandler();
        /// <summary>
        /// Invoked by scroll_to_bottom_button_Click if set; like AutorunCompleted, assigning it
        /// replaces the previous handler.
        /// </summary>
        public ScrollRequestHandler ScrollToBottomRequested;

        // transfer progress from other threads
        public delegate void TransferProgressHandler(long position, long size, long bytespersecond);
        
        // timers
        System.Windows.Threading.DispatcherTimer timer_show_running, timer_show_stopping;
        /// <summary>
        /// timer_quick_autorun drives the runs themselves, and the second timer only refreshes the
        /// countdown text while the autorun popup is open.
        /// </summary>
        System.Windows.Threading.DispatcherTimer timer_quick_autorun, timer_quick_autorun_update_time_left_UI;
        /// <summary>
        /// Moment the countdown counts toward; it is set when the interval is applied and reset
        /// after each completed animation, not on each timer tick.
        /// </summary>
        DateTime quick_autorun_end_time;

        // for timer tick event
        int timer_show_what_UI_index = 0;

        #region Constructor

        /// <summary>
        /// Creates the four timers stopped, so nothing ticks until a start method, LoadSettings or
        /// a popup starts one.
        /// </summary>
        public AutorunPanel()
        {
            InitializeComponent();
            // set timers
            timer_show_running = new System.Windows.Threading.DispatcherTimer();
            timer_show_running.Stop();
            // Both indicator timers step every 300 ms, so one full five-frame dot cycle takes 1.5
            // seconds.
            timer_show_running.Interval = new TimeSpan(0, 0, 0, 0, 300);
            timer_show_running.Tick += timer_show_running_Tick;

            timer_show_stopping = new System.Windows.Threading.DispatcherTimer();
            timer_show_stopping.Stop();
            timer_show_stopping.Interval = new TimeSpan(0, 0, 0, 0, 300);
            timer_show_stopping.Tick += timer_show_stopping_Tick;

            timer_quick_autorun = new System.Windows.Threading.DispatcherTimer();
            timer_quick_autorun.Stop();
            // No interval is set here; set_quick_autorun_interval assigns one before it starts
            // this timer.
            timer_quick_autorun.Tick += timer_quick_autorun_Tick;

            timer_quick_autorun_update_time_left_UI = new System.Windows.Threading.DispatcherTimer();
            timer_quick_autorun_update_time_left_UI.Stop();
            // One-second refresh, matching the seconds resolution of the countdown text.
            timer_quick_autorun_update_time_left_UI.Interval = new TimeSpan(0, 0, 1);
            timer_quick_autorun_update_time_left_UI.Tick += timer_quick_autorun_update_time_left_UI_Tick;

            // initiate UI elements related to quick autorun
            CountdownText.Text = "";
            // Hidden rather than Collapsed keeps the progress panel's layout space reserved, so
            // showing it later does not shift neighbouring elements.
            ProgressPanel.Visibility = System.Windows.Visibility.Hidden;
            RunningStatusText.Visibility = System.Windows.Visibility.Hidden;
            // Collapsed, unlike the two elements above, so the button takes no space until
            // SetScrollToBottomVisible(true).
            ScrollToBottomButton.Visibility = System.Windows.Visibility.Collapsed;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Write-only; the host can enable or disable the button but cannot read the state back
        /// through this property.
        /// </summary>
        public bool is_quick_autorun_button_enabled
        {
            set
            {
                AutorunButton.IsEnabled = value;
            }
        }

        public bool is_output_options_button_enabled
        {
            set
            {
                OutputOptionsButton.IsEnabled = value;
            }
        }

        public bool is_scroll_to_bottom_button_enabled
        {
            set
            {
                ScrollToBottomButton.IsEnabled = value;
            }
        }

        // public method to set show scroll to bottom button
        public void SetScrollToBottomVisible(bool show_scroll_to_bottom_button)
        {
            // Collapsed instead of Hidden, so the hidden button also gives up its layout space.
            if (show_scroll_to_bottom_button)
            {
                ScrollToBottomButton.Visibility = Visibility.Visible;
            }
            else
            {
                ScrollToBottomButton.Visibility = Visibility.Collapsed;
            }
        }

        #endregion

        #region Private Functions
        /// <summary>
        /// Restores saved values into the controls, applies the saved autorun state, then attaches
        /// change handlers. Any exception is swallowed, and a failure part way through leaves every
        /// later handler unattached for the rest of the session.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                // autorun checkbox
                AutorunCheckBox.IsChecked = Properties.Settings.Default.quick_autorun_enabled;
                
                // autorun interval slider
                AutorunPeriodSlider.Value = Properties.Settings.Default.quick_autorun_slider_value;

                // output_messages detail_level slider
                OutputDetailSlider.Value = Properties.Settings.Default.output_detail_slider_value;
                // set the saved quick_autorun state
                if (AutorunCheckBox.IsChecked != null)
                {
                    // Slider position maps to seconds, e.g. position 4 gives 60, so the timer
                    // starts with a 60 s interval; a position outside 1 to 14 maps to 0, which
                    // disables the timer.
                    if (AutorunCheckBox.IsChecked.Value == true)
                        set_quick_autorun_interval(get_quick_autorun_time_in_seconds(Convert.ToInt32(AutorunPeriodSlider.Value)));
                    else
                        set_quick_autorun_interval(-1);
                }
                else
                    set_quick_autorun_interval(-1);
                // Sets the same value a second time; handlers are still unattached here, so this
                // assignment triggers nothing.
                AutorunPeriodSlider.Value = Properties.Settings.Default.quick_autorun_slider_value;

                // add event handlers now, so that restoring the values above does not trigger them
                AutorunPeriodSlider.ValueChanged += autorun_period_slider_ValueChanged;
                // Attached after IsChecked was restored, so restoring a checked state does not
                // call SaveSettings or restart the timer a second time.
                AutorunCheckBox.Checked += autorun_checkbox_Checked;
                AutorunCheckBox.Unchecked += autorun_checkbox_Unchecked;

                // output detail checkbox
                OutputDetailCheckBox.IsChecked = Properties.Settings.Default.output_detail_enabled;

                // Same ordering as for the autorun checkbox: restoring the value must not trigger
                // a save.
                OutputDetailCheckBox.Checked += Output_detail_checkbox_Checked;
                OutputDetailCheckBox.Unchecked += Output_detail_checkbox_Unchecked;

                // output operations detail_level slider
                OutputDetailSlider.Value = Properties.Settings.Default.output_detail_slider_value;
                // Attached only after the second restore of the value, so neither restore saves
                // anything.
                OutputDetailSlider.ValueChanged += output_detail_slider_ValueChanged;
                // output to file checkbox
                SaveToFileCheckBox.IsChecked = Properties.Settings.Default.output_to_file_enabled;

                // Attached after the restore, so a saved checked state does not trigger a save
                // while loading.
                SaveToFileCheckBox.Checked += save_output_to_file_checkbox_Checked;
                SaveToFileCheckBox.Unchecked += save_output_to_file_checkbox_Unchecked;

                // output file path
                OutputFilePathBox.Text = Properties.Settings.Default.output_file_path;

                // needed to set the initial autorun interval text in UI
                autorun_period_slider_ValueChanged(this, null);

                // needed to set the initial detail level texts in UI
                output_detail_slider_ValueChanged(this, null);
      
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies every option from the controls into Settings and persists them; an indeterminate
        /// (null) checkbox leaves its previously stored value unchanged. Errors while saving are
        /// swallowed silently.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                if (AutorunCheckBox.IsChecked != null)
                    Properties.Settings.Default.quick_autorun_enabled = AutorunCheckBox.IsChecked.Value;
                Properties.Settings.Default.quick_autorun_slider_value = Convert.ToInt32(AutorunPeriodSlider.Value);

                if (OutputDetailCheckBox.IsChecked != null)
                    Properties.Settings.Default.output_detail_enabled = OutputDetailCheckBox.IsChecked.Value;
                Properties.Settings.Default.output_detail_slider_value = Convert.ToInt32(OutputDetailSlider.Value);


                if (SaveToFileCheckBox.IsChecked != null)
                    Properties.Settings.Default.output_to_file_enabled = SaveToFileCheckBox.IsChecked.Value;
                // The path is stored trimmed, although BuildScriptHeader uses the untrimmed text
                // from the box.
                Properties.Settings.Default.output_file_path = OutputFilePathBox.Text.Trim();

                // Without this call the assignments above would only live in memory and be lost at
                // exit.
                Properties.Settings.Default.Save();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Any value of 2 or more starts autorun with that many seconds; 1, 0 or -1 stops it.
        /// Callers pass -1 to switch off, and an unmapped slider position arrives here as 0.
        /// </summary>
        void set_quick_autorun_interval(int new_seconds)
        {
            if (new_seconds > 1)
            {
                // TimeSpan(0, 0, s) takes whole seconds, e.g. 86400 becomes one day.
                timer_quick_autorun.Interval = new TimeSpan(0, 0, new_seconds);
                timer_quick_autorun.IsEnabled = true;
                // Restarting a running DispatcherTimer begins a fresh interval, so changing the
                // slider also resets the wait.
                timer_quick_autorun.Start();
                // set the end time (timer ticks != end time, because UI might not be rendered)
                quick_autorun_end_time = DateTime.Now + timer_quick_autorun.Interval;
            }
            else
            {
                // disable the timer
                timer_quick_autorun.IsEnabled = false;
                // Stopping leaves quick_autorun_end_time as it was; the countdown text is blanked
                // instead because the checkbox is unchecked.
                timer_quick_autorun.Stop();
            }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Stops the stopping indicator first, because both timers write RunningStatusText and
        /// share timer_show_what_UI_index.
        /// </summary>
        public void StartRunningIndicator()
        {
            // stop stopping timer
            timer_show_stopping.Stop();

            // Resetting to 0 means the first tick shows frame 1 ("Running. "), since the tick
            // increments before it chooses a frame.
            timer_show_what_UI_index = 0;
            timer_show_running.Start();
        }

        /// <summary>
        /// Stops both indicators and clears and hides the text, so the status area is empty again
        /// until a start method is called.
        /// </summary>
        public void StopIndicators()
        {
            timer_show_running.Stop();
            timer_show_stopping.Stop();
            RunningStatusText.Text = "";
            RunningStatusText.Visibility = System.Windows.Visibility.Hidden;
        }

        private void timer_show_running_Tick(object sender, EventArgs e)
        {
            // Pre-increment then modulo 5 cycles 1, 2, 3, 4, 0, 1 … so the five frames repeat
            // indefinitely.
            timer_show_what_UI_index = (++timer_show_what_UI_index) % 5;
            // Set on every tick because StopIndicators hides the text and the first tick after a
            // restart must show it again.
            RunningStatusText.Visibility = System.Windows.Visibility.Visible;

            switch (timer_show_what_UI_index)
            {
                case 0:
                    RunningStatusText.Text = "Running  ";
                    break;

                case 1:
                    RunningStatusText.Text = "Running. ";
                    break;

                case 2:
                    RunningStatusText.Text = "Running.. ";
                    break;

                case 3:
                    RunningStatusText.Text = "Running... ";
                    break;

                case 4:
                    RunningStatusText.Text = "Running....";
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Mirror of StartRunningIndicator: stops the running timer so only one animation writes
        /// the shared text.
        /// </summary>
        public void StartStoppingIndicator()
        {
            // stop running timer
            timer_show_running.Stop();

            timer_show_what_UI_index = 0;
            timer_show_stopping.Start();
        }

        private void timer_show_stopping_Tick(object sender, EventArgs e)
        {
            // Same shared counter and cycle as the running indicator, so its first frame is
            // "Stopping. ".
            timer_show_what_UI_index = (++timer_show_what_UI_index) % 5;
            RunningStatusText.Visibility = System.Windows.Visibility.Visible;

            switch (timer_show_what_UI_index)
            {
                case 0:
                    RunningStatusText.Text = "Stopping  ";
                    break;

                case 1:
                    RunningStatusText.Text = "Stopping. ";
                    break;

                case 2:
                    RunningStatusText.Text = "Stopping.. ";
                    break;

                case 3:
                    RunningStatusText.Text = "Stopping... ";
                    break;

                case 4:
                    RunningStatusText.Text = "Stopping....";
                    break;

                default:
                    break;
            }
        }

        #endregion


        #region quick autorun UI
        /// <summary>
        /// The storyboard is looked up by key in this control's resources on every tick; a missing
        /// or non-Storyboard resource would throw here.
        /// </summary>
        private void timer_quick_autorun_Tick(object sender, EventArgs e)
        {
            ((Storyboard)(this.Resources["quick_autorun_animation"])).Begin();
        } 


        /// <summary>
        /// Tells the host the autorun animation has finished, then restarts the countdown baseline
        /// from now, so the displayed countdown is measured from the animation's end.
        /// </summary>
        private void quick_autorun_animation_Completed(object sender, EventArgs e)
        {
            if (this.AutorunCompleted != null)
            {
                this.AutorunCompleted();
            }
            // reset end time
            quick_autorun_end_time = DateTime.Now + timer_quick_autorun.Interval;
        }

        /// <summary>
        /// Refreshes the popup's countdown once per second while autorun is checked and blanks it
        /// otherwise.
        /// </summary>
        private void timer_quick_autorun_update_time_left_UI_Tick(object sender, EventArgs e)
        {
            try
            {
                if (AutorunCheckBox.IsChecked != null && AutorunCheckBox.IsChecked.Value == true)
                {
                    TimeSpan time_left = quick_autorun_end_time - DateTime.Now;

                    // Parts are not zero-padded, e.g. 90 s left shows "0 : 1 : 30 left";
                    // TimeSpan.Hours excludes whole days.
                    CountdownText.Text = time_left.Hours.ToString() + " : " + time_left.Minutes.ToString() + " : " + time_left.Seconds.ToString() + " left";
                }
                else
                {
                    CountdownText.Text = "";
                }
            }
            catch
            {
                CountdownText.Text = "";
            }
        }
        #endregion

        #region Transfer Progress indicator UI


        /// <summary>
        /// Can be called from any thread. Off the UI thread it re-calls itself through the
        /// Dispatcher and waits, and on the UI thread it updates the panel. Errors in either branch
        /// are swallowed.
        /// </summary>
        public void ReportProgress(long position, long size, long bytespersecond)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                try
                {
                    // Dispatcher.Invoke is synchronous, so the calling worker thread blocks until
                    // the UI thread has drawn this update.
                    this.Dispatcher.Invoke(new TransferProgressHandler(ReportProgress), position, size, bytespersecond);
                }
                catch
                {
                }
            }
            else
            {
                try
                {
                    // A zero or negative position or size hides the panel; this covers the start
                    // of a transfer and also a reset by the caller.
                    if (position <= 0 || size <= 0)
                    {
                        ProgressPanel.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        if (ProgressPanel.Visibility == System.Windows.Visibility.Hidden)
                        {   
                            ProgressPanel.Visibility = System.Windows.Visibility.Visible;
                        }

                        // e.g. position 1536 and size 2048 show "1.50  KB / 2048  KB"; the rate,
                        // for example 1024 per second, is appended as "1024  Bytes/Sec".
                        ProgressText.Text = (convert_bytes_to_readable_string(position) + " / " + convert_bytes_to_readable_string(size));

                        ProgressText.Text += ("       " + convert_bytes_to_readable_string(bytespersecond) + "/Sec");
						
						try
                        {
                            // Integer percentage: position 512 of size 2048 gives 51200 / 2048 =
                            // 25; any fraction is discarded before the cast.
                            TransferProgressBar.Value = Math.Abs(((int)(((position) * 100) / size)));
                        }
                        catch
                        {
                        }
                    }
                }
                catch 
                {
                }
            }
        }

        /// <summary>
        /// Chooses a unit by size range, divides, and keeps two decimals by truncating rather than
        /// rounding. A whole-number result omits the decimals, and two spaces separate the number
        /// from the unit.
        /// </summary>
        private string convert_bytes_to_readable_string(long bytes)
        {
            double floor_divisor = 1;
            string suffix = "";
            // The boundary is inclusive, so exactly 1024 stays "1024  Bytes" and KB starts at
            // 1025.
            if (bytes <= 1024) //Takes care bytes to less than 1KB and converts it to KB
            {
                floor_divisor = 1;
                suffix = "Bytes";
            }
            else if (bytes > 1024 && bytes <= (1024 * 1024))
            {
                floor_divisor = 1024;
                suffix = "KB";
            }
            else if (bytes > (1024 * 1024) && bytes <= 1063256064)
            {
                floor_divisor = (1024 * 1024);
                suffix = "MB";
            }
            else if (bytes > 1063256064)
            {
                // 1024 * 1024 * 1024 is computed in int and is 1073741824, which still fits.
                floor_divisor = (1024 * 1024 * 1024);
                suffix = "GB";
            }
            double calculated_value = (((double)bytes) / floor_divisor);
            double temp_trunc = Math.Truncate(calculated_value);
            double temp_diff = (calculated_value - temp_trunc);
            string string_return;
            if (temp_diff > 0)
            {
                // e.g. 1536 / 1024 = 1.5, truncated part 1 and remainder 0.5, giving "1.50"; a
                // remainder of 0.005 gives "1.00".
                string_return = (temp_trunc + "." + Math.Truncate(temp_diff * 100).ToString("00"));
            }
            else
            {
                string_return = (temp_trunc + "");
            }
            return (string_return + "  " + suffix);//Returns converted number for display
        }

        #endregion


        #region event handlers
        private void output_options_button_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the popup, so a second click on the button closes it.
            OutputOptionsPopup.IsOpen = !OutputOptionsPopup.IsOpen;
        }

        private void autorun_button_Click(object sender, RoutedEventArgs e)
        {
            AutorunPopup.IsOpen = !AutorunPopup.IsOpen;
        }

        /// <summary>
        /// Applies the slider's current interval immediately and persists the enabled state.
        /// </summary>
        private void autorun_checkbox_Checked(object sender, RoutedEventArgs e)
        {
            set_quick_autorun_interval(get_quick_autorun_time_in_seconds(Convert.ToInt32(AutorunPeriodSlider.Value)));
            SaveSettings();
        }

        private void autorun_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            // -1 stops the timer; the countdown then blanks on its next refresh because the
            // checkbox is unchecked.
            set_quick_autorun_interval(-1);
            SaveSettings();
        }

        private void Output_detail_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        private void Output_detail_checkbox_Checked(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        /// <summary>
        /// Updates the checkbox label for the slider position, reapplies the interval if autorun is
        /// on, and saves only when called directly. Positions 1 to 14 match
        /// get_quick_autorun_time_in_seconds case for case.
        /// </summary>
        private void autorun_period_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // display corresponding time interval in the UI
            try
            {
                // Positions outside 1 to 14 blank the label; the matching seconds value is 0,
                // which leaves the timer off.
                switch (Convert.ToInt32(AutorunPeriodSlider.Value))
                {
                    case 1:
                        AutorunCheckBox.Content = "Run every 00 : 00 : 05";
                        break;
                    case 2:
                        AutorunCheckBox.Content = "Run every 00 : 00 : 10";
                        break;
                    case 3:
                        AutorunCheckBox.Content = "Run every 00 : 00 : 30";
                        break;
                    case 4:
                        AutorunCheckBox.Content = "Run every 00 : 01 : 00";
                        break;
                    case 5:
                        AutorunCheckBox.Content = "Run every 00 : 02 : 00";
                        break;
                    case 6:
                        AutorunCheckBox.Content = "Run every 00 : 05 : 00";
                        break;
                    case 7:
                        AutorunCheckBox.Content = "Run every 00 : 10 : 00";
                        break;
                    case 8:
                        AutorunCheckBox.Content = "Run every 00 : 30 : 00";
                        break;
                    case 9:
                        AutorunCheckBox.Content = "Run every 01 : 00 : 00";
                        break;
                    case 10:
                        AutorunCheckBox.Content = "Run every 02 : 00 : 00";
                        break;
                    case 11:
                        AutorunCheckBox.Content = "Run every 05 : 00 : 00";
                        break;
                    case 12:
                        AutorunCheckBox.Content = "Run every 10 : 00 : 00";
                        break;
                    case 13:
                        AutorunCheckBox.Content = "Run every 12 : 00 : 00";
                        break;
                    case 14:
                        AutorunCheckBox.Content = "Run daily";
                        break;

                    default:
                        AutorunCheckBox.Content = "";
                        break;
                }
            }
            catch
            {
            }

            // if checked then apply the new interval
            if (AutorunCheckBox.IsChecked != null)
            {
                // Reapplying restarts the timer and resets the countdown even if the position did
                // not change.
                if (AutorunCheckBox.IsChecked.Value == true)
                {
                    set_quick_autorun_interval(get_quick_autorun_time_in_seconds(Convert.ToInt32(AutorunPeriodSlider.Value)));
                }
            }

            // save only when called directly
            if (e == null)
                SaveSettings();
        }

        /// <summary>
        /// Maps slider positions 1 to 14 to seconds, e.g. 6 gives 300 (five minutes); any other
        /// position gives 0, which set_quick_autorun_interval treats as off.
        /// </summary>
        private int get_quick_autorun_time_in_seconds(int period)
        {
            try
            {
                switch (period)
                {
                    case 1:
                        return 5;
                    case 2:
                        return 10;
                    case 3:
                        return 30;
                    case 4:
                        return 60;
                    case 5:
                        return 120;
                    case 6:
                        return 300;
                    case 7:
                        return 600;
                    case 8:
                        return 1800;
                    case 9:
                        return 3600;
                    case 10:
                        return 7200;
                    case 11:
                        return 18000;
                    case 12:
                        return 36000;
                    case 13:
                        return 43200;
                    case 14:
                        return 86400;

                    default:
                        return 0;

                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Reverse of get_quick_autorun_time_in_seconds: rounds a number of seconds up to the first
        /// period that is at least that long, e.g. 45 gives 4 (60 s) and 0 or a negative value
        /// gives 1. Anything above 86400 gives 0.
        /// </summary>
        private int get_quick_autorun_period_from_time(int time_sec)
        {
            try
            {
                if (time_sec <= 5)
                {
                    return 1;
                }
                else if (time_sec <= 10)
                {
                    return 2;
                }
                else if (time_sec <= 30)
                {
                    return 3;
                }
                else if (time_sec <= 60)
                {
                    return 4;
                }
                else if (time_sec <= 120)
                {
                    return 5;
                }
                else if (time_sec <= 300)
                {
                    return 6;
                }
                else if (time_sec <= 600)
                {
                    return 7;
                }
                else if (time_sec <= 1800)
                {
                    return 8;
                }
                else if (time_sec <= 3600)
                {
                    return 9;
                }
                else if (time_sec <= 7200)
                {
                    return 10;
                }
                else if (time_sec <= 18000)
                {
                    return 11;
                }
                else if (time_sec <= 36000)
                {
                    return 12;
                }
                else if (time_sec <= 43200)
                {
                    return 13;
                }
                else if (time_sec <= 86400)
                {
                    return 14;
                }
            }
            catch
            {
            }
            return 0;
        }
        #endregion

        /// <summary>
        /// Shows the title and description for detail positions 1 to 4, blanks both texts for any
        /// other position, and always saves, including the direct call from LoadSettings.
        /// </summary>
        private void output_detail_slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // display corresponding detail level in the blocks
            try
            {
                switch (Convert.ToInt32(OutputDetailSlider.Value))
                {
                    case 1:
                        DetailTitleText.Text = "least detailed";
                        DetailDescriptionText.Text = "basic status only";
                        break;
                    case 2:
                        DetailTitleText.Text = "less detailed";
                        DetailDescriptionText.Text = "status and errors";
                        break;
                    case 3:
                        DetailTitleText.Text = "more detailed";
                        DetailDescriptionText.Text = "+ successful operations";
                        break;
                    case 4:
                        DetailTitleText.Text = "most detailed";
                        DetailDescriptionText.Text = "+ detailed status/progress";
                        break;
                    default:
                        DetailTitleText.Text = "";
                        DetailDescriptionText.Text = "";
                        break;
                }
            }
            catch
            {
            }
            // Unlike the autorun slider handler, this saves on every value change, so dragging the
            // slider persists settings repeatedly.
            SaveSettings();
        }

        /// <summary>
        /// Clears any stale countdown text; the first refresh comes one second after opening, so
        /// the text starts blank.
        /// </summary>
        private void quick_autorun_popup_Opened(object sender, EventArgs e)
        {
            CountdownText.Text = "";
            timer_quick_autorun_update_time_left_UI.IsEnabled = true;
            timer_quick_autorun_update_time_left_UI.Start();
        }

        /// <summary>
        /// Stops the countdown refresh while the popup is closed; the autorun timer itself keeps
        /// running.
        /// </summary>
        private void quick_autorun_popup_Closed(object sender, EventArgs e)
        {
            timer_quick_autorun_update_time_left_UI.Stop();
            timer_quick_autorun_update_time_left_UI.IsEnabled = false;
        }

        /// <summary>
        /// Only forwards the click; the host does the scrolling through ScrollToBottomRequested.
        /// </summary>
        private void scroll_to_bottom_button_Click(object sender, RoutedEventArgs e)
        {
            if (this.ScrollToBottomRequested != null)
            {
                this.ScrollToBottomRequested();
            }
        }


        #region public functions for mainwindow
        // to get settings to create logs from
        public string BuildScriptHeader()
        {
            // Script lines the worker puts before the script (LoadScript's scriptHeader). Returns an
            // empty string when neither option is on. Each line ends with a newline, so level 2 with
            // file out.txt gives OUTPUTDETAIL(NORMAL), a newline, LOGTO("out.txt", TRUE) and a
            // newline. Emptiness is tested on the trimmed path, but the untrimmed text is
            // used.
            string clean_text = "";

            // An indeterminate or unchecked box adds no detail line at all.
            if (OutputDetailCheckBox.IsChecked != null)
            {
                if (OutputDetailCheckBox.IsChecked.Value == true)
                {
                    try
                    {
                        // Slider positions line up with the texts in
                        // output_detail_slider_ValueChanged; any other position adds nothing.
                        switch (Convert.ToInt32(OutputDetailSlider.Value))
                        {
                            case 1:
                                clean_text = clean_text + "OUTPUTDETAIL(SILENT)" + Environment.NewLine;
                                break;
                            case 2:
                                clean_text = clean_text + "OUTPUTDETAIL(NORMAL)" + Environment.NewLine;
                                break;
                            case 3:
                                clean_text = clean_text + "OUTPUTDETAIL(VERBOSE)" + Environment.NewLine;
                                break;
                            case 4:
                                clean_text = clean_text + "OUTPUTDETAIL(DEBUG)" + Environment.NewLine;
                                break;
                        }
                    }
                    catch
                    {
                    }
                }
            }


            // The LOGTO line is written after any OUTPUTDETAIL line, so with both options on the
            // detail line comes first.
            if (SaveToFileCheckBox.IsChecked != null)
            {
                if (SaveToFileCheckBox.IsChecked.Value == true)
                {
                    if (OutputFilePathBox.Text.Trim().Length > 0)
                    {
                        string filepath_to_save = OutputFilePathBox.Text;
                        clean_text = clean_text + "LOGTO(\"" + filepath_to_save + "\", TRUE)" + Environment.NewLine;
                    }
                }
            }

            return clean_text;
        }
        #endregion

        #region functions related to output_to_file option UI
        /// <summary>
        /// Lets the user pick or type a log file path, then saves settings whether the dialog was
        /// confirmed, cancelled or failed.
        /// </summary>
        private void browse_output_file_button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.SaveFileDialog save_file_dialog = new Microsoft.Win32.SaveFileDialog();
                // False lets the user type a path whose folder does not exist yet.
                save_file_dialog.CheckPathExists = false;
                save_file_dialog.Filter = "Log files (.txt)|*.txt";
                save_file_dialog.Title = "Choose or type new file to save log";
                // Starts in the last used folder only if it is non-empty and still exists;
                // otherwise it opens on the current user's Desktop.
                if (PelleTec.Properties.Settings.Default.last_open_path != null
                    && PelleTec.Properties.Settings.Default.last_open_path.Length > 0
                    && System.IO.Directory.Exists(PelleTec.Properties.Settings.Default.last_open_path))
                {
                    save_file_dialog.InitialDirectory = PelleTec.Properties.Settings.Default.last_open_path;
                }
                else
                {
                    save_file_dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                // ShowDialog returns bool?, so comparing with true treats cancel and null alike
                // and leaves the box unchanged.
                if (save_file_dialog.ShowDialog() == true)
                {
                    OutputFilePathBox.Text = save_file_dialog.FileName;
                }
            }
            catch (Exception eu)
            {
                // Shows the exception message to the user; the result of the message box is not
                // used.
                MessageBoxResult result = MessageBox.Show("Problem with choosing the output file :" + eu.Message);
            }
            SaveSettings();
        }

        private void save_output_to_file_checkbox_Checked(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        private void save_output_to_file_checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }
        #endregion

        /// <summary>
        /// Mirrors the path box into the preview text in parentheses on every keystroke; an empty
        /// box shows "()".
        /// </summary>
        private void output_file_text_TextChanged(object sender, TextChangedEventArgs e)
        {
            OutputFilePreviewText.Text = "(" + OutputFilePathBox.Text + ")";
        }

        private void hyperlink_Windows_scheduler_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the Windows Task Scheduler through the Control Panel launcher; any launch
                // failure is ignored.
                System.Diagnostics.Process.Start("control.exe", "schedtasks");
            }
            catch { }
        }

        /// <summary>
        /// Modal, owned by the window hosting this control and centred on it, so this handler does
        /// not return until that window closes.
        /// </summary>
        private void hyperlink_PelleTec_scheduler_Click(object sender, RoutedEventArgs e)
        {
            // open a window for scheduling tasks
            SchedulerWindow new_task_scheduler = new SchedulerWindow();
            new_task_scheduler.Owner = Window.GetWindow(this);
            new_task_scheduler.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            new_task_scheduler.ShowDialog();
        }

        
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starting a process with the URI opens it in the default handler; no exception
            // handling surrounds this call, unlike the Windows scheduler link.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled keeps WPF from also trying to navigate to the URI itself.
            e.Handled = true;
        }
    }
}
