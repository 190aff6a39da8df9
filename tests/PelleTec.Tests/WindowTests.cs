using System.IO;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>
    /// The window's output options reach the worker as script lines before the script
    /// (AutorunPanel.BuildScriptHeader → LoadScript's scriptHeader); the WPF side itself runs only on Windows.
    /// </summary>
    public class WindowTests
    {
        [Fact]
        public void OutputOptionLinesRunBeforeTheScript()
        {
            string folder = ScriptHarness.NewFolder();
            string log = Path.Combine(folder, "out.txt");
            string header = "OUTPUTDETAIL(DEBUG)\r\nLOGTO(\"" + log + "\", TRUE)\r\n";

            ScriptHarness.Result r = ScriptHarness.Run("PRINT(\"hello\")\r\nSTOPLOG\r\n", header);

            Assert.Empty(r.CompileErrors);
            Assert.True(r.Loaded);
            Assert.Contains("hello", File.ReadAllText(log));
        }
    }
}
