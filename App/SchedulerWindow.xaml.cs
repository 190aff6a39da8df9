using System;
using System.Globalization;
using System.IO;
using System.Windows;

namespace App
{
    /// <summary>
    /// Schedules the script of the main window's path box: opens TaskTriggerDialog on the task
    /// definition (the task of that name if one exists, else a new one with a daily trigger) and
    /// registers the task, which starts this program with the script, through the Task Scheduler.
    /// </summary>
    public partial class SchedulerWindow : Window
    {
        private const int TASK_CREATE_OR_UPDATE = 6;

        public SchedulerWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow main = Owner as MainWindow;
            if (main != null)
            {
                ScriptPathBox.Text = main.scriptPathComboBox.Text.Trim();
            }
        }

        private void script_path_box_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            TaskNameBox.Text = "PelleTec - " + Path.GetFileNameWithoutExtension(ScriptPathBox.Text.Trim());
        }

        private void schedule_button_Click(object sender, RoutedEventArgs e)
        {
            string script_path = ScriptPathBox.Text.Trim();
            string task_name = TaskNameBox.Text.Trim();
            if (!File.Exists(script_path))
            {
                MessageBox.Show(this, "'" + script_path + "' is not a usable file.", "Invalid path", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            if (task_name.Length == 0)
            {
                MessageBox.Show(this, "The task needs a name.", "Schedule a script", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            try
            {
                TaskScheduler.ITaskService service = (TaskScheduler.ITaskService)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")));
                service.Connect(null, null, null, null);
                TaskScheduler.ITaskFolder folder = service.GetFolder("\\");

                TaskScheduler.ITaskDefinition definition;
                try
                {
                    definition = folder.GetTask(task_name).Definition;
                }
                catch (Exception)
                {
                    // No task of that name yet (GetTask fails with "file not found").
                    definition = service.NewTask(0);
                    // A new task starts as daily, tomorrow at 9:00; the dialog edits it.
                    TaskScheduler.IDailyTrigger daily = (TaskScheduler.IDailyTrigger)definition.Triggers.Create(TaskScheduler._TASK_TRIGGER_TYPE2.TASK_TRIGGER_DAILY);
                    daily.DaysInterval = 1;
                    daily.StartBoundary = DateTime.Today.AddDays(1).AddHours(9).ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss", CultureInfo.InvariantCulture);
                    daily.Enabled = true;
                }

                TaskTriggerDialog dialog = new TaskTriggerDialog(definition);
                dialog.Owner = this;
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                // The task starts this program with the script and the switch that closes it
                // when the script ends.
                definition.Actions.Clear();
                TaskScheduler.IExecAction action = (TaskScheduler.IExecAction)definition.Actions.Create(TaskScheduler._TASK_ACTION_TYPE.TASK_ACTION_EXEC);
                action.Path = System.Reflection.Assembly.GetExecutingAssembly().Location;
                action.Arguments = "\"" + script_path + "\" " + EncodedStringTable.ReadString(238);

                // Runs as the current user while logged on, so no password is asked for.
                folder.RegisterTaskDefinition(task_name, definition, TASK_CREATE_OR_UPDATE, null, null, TaskScheduler._TASK_LOGON_TYPE.TASK_LOGON_INTERACTIVE_TOKEN, null);
                StatusText.Text = "The task '" + task_name + "' is scheduled.";
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Scheduling the task failed: " + ex.Message, "Schedule a script", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
