namespace App
{
    #pragma warning disable 1591

    public class StartupApp : System.Windows.Application
    {
        public StartupApp()
        {
        }

        System.IO.StreamWriter pipe_writer;
        System.IO.Pipes.AnonymousPipeClientStream pipe_client;

        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            string env_pipe_handle = System.Environment.GetEnvironmentVariable(EncodedStringTable.ReadString(32), System.EnvironmentVariableTarget.Process);
            string env_script_path = System.Environment.GetEnvironmentVariable(EncodedStringTable.ReadString(99), System.EnvironmentVariableTarget.Process);
            string env_script_header = System.Environment.GetEnvironmentVariable(EncodedStringTable.ReadString(166), System.EnvironmentVariableTarget.Process);

            if ((!string.IsNullOrWhiteSpace(env_pipe_handle) && (!string.IsNullOrWhiteSpace(env_script_path))))
            {
                System.Environment.SetEnvironmentVariable(EncodedStringTable.ReadString(32), "", System.EnvironmentVariableTarget.Process);
                System.Environment.SetEnvironmentVariable(EncodedStringTable.ReadString(99), "", System.EnvironmentVariableTarget.Process);
                System.Environment.SetEnvironmentVariable(EncodedStringTable.ReadString(166), "", System.EnvironmentVariableTarget.Process);

                StartActualWork(env_script_path, env_pipe_handle, env_script_header);
                return;
            }

            MainWindow w = new MainWindow();
            
            string[] args = System.Environment.GetCommandLineArgs();
            foreach (string i in args)
            {
                if (i.Equals(EncodedStringTable.ReadString(227), System.StringComparison.InvariantCultureIgnoreCase))
                {
                    w.isPaused = true;
                }
                else if (i.Equals(EncodedStringTable.ReadString(238), System.StringComparison.InvariantCultureIgnoreCase))
                {
                    w.isCloseRequested = true;
                }
                else if (i.Equals(EncodedStringTable.ReadString(249), System.StringComparison.InvariantCultureIgnoreCase))
                {
                    w.isShutdownRequested = true;
                }
            }

            if (!w.isCloseRequested)
                w.Show();

            string[] switches = { EncodedStringTable.ReadString(227), EncodedStringTable.ReadString(238), EncodedStringTable.ReadString(249) };
            if (args.Length>=2 && !System.Array.Exists(switches, s => s.Equals(args[1], System.StringComparison.InvariantCultureIgnoreCase)))
            {
                w.scriptPathComboBox.Text = args[1];
                w.StartScript();
            }
        }

        private void StartActualWork(string env_script_path, string env_pipe_handle, string env_script_header = "")
        {
            try
            {
                pipe_client = new System.IO.Pipes.AnonymousPipeClientStream(System.IO.Pipes.PipeDirection.Out, env_pipe_handle);
                pipe_writer = new System.IO.StreamWriter(pipe_client);
                pipe_writer.AutoFlush = true;

                ScriptLoader routines = new ScriptLoader();
                
                PelleTec.Logic.Script script_object = routines.LoadScript(env_script_path, ShowMessage, ReportCompilationError, ReportFileOrFolderAction,
                    ReportFinished, ReportTransferProgress, env_script_header);

                try
                {
                    System.IO.Directory.SetCurrentDirectory(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop));
                }
                catch { }

                if (script_object != null)
                {
                    script_object.Run();
                }

                System.Environment.Exit(0);
            }
            catch (System.Exception e)
            {
                if (pipe_writer != null)
                    ShowMessage(e.Message, PelleTec.Logic.Script.MessageStyle.Normal);
            }

            if (pipe_writer != null)
                pipe_writer.Close();
            // The worker opens no window, so it ends here as it does after a run.
            System.Environment.Exit(1);
        }

        public void ShowMessage(string message, PelleTec.Logic.Script.MessageStyle message_style = PelleTec.Logic.Script.MessageStyle.Normal)
        {
            PelleTec.Logic.PipeMessage p = new PelleTec.Logic.PipeMessage();
            p.message_type = PelleTec.Logic.PipeMessage.MessageType.NormalMessage;
            p.message = message;
            p.message_style = message_style;

            pipe_writer.WriteLine(p.XMLEncodeMessage());
            pipe_client.WaitForPipeDrain();
        }
        public void ReportFileOrFolderAction(string action, string explanation, string path, int indentation_level = 0)
        {
            PelleTec.Logic.PipeMessage p = new PelleTec.Logic.PipeMessage();
            p.message_type = PelleTec.Logic.PipeMessage.MessageType.FileOrFolderAction;
            p.action = action;
            p.explanation = explanation;
            p.path = path;
            p.indentation_level = indentation_level;

            pipe_writer.WriteLine(p.XMLEncodeMessage());
        }
        public void ReportTransferProgress(long position, long total, long bytespersecond)
        {
            PelleTec.Logic.PipeMessage p = new PelleTec.Logic.PipeMessage();
            p.message_type = PelleTec.Logic.PipeMessage.MessageType.TransferProgress;
            p.position = position;
            p.total = total;
            p.bytespersecond = bytespersecond;

            pipe_writer.WriteLine(p.XMLEncodeMessage());
        }
        public void ReportFinished(int code, bool exit_on_finish)
        {
            PelleTec.Logic.PipeMessage p = new PelleTec.Logic.PipeMessage();
            p.message_type = PelleTec.Logic.PipeMessage.MessageType.ReportFinished;
            p.exit_code = code;
            p.exit_on_finish = exit_on_finish;

            pipe_writer.WriteLine(p.XMLEncodeMessage());
            pipe_client.WaitForPipeDrain();
        }
        public void ReportCompilationError(string message, int line, int column, PelleTec.Logic.Script.ScriptExtractToShowSyntaxError extract)
        {
            PelleTec.Logic.PipeMessage p = new PelleTec.Logic.PipeMessage();
            p.message_type = PelleTec.Logic.PipeMessage.MessageType.CompilationError;
            p.compilation_error_message = message;
            p.line = line;
            p.column = column;
            p.script_extract = extract;

            pipe_writer.WriteLine(p.XMLEncodeMessage());
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public static void Main()
        {
            App.StartupApp app = new App.StartupApp();

            app.InitializeComponent();
            app.Run();
        }
    }

    #pragma warning restore 1591
}
