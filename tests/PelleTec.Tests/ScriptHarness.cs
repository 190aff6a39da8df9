// ScriptHarness.Run(script[, header]) writes the script to ScriptHarness.NewFolder() as test.ftps and calls RunFile; RunFile(path[, header, folder]) loads it with ScriptLoader.LoadScript, calls Run() (folder, default the script's, is the current directory meanwhile) and returns a Result.
// Result: Loaded (a script object came back), Messages (Text, Style), CompileErrors (Message, Line, Column, Extract), FileActions, Progress, Finished, Folder; Texts() lists the message texts.
// Script's VariableStore is static: variables keep their values across runs, and runs must not overlap (the test classes run one after another). EXIT and STOP end the process, so scripts using them go through RunScript.exe in a child process.
using System;
using System.Collections.Generic;
using System.IO;
using PelleTec.Logic;

// Test classes run one after another: under Mono, fixtures and tests that start and read processes from several threads at once hang or crash the test host.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PelleTec.Tests
{
    public static class ScriptHarness
    {
        public class Message
        {
            public string Text;
            public Script.MessageStyle Style;
        }

        public class CompileError
        {
            public string Message;
            public int Line;
            public int Column;
            public Script.ScriptExtractToShowSyntaxError Extract;
        }

        public class FileAction
        {
            public string Action;
            public string Explanation;
            public string Path;
            public int Indentation;
        }

        public class Progress
        {
            public long Position;
            public long Total;
            public long BytesPerSecond;
        }

        public class Finish
        {
            public int ExitCode;
            public bool ExitOnFinish;
        }

        public class Result
        {
            public bool Loaded;
            public string Folder;
            public List<Message> Messages = new List<Message>();
            public List<CompileError> CompileErrors = new List<CompileError>();
            public List<FileAction> FileActions = new List<FileAction>();
            public List<Progress> Progress = new List<Progress>();
            public List<Finish> Finished = new List<Finish>();

            public List<string> Texts()
            {
                return Messages.ConvertAll(m => m.Text);
            }
        }

        /// <summary>A new empty folder under the temp folder.</summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pelletec-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>Writes the script (line ends as given) to a new folder and runs it.</summary>
        public static Result Run(string script, string header = "")
        {
            string path = Path.Combine(NewFolder(), "test.ftps");
            File.WriteAllText(path, script);
            return RunFile(path, header);
        }

        /// <summary>Loads and runs a script file the way the worker does, collecting what the callbacks report.</summary>
        public static Result RunFile(string path, string header = "", string folder = null)
        {
            Result result = new Result();
            result.Folder = folder ?? Path.GetDirectoryName(Path.GetFullPath(path));
            string previous = Directory.GetCurrentDirectory();
            if (Directory.Exists(result.Folder))
            {
                Directory.SetCurrentDirectory(result.Folder);
            }
            try
            {
                Script script = new App.ScriptLoader().LoadScript(path,
                    (text, style) => result.Messages.Add(new Message { Text = text, Style = style }),
                    (message, line, column, extract) => result.CompileErrors.Add(new CompileError { Message = message, Line = line, Column = column, Extract = extract }),
                    (action, explanation, actionPath, indentation) => result.FileActions.Add(new FileAction { Action = action, Explanation = explanation, Path = actionPath, Indentation = indentation }),
                    (exitCode, exitOnFinish) => result.Finished.Add(new Finish { ExitCode = exitCode, ExitOnFinish = exitOnFinish }),
                    (position, total, bytesPerSecond) => result.Progress.Add(new Progress { Position = position, Total = total, BytesPerSecond = bytesPerSecond }),
                    header);
                result.Loaded = script != null;
                if (script != null)
                {
                    script.Run();
                }
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
            }
            return result;
        }
    }
}
