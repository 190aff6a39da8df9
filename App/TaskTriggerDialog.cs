/*
 * Edits the first trigger of a Task Scheduler task definition through a WPF dialog. When the
 * window loads, LoadTrigger copies a one-time, daily, weekly or monthly trigger into radio
 * buttons, date and time pickers, day and month check boxes and an execution time limit combo box.
 * An empty trigger collection instead shows a message and closes the window. Checking a radio
 * button runs a handler that shows the matching labels and panels. On OK, ValidateInput checks the
 * inputs, SaveTrigger replaces trigger 1 with a new trigger of the chosen kind built from the
 * controls, and DialogResult becomes true; the nested enums hold the bit layouts that the load and
 * save paths share.
 */
namespace App {
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows;
    using System;
    using System.Windows.Controls;
    using System.Windows.Threading;
    using System.IO;


    public partial class TaskTriggerDialog : System.Windows.Window {
        /// <summary>
        /// Owned by the caller and edited in place. SaveTrigger replaces its first trigger when OK
        /// passes validation, and nothing else in this dialog writes to it.
        /// </summary>
        public TaskScheduler.ITaskDefinition TaskDefinition;

        /// <summary>
        /// Only stores the caller's reference; nothing is read from the definition until the Loaded
        /// event calls LoadTrigger. InitializeComponent runs first so that every named control
        /// exists before any handler or LoadTrigger touches it. A null definition is not checked
        /// here, and LoadTrigger would then throw on its first Triggers access.
        /// </summary>
        public TaskTriggerDialog(TaskScheduler.ITaskDefinition taskDefinition) {
            this.InitializeComponent();
            this.TaskDefinition = taskDefinition;
        }

        /// <summary>
        /// LoadTrigger runs here, after the window has been created, which is what lets it call
        /// Close when no trigger exists. The IsChecked changes it makes raise the radio Checked
        /// handlers, so labels and panels match the stored schedule before the user sees them.
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            this.LoadTrigger();
        }

        /// <summary>
        /// Fills the controls from trigger 1 according to its Type. Each handled case checks one
        /// radio button, parses StartBoundary into both pickers, copies Enabled, and then sets
        /// CheckStopIfRunsLong and the combo box from ExecutionTimeLimit; the weekly and monthly
        /// cases also set their day or month boxes. Every branch of the switch ends in a return, so
        /// only an empty collection reaches the code after it.
        /// </summary>
        private void LoadTrigger() {
            // Count is checked before any access to Triggers[1], which needs at least one trigger
            // to exist.
            if ((this.TaskDefinition.Triggers.Count > 0)) {
                if (((this.TaskDefinition.Triggers[1].Type != TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY) 
                            || ((this.TaskDefinition.Triggers[1].Type != TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY) 
                            || ((this.TaskDefinition.Triggers[1].Type != TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY) 
                            || (this.TaskDefinition.Triggers[1].Type != TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME))))) {
                    // The Task Scheduler trigger collection is indexed from 1, so index 1 is its
                    // first trigger. SaveTrigger removes index 1 before it creates the
                    // replacement.
                    TaskScheduler.ITrigger trigger = this.TaskDefinition.Triggers[1];
                    // Each case repeats one pattern: radio button, start date and time,
                    // type-specific boxes, Enabled, then the time limit. A change to that pattern
                    // has to be made in all four cases and in the matching branch of SaveTrigger,
                    // or a stored trigger will not come back the way it was saved.
                    switch (trigger.Type) {
                        case TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME:
                            // Checking RadioOnce raises radio_button_once_Checked immediately,
                            // which shows the one-time labels and collapses both the weekly and
                            // monthly panels before the rest of this case runs.
                            this.RadioOnce.IsChecked = true;
                            // DateTime.TryParse uses the current culture and returns false for
                            // null. In that case the pickers show DateTime.MinValue.
                            System.DateTime d = System.DateTime.MinValue;
                            // The cast re-reads trigger 1 as ITimeTrigger to reach StartBoundary.
                            // One parsed value feeds both pickers, so the date picker and the time
                            // picker start from the same instant.
                            if (System.DateTime.TryParse(((TaskScheduler.ITimeTrigger)(this.TaskDefinition.Triggers[1])).StartBoundary, out d)) {
                                // DisplayDate is set as well as SelectedDate so the calendar opens
                                // on the stored month rather than on today's.
                                this.StartDatePicker.DisplayDate = d;
                                this.StartDatePicker.SelectedDate = d;
                                // SaveTrigger takes the date from StartDatePicker and formats this
                                // value with table entry 2266, so the two pickers are written back
                                // as separate pieces even though both were loaded from one value.
                                this.StartTimePicker.Value = d;
                            }
                            else {
                                // After a failed parse both pickers still hold a value, so
                                // ValidateInput's date and time checks pass and OK writes
                                // DateTime.MinValue's date and time unless the user changes them
                                // first.
                                this.StartDatePicker.DisplayDate = System.DateTime.MinValue;
                                this.StartDatePicker.SelectedDate = System.DateTime.MinValue;
                                this.StartTimePicker.Value = System.DateTime.MinValue;
                            }

                            // Enabled on the trigger is a plain bool, so this assignment never
                            // leaves CheckEnabled in the indeterminate state.
                            this.CheckEnabled.IsChecked = trigger.Enabled;
                            // A null limit returns before SelectExecutionTimeLimit, so the combo
                            // box keeps its XAML default of index 0.
                            if ((trigger.ExecutionTimeLimit == null)) {
                                this.CheckStopIfRunsLong.IsChecked = false;
                                return;
                            }

                            // The box is checked only when the limit is non-empty and differs from
                            // table entry 2237; either case counts as no limit.
                            // SelectExecutionTimeLimit still runs, so the combo box shows the
                            // stored string even while unchecked.
                            this.CheckStopIfRunsLong.IsChecked = ((trigger.ExecutionTimeLimit.Equals(EncodedStringTable.ReadString(2237)) != true) 
                                        && (trigger.ExecutionTimeLimit.Length > 0));
                            this.SelectExecutionTimeLimit(trigger.ExecutionTimeLimit);
                            return;
                        // Only StartBoundary, Enabled and ExecutionTimeLimit are read for a daily
                        // trigger. DaysInterval is not shown anywhere, and SaveTrigger always
                        // writes 1, so saving through OK turns any other stored interval into 1.
                        case TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY:
                            this.RadioDaily.IsChecked = true;
                            System.DateTime dailyStart = System.DateTime.MinValue;
                            if (System.DateTime.TryParse(((TaskScheduler.IDailyTrigger)(this.TaskDefinition.Triggers[1])).StartBoundary, out dailyStart)) {
                                this.StartDatePicker.DisplayDate = dailyStart;
                                this.StartDatePicker.SelectedDate = dailyStart;
                                this.StartTimePicker.Value = dailyStart;
                            }
                            else {
                                this.StartDatePicker.DisplayDate = System.DateTime.MinValue;
                                this.StartDatePicker.SelectedDate = System.DateTime.MinValue;
                                this.StartTimePicker.Value = System.DateTime.MinValue;
                            }

                            this.CheckEnabled.IsChecked = trigger.Enabled;
                            if ((trigger.ExecutionTimeLimit == null)) {
                                this.CheckStopIfRunsLong.IsChecked = false;
                                return;
                            }

                            this.CheckStopIfRunsLong.IsChecked = ((trigger.ExecutionTimeLimit.Equals(EncodedStringTable.ReadString(2237)) != true) 
                                        && (trigger.ExecutionTimeLimit.Length > 0));
                            this.SelectExecutionTimeLimit(trigger.ExecutionTimeLimit);
                            return;
                        // WeeksInterval is not read for display; SaveTrigger writes 1, so a stored
                        // interval other than 1 becomes 1 on OK. The day boxes are filled from
                        // DaysOfWeek further down.
                        case TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY:
                            this.RadioWeekly.IsChecked = true;
                            // The cast is kept in a local because DaysOfWeek is read seven times
                            // below and StartBoundary once.
                            TaskScheduler.IWeeklyTrigger weeklyTrigger = ((TaskScheduler.IWeeklyTrigger)(this.TaskDefinition.Triggers[1]));
                            System.DateTime weeklyStart = System.DateTime.MinValue;
                            if (System.DateTime.TryParse(weeklyTrigger.StartBoundary, out weeklyStart)) {
                                this.StartDatePicker.DisplayDate = weeklyStart;
                                this.StartDatePicker.SelectedDate = weeklyStart;
                                this.StartTimePicker.Value = weeklyStart;
                            }
                            else {
                                this.StartDatePicker.DisplayDate = System.DateTime.MinValue;
                                this.StartDatePicker.SelectedDate = System.DateTime.MinValue;
                                this.StartTimePicker.Value = System.DateTime.MinValue;
                            }

                            // Every day box is assigned from its own bit, true or false, so none
                            // keeps a XAML default or a value from an earlier load. For example,
                            // DaysOfWeek 65 (1 | 64) ticks Sunday and Saturday only. Bits above 64
                            // have no box, so they are not shown and are not written back if the
                            // trigger is saved again.
                            this.CheckSunday.IsChecked = ((weeklyTrigger.DaysOfWeek & 1) 
                                        != 0);
                            this.CheckMonday.IsChecked = ((weeklyTrigger.DaysOfWeek & 2) 
                                        != 0);
                            this.CheckTuesday.IsChecked = ((weeklyTrigger.DaysOfWeek & 4) 
                                        != 0);
                            this.CheckWednesday.IsChecked = ((weeklyTrigger.DaysOfWeek & 8) 
                                        != 0);
                            this.CheckThursday.IsChecked = ((weeklyTrigger.DaysOfWeek & 16) 
                                        != 0);
                            this.CheckFriday.IsChecked = ((weeklyTrigger.DaysOfWeek & 32) 
                                        != 0);
                            this.CheckSaturday.IsChecked = ((weeklyTrigger.DaysOfWeek & 64) 
                                        != 0);
                            this.CheckEnabled.IsChecked = trigger.Enabled;
                            if ((trigger.ExecutionTimeLimit == null)) {
                                this.CheckStopIfRunsLong.IsChecked = false;
                                return;
                            }

                            this.CheckStopIfRunsLong.IsChecked = ((trigger.ExecutionTimeLimit.Equals(EncodedStringTable.ReadString(2237)) != true) 
                                        && (trigger.ExecutionTimeLimit.Length > 0));
                            this.SelectExecutionTimeLimit(trigger.ExecutionTimeLimit);
                            return;
                        // The monthly case fills the month boxes, the numbered day boxes and the
                        // last-day box from three separate trigger properties before it parses
                        // StartBoundary.
                        case TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY:
                            this.RadioMonthly.IsChecked = true;
                            TaskScheduler.IMonthlyTrigger monthlyTrigger = ((TaskScheduler.IMonthlyTrigger)(this.TaskDefinition.Triggers[1]));
                            // MonthsOfYear uses the MonthFlags bits, from January = 1 to December
                            // = 2048. DaysOfMonth uses the MonthDays bits.
                            this.SetMonths(monthlyTrigger.MonthsOfYear);
                            this.SetMonthDays(monthlyTrigger.DaysOfMonth);
                            // RunOnLastDayOfMonth has its own check box, separate from the 31
                            // numbered day boxes, and SaveTrigger writes it back as its own
                            // property.
                            this.CheckRunOnLastDay.IsChecked = monthlyTrigger.RunOnLastDayOfMonth;
                            System.DateTime monthlyStart = System.DateTime.MinValue;
                            if (System.DateTime.TryParse(monthlyTrigger.StartBoundary, out monthlyStart)) {
                                this.StartDatePicker.DisplayDate = monthlyStart;
                                this.StartDatePicker.SelectedDate = monthlyStart;
                                this.StartTimePicker.Value = monthlyStart;
                            }
                            else {
                                this.StartDatePicker.DisplayDate = System.DateTime.MinValue;
                                this.StartDatePicker.SelectedDate = System.DateTime.MinValue;
                                this.StartTimePicker.Value = System.DateTime.MinValue;
                            }

                            this.CheckEnabled.IsChecked = trigger.Enabled;
                            if ((trigger.ExecutionTimeLimit == null)) {
                                this.CheckStopIfRunsLong.IsChecked = false;
                                return;
                            }

                            this.CheckStopIfRunsLong.IsChecked = ((trigger.ExecutionTimeLimit.Equals(EncodedStringTable.ReadString(2237)) != true) 
                                        && (trigger.ExecutionTimeLimit.Length > 0));
                            this.SelectExecutionTimeLimit(trigger.ExecutionTimeLimit);
                            return;
                        default:
                            return;
                    }
                }
            }

            // Reached when the definition has no triggers. Unknown trigger kinds return from the
            // switch default without this message, which leaves the dialog open with no radio
            // button checked. Closing from Loaded leaves DialogResult unset, so ShowDialog returns
            // false.
            this.ShowMissingTriggerMessage();
            this.Close();
        }

        /// <summary>
        /// Picks a branch from the radio buttons in the order Once, Daily, Weekly, Monthly, and the
        /// first checked one wins. Each branch removes trigger 1, creates a trigger of the chosen
        /// kind, and fills its start, schedule, Enabled and time limit from the controls. If no
        /// radio button is checked, no branch runs and the definition is left exactly as it was.
        /// Only the in-memory definition changes; nothing here registers or stores the task.
        /// </summary>
        private void SaveTrigger() {
            // IsChecked is a nullable bool, so comparing with true treats both false and null as
            // not selected.
            if ((this.RadioOnce.IsChecked == true)) {
                // Remove runs before Create so that a definition holding one trigger still holds
                // exactly one after the save.
                this.TaskDefinition.Triggers.Remove(1);
                // Create returns a general ITrigger; pairing TASK_TRIGGER_TIME with the
                // ITimeTrigger cast is what makes the cast succeed, and a type code paired with a
                // different interface would throw InvalidCastException here.
                TaskScheduler.ITimeTrigger timeTrigger = ((TaskScheduler.ITimeTrigger)(this.TaskDefinition.Triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_TIME)));
                // StartBoundary is built from the date picker's date, a separator and the time
                // picker's time, each formatted with a string table entry. LoadTrigger reads it
                // back with DateTime.TryParse, so the joined text must stay parseable or the
                // pickers reopen at DateTime.MinValue. StartTimePicker.Value.Value throws on null,
                // and ValidateInput rejects a missing time before button_OK_Click calls this
                // method.
                timeTrigger.StartBoundary = (this.StartDatePicker.SelectedDate.Value.ToString(EncodedStringTable.ReadString(2242)) 
                            + (EncodedStringTable.ReadString(2263) 
                            + this.StartTimePicker.Value.Value.ToString(EncodedStringTable.ReadString(2266))));
                // A CheckEnabled box in the indeterminate state saves as false, because only true
                // passes the comparison.
                timeTrigger.Enabled = (this.CheckEnabled.IsChecked == true);
                if ((this.CheckStopIfRunsLong.IsChecked == true)) {
                    // CheckStopIfRunsLong alone decides which limit is stored; the combo box's
                    // enabled state is not consulted, only its selected item.
                    timeTrigger.ExecutionTimeLimit = this.GetExecutionTimeLimit();
                    return;
                }

                // An empty limit is what LoadTrigger reads back as an unchecked box, because it
                // checks the box only for a non-empty limit.
                timeTrigger.ExecutionTimeLimit = "";
                return;
            }

            // The daily branch follows the one-time branch step for step, with DaysInterval as its
            // only extra property.
            if ((this.RadioDaily.IsChecked == true)) {
                this.TaskDefinition.Triggers.Remove(1);
                TaskScheduler.IDailyTrigger dailyTrigger = ((TaskScheduler.IDailyTrigger)(this.TaskDefinition.Triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY)));
                // An interval of 1 means every day, matching the daily label text. The weekly
                // branch sets WeeksInterval to 1 in the same way.
                dailyTrigger.DaysInterval = 1;
                // Built from the same three table entries as the other branches, so a change to
                // the date format, separator or time format has to be made in all four branches
                // for LoadTrigger to parse every kind alike.
                dailyTrigger.StartBoundary = (this.StartDatePicker.SelectedDate.Value.ToString(EncodedStringTable.ReadString(2242)) 
                            + (EncodedStringTable.ReadString(2263) 
                            + this.StartTimePicker.Value.Value.ToString(EncodedStringTable.ReadString(2266))));
                dailyTrigger.Enabled = (this.CheckEnabled.IsChecked == true);
                if ((this.CheckStopIfRunsLong.IsChecked == true)) {
                    dailyTrigger.ExecutionTimeLimit = this.GetExecutionTimeLimit();
                    return;
                }

                dailyTrigger.ExecutionTimeLimit = "";
                return;
            }

            // The weekly branch adds the seven day boxes, combined into a WeekDays mask, to the
            // common start, Enabled and limit steps.
            if ((this.RadioWeekly.IsChecked == true)) {
                this.TaskDefinition.Triggers.Remove(1);
                // Created with TASK_TRIGGER_WEEKLY so that the IWeeklyTrigger cast, and with it
                // DaysOfWeek and WeeksInterval, is available.
                TaskScheduler.IWeeklyTrigger weeklyTrigger = ((TaskScheduler.IWeeklyTrigger)(this.TaskDefinition.Triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_WEEKLY)));
                weeklyTrigger.StartBoundary = (this.StartDatePicker.SelectedDate.Value.ToString(EncodedStringTable.ReadString(2242)) 
                            + (EncodedStringTable.ReadString(2263) 
                            + this.StartTimePicker.Value.Value.ToString(EncodedStringTable.ReadString(2266))));
                weeklyTrigger.WeeksInterval = 1;
                TaskTriggerDialog.WeekDays days = TaskTriggerDialog.WeekDays.None;
                // Each ticked box ORs in its own bit, and a box that is unchecked or indeterminate
                // adds nothing. Ticking Tuesday and Thursday gives 4 | 16 = 20.
                if ((this.CheckSunday.IsChecked == true)) {
                    days = (days 
                                | TaskTriggerDialog.WeekDays.Sunday);
                }

                if ((this.CheckMonday.IsChecked == true)) {
                    days = (days 
                                | TaskTriggerDialog.WeekDays.Monday);
                }

                if ((this.CheckTuesday.IsChecked == true)) {
                    days = (days 
                                | TaskTriggerDialog.WeekDays.Tuesday);
                }

                if ((this.CheckWednesday.IsChecked == true)) {
                    days = (days 
                                | TaskTriggerDialog.WeekDays.Wednesday);
                }

                if ((this.CheckThursday.IsChecked == true)) {
                    days = (days 
                                | TaskTriggerDialog.WeekDays.Thursday);
                }

                if ((this.CheckFriday.IsChecked == true)) {
                    days = (days 
                                | TaskTriggerDialog.WeekDays.Friday);
                }

                if ((this.CheckSaturday.IsChecked == true)) {
                    days = (days 
                                | TaskTriggerDialog.WeekDays.Saturday);
                }

                // A weekly trigger needs at least one day, so with none ticked, Sunday (bit 1) is
                // stored. ValidateInput already rejects an empty set when saving through OK.
                if ((((int)(days)) 
                            == 0)) {
                    days = TaskTriggerDialog.WeekDays.Sunday;
                }

                // Monday and Friday give 2 | 32 = 34, and all seven days give 127. The WeekDays
                // values must match the masks LoadTrigger tests on DaysOfWeek.
                weeklyTrigger.DaysOfWeek = ((short)(days));
                weeklyTrigger.Enabled = (this.CheckEnabled.IsChecked == true);
                if ((this.CheckStopIfRunsLong.IsChecked == true)) {
                    weeklyTrigger.ExecutionTimeLimit = this.GetExecutionTimeLimit();
                    return;
                }

                weeklyTrigger.ExecutionTimeLimit = "";
                return;
            }

            // The monthly branch writes the months, the numbered days and the last-day flag as
            // three separate properties; none of them is derived from another.
            if ((this.RadioMonthly.IsChecked == true)) {
                this.TaskDefinition.Triggers.Remove(1);
                TaskScheduler.IMonthlyTrigger monthlyTrigger = ((TaskScheduler.IMonthlyTrigger)(this.TaskDefinition.Triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_MONTHLY)));
                monthlyTrigger.StartBoundary = (this.StartDatePicker.SelectedDate.Value.ToString(EncodedStringTable.ReadString(2242)) 
                            + (EncodedStringTable.ReadString(2263) 
                            + this.StartTimePicker.Value.Value.ToString(EncodedStringTable.ReadString(2266))));
                // MonthFlags is backed by short, and its largest combination, all twelve months,
                // is 4095, so the cast loses nothing.
                monthlyTrigger.MonthsOfYear = ((short)(this.GetSelectedMonths()));
                // Day n is bit n-1, so days 1 and 15 give 1 | 16384 = 16385. Day 31 is 1073741824
                // (bit 30), so the sign bit is never set. The last day of the month is carried by
                // RunOnLastDayOfMonth, not by a day bit.
                monthlyTrigger.DaysOfMonth = ((int)(this.GetSelectedMonthDays()));
                // Written as its own flag even when numbered days are ticked, so a trigger can
                // hold both day 15 and the last day of the month.
                monthlyTrigger.RunOnLastDayOfMonth = (this.CheckRunOnLastDay.IsChecked == true);
                monthlyTrigger.Enabled = (this.CheckEnabled.IsChecked == true);
                if ((this.CheckStopIfRunsLong.IsChecked == true)) {
                    monthlyTrigger.ExecutionTimeLimit = this.GetExecutionTimeLimit();
                    return;
                }

                monthlyTrigger.ExecutionTimeLimit = "";
            }
        }

        /// <summary>
        /// Returns None when nothing is ticked, and ValidateInput relies on that zero to reject a
        /// monthly schedule.
        /// </summary>
        private TaskTriggerDialog.MonthFlags GetSelectedMonths() {
            // Starts from None and ORs in one bit per ticked month box; a null box counts as
            // unticked. March and December give 4 | 2048 = 2052, and all twelve give 4095.
            TaskTriggerDialog.MonthFlags months = TaskTriggerDialog.MonthFlags.None;
            if ((this.CheckJanuary.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.January);
            }

            if ((this.CheckFebruary.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.February);
            }

            if ((this.CheckMarch.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.March);
            }

            if ((this.CheckApril.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.April);
            }

            if ((this.CheckMay.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.May);
            }

            if ((this.CheckJune.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.June);
            }

            if ((this.CheckJuly.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.July);
            }

            if ((this.CheckAugust.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.August);
            }

            if ((this.CheckSeptember.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.September);
            }

            if ((this.CheckOctober.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.October);
            }

            if ((this.CheckNovember.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.November);
            }

            if ((this.CheckDecember.IsChecked == true)) {
                months = (months 
                            | TaskTriggerDialog.MonthFlags.December);
            }

            // ValidateInput and SaveTrigger both call this method, so validation checks the same
            // set of months that MonthsOfYear receives.
            return months;
        }

        /// <summary>
        /// Bit n-1 maps to month n, so a value of 5 (1 | 4) ticks January and March. Bits above
        /// 2048 are ignored.
        /// </summary>
        private void SetMonths(short months) {
            // Every month box is assigned from its bit, so all twelve are overwritten on each load
            // and none keeps its earlier state.
            this.CheckJanuary.IsChecked = ((months & 1) 
                        != 0);
            this.CheckFebruary.IsChecked = ((months & 2) 
                        != 0);
            this.CheckMarch.IsChecked = ((months & 4) 
                        != 0);
            this.CheckApril.IsChecked = ((months & 8) 
                        != 0);
            this.CheckMay.IsChecked = ((months & 16) 
                        != 0);
            this.CheckJune.IsChecked = ((months & 32) 
                        != 0);
            this.CheckJuly.IsChecked = ((months & 64) 
                        != 0);
            this.CheckAugust.IsChecked = ((months & 128) 
                        != 0);
            this.CheckSeptember.IsChecked = ((months & 256) 
                        != 0);
            this.CheckOctober.IsChecked = ((months & 512) 
                        != 0);
            this.CheckNovember.IsChecked = ((months & 1024) 
                        != 0);
            this.CheckDecember.IsChecked = ((months & 2048) 
                        != 0);
        }

        /// <summary>
        /// The case index must follow the order of the ComboBox items in the XAML. Each table entry
        /// must also equal the one SelectExecutionTimeLimit compares for the same index. With no
        /// selection (index -1) the result is empty, which LoadTrigger later reads as no limit.
        /// </summary>
        private string GetExecutionTimeLimit() {
            string limit;
            // SelectedIndex is -1 when the combo box has no selection, and that value falls to the
            // default case.
            switch (this.ExecutionTimeLimitBox.SelectedIndex) {
                case 0:
                    // Index i here and the comparison for index i in SelectExecutionTimeLimit read
                    // the same table entry; that pairing is what lets a saved limit return to the
                    // same item on the next load.
                    limit = EncodedStringTable.ReadString(2283);
                    break;
                case 1:
                    limit = EncodedStringTable.ReadString(2294);
                    break;
                case 2:
                    limit = EncodedStringTable.ReadString(2303);
                    break;
                case 3:
                    limit = EncodedStringTable.ReadString(2312);
                    break;
                case 4:
                    limit = EncodedStringTable.ReadString(2321);
                    break;
                case 5:
                    limit = EncodedStringTable.ReadString(2330);
                    break;
                case 6:
                    limit = EncodedStringTable.ReadString(2341);
                    break;
                case 7:
                    limit = EncodedStringTable.ReadString(2348);
                    break;
                default:
                    limit = "";
                    break;
            }

            // The string is returned as read from the table, and SaveTrigger stores it unchanged
            // as ExecutionTimeLimit.
            return limit;
        }

        /// <summary>
        /// A null or unrecognised limit selects index 0. Saving again with the box checked then
        /// writes the string for index 0 in place of the unrecognised one.
        /// </summary>
        private void SelectExecutionTimeLimit(string limit) {
            // This check must come before the comparisons, because each of them calls limit.Equals
            // and would throw NullReferenceException on a null string. LoadTrigger itself passes
            // only non-null limits.
            if ((limit == null)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 0;
                return;
            }

            // string.Equals(string) compares ordinally and is case-sensitive, so a stored limit
            // that differs from a table entry only in case or spacing matches nothing and ends at
            // index 0. The tests run from index 0 upward, and the first match wins.
            if ((limit.Equals(EncodedStringTable.ReadString(2283)) == true)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 0;
                return;
            }

            if ((limit.Equals(EncodedStringTable.ReadString(2294)) == true)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 1;
                return;
            }

            if ((limit.Equals(EncodedStringTable.ReadString(2303)) == true)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 2;
                return;
            }

            if ((limit.Equals(EncodedStringTable.ReadString(2312)) == true)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 3;
                return;
            }

            if ((limit.Equals(EncodedStringTable.ReadString(2321)) == true)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 4;
                return;
            }

            if ((limit.Equals(EncodedStringTable.ReadString(2330)) == true)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 5;
                return;
            }

            if ((limit.Equals(EncodedStringTable.ReadString(2341)) == true)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 6;
                return;
            }

            if ((limit.Equals(EncodedStringTable.ReadString(2348)) == true)) {
                this.ExecutionTimeLimitBox.SelectedIndex = 7;
                return;
            }

            this.ExecutionTimeLimitBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Returns None when no day is ticked, and ValidateInput relies on that zero.
        /// CheckRunOnLastDay is not part of this value.
        /// </summary>
        private TaskTriggerDialog.MonthDays GetSelectedMonthDays() {
            // Starts from None and ORs in one bit per ticked day box. Ticking days 1, 2 and 31
            // gives 1 | 2 | 1073741824 = 1073741827.
            TaskTriggerDialog.MonthDays days = TaskTriggerDialog.MonthDays.None;
            if ((this.CheckDay1.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day1);
            }

            if ((this.CheckDay2.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day2);
            }

            if ((this.CheckDay3.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day3);
            }

            if ((this.CheckDay4.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day4);
            }

            if ((this.CheckDay5.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day5);
            }

            if ((this.CheckDay6.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day6);
            }

            if ((this.CheckDay7.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day7);
            }

            if ((this.CheckDay8.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day8);
            }

            if ((this.CheckDay9.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day9);
            }

            if ((this.CheckDay10.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day10);
            }

            if ((this.CheckDay11.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day11);
            }

            if ((this.CheckDay12.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day12);
            }

            if ((this.CheckDay13.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day13);
            }

            if ((this.CheckDay14.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day14);
            }

            if ((this.CheckDay15.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day15);
            }

            if ((this.CheckDay16.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day16);
            }

            if ((this.CheckDay17.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day17);
            }

            if ((this.CheckDay18.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day18);
            }

            if ((this.CheckDay19.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day19);
            }

            if ((this.CheckDay20.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day20);
            }

            if ((this.CheckDay21.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day21);
            }

            if ((this.CheckDay22.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day22);
            }

            if ((this.CheckDay23.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day23);
            }

            if ((this.CheckDay24.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day24);
            }

            if ((this.CheckDay25.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day25);
            }

            if ((this.CheckDay26.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day26);
            }

            if ((this.CheckDay27.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day27);
            }

            if ((this.CheckDay28.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day28);
            }

            if ((this.CheckDay29.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day29);
            }

            if ((this.CheckDay30.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day30);
            }

            if ((this.CheckDay31.IsChecked == true)) {
                days = (days 
                            | TaskTriggerDialog.MonthDays.Day31);
            }

            // ValidateInput and SaveTrigger both call this method, so validation checks the same
            // bits that DaysOfMonth receives.
            return days;
        }

        /// <summary>
        /// Uses the same layout as MonthDays, so a value of 3 ticks days 1 and 2. Bit 31 is not
        /// read.
        /// </summary>
        private void SetMonthDays(int days) {
            // Every day box is assigned from its own bit, so all 31 are overwritten on each load.
            // For example, 1073741824 alone ticks only day 31.
            this.CheckDay1.IsChecked = ((days & 1) 
                        != 0);
            this.CheckDay2.IsChecked = ((days & 2) 
                        != 0);
            this.CheckDay3.IsChecked = ((days & 4) 
                        != 0);
            this.CheckDay4.IsChecked = ((days & 8) 
                        != 0);
            this.CheckDay5.IsChecked = ((days & 16) 
                        != 0);
            this.CheckDay6.IsChecked = ((days & 32) 
                        != 0);
            this.CheckDay7.IsChecked = ((days & 64) 
                        != 0);
            this.CheckDay8.IsChecked = ((days & 128) 
                        != 0);
            this.CheckDay9.IsChecked = ((days & 256) 
                        != 0);
            this.CheckDay10.IsChecked = ((days & 512) 
                        != 0);
            this.CheckDay11.IsChecked = ((days & 1024) 
                        != 0);
            this.CheckDay12.IsChecked = ((days & 2048) 
                        != 0);
            this.CheckDay13.IsChecked = ((days & 4096) 
                        != 0);
            this.CheckDay14.IsChecked = ((days & 8192) 
                        != 0);
            this.CheckDay15.IsChecked = ((days & 16384) 
                        != 0);
            this.CheckDay16.IsChecked = ((days & 32768) 
                        != 0);
            this.CheckDay17.IsChecked = ((days & 65536) 
                        != 0);
            this.CheckDay18.IsChecked = ((days & 131072) 
                        != 0);
            this.CheckDay19.IsChecked = ((days & 262144) 
                        != 0);
            this.CheckDay20.IsChecked = ((days & 524288) 
                        != 0);
            this.CheckDay21.IsChecked = ((days & 1048576) 
                        != 0);
            this.CheckDay22.IsChecked = ((days & 2097152) 
                        != 0);
            this.CheckDay23.IsChecked = ((days & 4194304) 
                        != 0);
            this.CheckDay24.IsChecked = ((days & 8388608) 
                        != 0);
            this.CheckDay25.IsChecked = ((days & 16777216) 
                        != 0);
            this.CheckDay26.IsChecked = ((days & 33554432) 
                        != 0);
            this.CheckDay27.IsChecked = ((days & 67108864) 
                        != 0);
            this.CheckDay28.IsChecked = ((days & 134217728) 
                        != 0);
            this.CheckDay29.IsChecked = ((days & 268435456) 
                        != 0);
            this.CheckDay30.IsChecked = ((days & 536870912) 
                        != 0);
            this.CheckDay31.IsChecked = ((days & 1073741824) 
                        != 0);
        }

        /// <summary>
        /// MessageBox.Show blocks until the user dismisses the box, so the Close call that follows
        /// in LoadTrigger runs only afterwards.
        /// </summary>
        private void ShowMissingTriggerMessage() {
            System.Windows.MessageBoxResult result = System.Windows.MessageBox.Show(EncodedStringTable.ReadString(2355));
        }

        private void button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e) {
            // DialogResult can be set only on a window shown with ShowDialog; otherwise setting it
            // throws InvalidOperationException.
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Validation runs before SaveTrigger, so TaskDefinition changes only when every check
        /// passes. Cancel leaves it untouched.
        /// </summary>
        private void button_OK_Click(object sender, System.Windows.RoutedEventArgs e) {
            // ValidateInput has already shown its own message when it returns false, so this
            // handler just returns and leaves the dialog open for correction.
            if ((this.ValidateInput() == false)) {
                return;
            }

            // SaveTrigger runs before DialogResult is set, so an exception inside it stops the
            // handler before DialogResult becomes true.
            this.SaveTrigger();
            // Setting DialogResult to true is what makes ShowDialog return true to the caller.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// When LoadTrigger sets CheckStopIfRunsLong to true, this handler runs and enables the
        /// combo box, which starts disabled in the XAML. Setting the box to false while it is
        /// already false raises no Unchecked event, so the combo box stays disabled from its XAML
        /// default.
        /// </summary>
        private void checkbox_stop_task_if_runs_longer_than_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this.ExecutionTimeLimitBox.IsEnabled = true;
        }

        private void checkbox_stop_task_if_runs_longer_than_Unchecked(object sender, System.Windows.RoutedEventArgs e) {
            // Disabling the combo box keeps its SelectedIndex, so ticking the box again shows the
            // earlier choice; SaveTrigger ignores the selection while the box is unchecked.
            this.ExecutionTimeLimitBox.IsEnabled = false;
        }

        /// <summary>
        /// LoadTrigger checking a radio button raises this handler, so loading also sets the labels
        /// and panels. Each handler sets all ten elements, so the result never depends on which
        /// schedule was shown before.
        /// </summary>
        private void radio_button_once_Checked(object sender, System.Windows.RoutedEventArgs e) {
            // One-time schedule: only the once labels show, and both day panels are collapsed
            // because this kind of trigger has no day set.
            this.LabelOnceTime.Visibility = System.Windows.Visibility.Visible;
            this.LabelDailyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelWeeklyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelMonthlyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelOnceDate.Visibility = System.Windows.Visibility.Visible;
            this.LabelDailyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelWeeklyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelMonthlyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.WeeklyPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.MonthlyPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Daily schedule: the same layout as one-time apart from the labels, since both use only
        /// the start date and time.
        /// </summary>
        private void radio_button_daily_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this.LabelOnceTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelDailyTime.Visibility = System.Windows.Visibility.Visible;
            this.LabelWeeklyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelMonthlyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelOnceDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelDailyDate.Visibility = System.Windows.Visibility.Visible;
            this.LabelWeeklyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelMonthlyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.WeeklyPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.MonthlyPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Weekly schedule: shows WeeklyPanel with the day boxes alongside the weekly labels.
        /// </summary>
        private void radio_button_weekly_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this.LabelOnceTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelDailyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelWeeklyTime.Visibility = System.Windows.Visibility.Visible;
            this.LabelMonthlyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelOnceDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelDailyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelWeeklyDate.Visibility = System.Windows.Visibility.Visible;
            this.LabelMonthlyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.WeeklyPanel.Visibility = System.Windows.Visibility.Visible;
            this.MonthlyPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Monthly schedule: shows MonthlyPanel. Collapsed controls keep their IsChecked values,
        /// and SaveTrigger reads the day and month boxes only in their own branches, so switching
        /// to another schedule and back loses no ticks.
        /// </summary>
        private void radio_button_monthly_Checked(object sender, System.Windows.RoutedEventArgs e) {
            this.LabelOnceTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelDailyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelWeeklyTime.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelMonthlyTime.Visibility = System.Windows.Visibility.Visible;
            this.LabelOnceDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelDailyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelWeeklyDate.Visibility = System.Windows.Visibility.Collapsed;
            this.LabelMonthlyDate.Visibility = System.Windows.Visibility.Visible;
            this.WeeklyPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.MonthlyPanel.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// Checks run in order: date, time, then the schedule-specific set. The first failure shows
        /// its message and returns false. A weekly schedule returns true as soon as one day is
        /// ticked, so the monthly checks never apply to it.
        /// </summary>
        private bool ValidateInput() {
            // SelectedDate is null when the user clears the date field. Every branch of
            // SaveTrigger reads SelectedDate.Value for StartBoundary, so this check is needed for
            // all four schedules and keeps that read from throwing.
            if ((this.StartDatePicker.SelectedDate.HasValue == false)) {
                System.Windows.MessageBoxResult dateResult = System.Windows.MessageBox.Show(EncodedStringTable.ReadString(2713));
                return false;
            }

            if ((this.StartTimePicker.Value.HasValue == false)) {
                System.Windows.MessageBoxResult timeResult = System.Windows.MessageBox.Show(EncodedStringTable.ReadString(2820));
                return false;
            }

            // A box in the indeterminate state (null) counts as ticked here, while SaveTrigger
            // adds a day only for true; when only such boxes are set, the Sunday fallback in
            // SaveTrigger supplies the day.
            if ((this.RadioWeekly.IsChecked == true)) {
                if (((((((this.CheckSunday.IsChecked != false) 
                            || (this.CheckMonday.IsChecked != false)) 
                            || (this.CheckTuesday.IsChecked != false)) 
                            || (this.CheckWednesday.IsChecked != false)) 
                            || (this.CheckThursday.IsChecked != false)) 
                            || (this.CheckFriday.IsChecked != false)) 
                            || (this.CheckSaturday.IsChecked != false)) {
                    return true;
                }
                else {
                    System.Windows.MessageBoxResult weekDaysResult = System.Windows.MessageBox.Show(EncodedStringTable.ReadString(2927));
                    return false;
                }
            }

            if ((this.RadioMonthly.IsChecked == true)) {
                // The same builder as SaveTrigger is used, so what passes here is the value that
                // would be written to MonthsOfYear.
                if ((((short)(this.GetSelectedMonths())) 
                            == 0)) {
                    System.Windows.MessageBoxResult monthsResult = System.Windows.MessageBox.Show(EncodedStringTable.ReadString(3016));
                    return false;
                }

                // RunOnLastDayOfMonth alone does not count here; at least one numbered day must be
                // ticked as well.
                if ((((int)(this.GetSelectedMonthDays())) 
                            == 0)) {
                    System.Windows.MessageBoxResult monthDaysResult = System.Windows.MessageBox.Show(EncodedStringTable.ReadString(3077));
                    return false;
                }
            }

            // One-time and daily schedules need nothing beyond the date and time checks and reach
            // this return directly.
            return true;
        }

        /// <summary>
        /// Process.Start returns without waiting for the started program to finish, so the dialog
        /// stays usable while that program runs.
        /// </summary>
        private void hyperlink_open_task_scheduler_Click(object sender, System.Windows.RoutedEventArgs e) {
            // Any failure to start the process is swallowed, so the dialog stays open and shows no
            // message. Both the program and its arguments come from the string table.
            try {
                System.Diagnostics.Process.Start(EncodedStringTable.ReadString(3160), EncodedStringTable.ReadString(3175));
            }
            catch {

            }
        }

        /// <summary>
        /// A plain holder for a name and a selected flag. Its properties read and write their
        /// backing fields with no checks, so null names and repeated values are stored as given.
        /// </summary>
        public class ListEntry {
            private string name;

            private bool selected;

            /// <summary>
            /// Leaves name null and selected false until the properties are set.
            /// </summary>
            public ListEntry() {
            }

            public string item_name {
                get {
                    return this.name;
                }
                set {
                    this.name = value;
                }
            }

            public bool item_selected {
                get {
                    return this.selected;
                }
                set {
                    this.selected = value;
                }
            }
        }

        /// <summary>
        /// These values are the MonthsOfYear bits written by SaveTrigger and read by SetMonths.
        /// Changing one breaks the round trip of stored triggers.
        /// </summary>
        [System.Flags()]
        public  enum MonthFlags : short {
            /// <summary>
            /// None is the zero that ValidateInput tests to reject a monthly schedule with no month
            /// ticked.
            /// </summary>
            None = 0,
            January = 1,
            February = 2,
            March = 4,
            April = 8,
            May = 16,
            June = 32,
            July = 64,
            August = 128,
            September = 256,
            October = 512,
            November = 1024,
            December = 2048,
        }

        /// <summary>
        /// DayN is 1 &lt;&lt; (N-1). The enum is int because Day31 needs bit 30, which a short
        /// cannot hold.
        /// </summary>
        [System.Flags()]
        public  enum MonthDays : int {
            /// <summary>
            /// None is the zero that ValidateInput tests to reject a monthly schedule with no
            /// numbered day ticked.
            /// </summary>
            None = 0,
            Day1 = 1,
            Day2 = 2,
            Day3 = 4,
            Day4 = 8,
            Day5 = 16,
            Day6 = 32,
            Day7 = 64,
            Day8 = 128,
            Day9 = 256,
            Day10 = 512,
            Day11 = 1024,
            Day12 = 2048,
            Day13 = 4096,
            Day14 = 8192,
            Day15 = 16384,
            Day16 = 32768,
            Day17 = 65536,
            Day18 = 131072,
            Day19 = 262144,
            Day20 = 524288,
            Day21 = 1048576,
            Day22 = 2097152,
            Day23 = 4194304,
            Day24 = 8388608,
            Day25 = 16777216,
            Day26 = 33554432,
            Day27 = 67108864,
            Day28 = 134217728,
            Day29 = 268435456,
            Day30 = 536870912,
            Day31 = 1073741824,
        }

        /// <summary>
        /// Sunday is the lowest bit, matching the masks in LoadTrigger. The largest combination,
        /// 127, fits the short DaysOfWeek property.
        /// </summary>
        [System.Flags()]
        public  enum WeekDays : int {
            /// <summary>
            /// None is the zero that makes SaveTrigger fall back to Sunday when no day is ticked.
            /// </summary>
            None = 0,
            Sunday = 1,
            Monday = 2,
            Tuesday = 4,
            Wednesday = 8,
            Thursday = 16,
            Friday = 32,
            Saturday = 64,
        }
    }
}
