/*
 * Runs .ftps scripts against the Servers fixture and checks the result each command returns, plus
 * what lands on the FTP server's disk or in the local folder. The class fixture gives all tests
 * here one shared Servers instance, so each test works in its own randomly named folder under the
 * FTP root, which RemoteFolder creates directly on disk. RunIn writes a script that sets the port,
 * opens the host, changes into that folder, runs the given lines and closes, then runs it as a
 * file from the local folder. RunSftp builds the SFTP equivalent and runs it as text. Results
 * gathers the "R=" prints in order, and tests that expect a PelleTecCommandException let it escape
 * from ScriptHarness into Assert.Throws.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PelleTec.Logic;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>
    /// Transfer settings (SETPASSIVE, SETTYPE, SETSPEED, SETMODEZ, SETCLOCKDIFF, SETUPLOADMODE) and
    /// exclusions (ADDEXCLUSION, LEGACYADDEXCLUSION, CLEAREXCLUSION), each through a .ftps script
    /// against the test servers. "R=" + a command's result is printed; success rests on hidden
    /// text, which reads as the empty string here.
    /// </summary>
    public class TransferTests : IClassFixture<Servers>
    {
        /// <summary>
        /// One instance serves the whole class, so every test sees the same FTP root and ports.
        /// </summary>
        private readonly Servers servers;

        public TransferTests(Servers servers)
        {
            this.servers = servers;
        }

        /// <summary>A new folder on the FTP server, with the given files; returns its name.</summary>
        private string RemoteFolder(params string[] files)
        {
            // "t" plus the first 8 hex digits of a new GUID keeps each test's folder apart on the
            // shared server.
            string name = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Directory.CreateDirectory(Path.Combine(servers.FtpRoot, name));
            foreach (string f in files)
            {
                // A name may hold "/" (as in "tree/sub/del2.txt"), so its parent folders are made
                // first; each file's content is its own relative name.
                string path = Path.Combine(servers.FtpRoot, name, f);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, f);
            }
            return name;
        }

        /// <summary>Connects to the FTP server and enters the folder, then runs the lines.</summary>
        private ScriptHarness.Result RunFtp(string folder, params string[] lines)
        {
            // The local side is a new, empty folder, so only files the script downloads appear
            // there.
            return RunIn(ScriptHarness.NewFolder(), folder, lines);
        }

        private ScriptHarness.Result RunIn(string local, string folder, params string[] lines)
        {
            // Lines end in "\n". The CHDIR path gets a leading "/", so an empty folder name enters
            // the FTP root itself.
            string script = "SETPORT(\"" + servers.FtpPort + "\")\nOPENHOST(\"" + Servers.Host + "\", \"" + Servers.User + "\", \"" + Servers.Password + "\")\n"
                + "CHDIR(\"/" + folder + "\")\n" + string.Join("\n", lines) + "\nCLOSEHOST\n";
            string path = Path.Combine(local, "test.ftps");
            File.WriteAllText(path, script);
            ScriptHarness.Result r = ScriptHarness.RunFile(path);
            // A script that fails to load fails the test, with the compile error messages as the
            // failure text.
            Assert.True(r.Loaded, string.Join("\n", r.CompileErrors.Select(e => e.Message)));
            return r;
        }

        private ScriptHarness.Result RunSftp(params string[] lines)
        {
            string script = "SETPROTOCOL(SFTP)\nSETPORT(\"" + servers.SftpPort + "\")\nOPENHOST(\"" + Servers.Host + "\", \"" + Servers.User + "\", \"" + Servers.Password + "\")\n"
                + string.Join("\n", lines) + "\nCLOSEHOST\n";
            // The script text is run without a file and without the Loaded check, so a thrown
            // command exception reaches the caller.
            return ScriptHarness.Run(script);
        }

        private static string[] Results(ScriptHarness.Result r)
        {
            // Keeps message order and strips "R=", so an empty command result becomes "" in the
            // array.
            return r.Messages.Where(m => m.Text.StartsWith("R=")).Select(m => m.Text.Substring(2)).ToArray();
        }

        private string Remote(string folder, string file)
        {
            // Maps a server path to the fixture's disk; with folder "" it points into the FTP
            // root.
            return Path.Combine(servers.FtpRoot, folder, file);
        }

        // ---- 10: transfer settings ----

        [Fact]
        public void SetPassive_TransfersInActiveAndPassiveMode()
        {
            string folder = RemoteFolder();
            string local = ScriptHarness.NewFolder();
            File.WriteAllText(Path.Combine(local, "a.txt"), "active");
            File.WriteAllText(Path.Combine(local, "b.txt"), "passive");
            ScriptHarness.Result r = RunIn(local, folder,
                "$r = SETPASSIVE(FALSE)", "PRINT(\"R=\" & $r)", "$r = PUTFILE(\"a.txt\", FALSE)", "PRINT(\"R=\" & $r)",
                "$r = SETPASSIVE(TRUE)", "PRINT(\"R=\" & $r)", "$r = PUTFILE(\"b.txt\", FALSE)", "PRINT(\"R=\" & $r)");
            // Four empty results: both SETPASSIVE calls and both uploads returned an empty result,
            // and each file arrived with its own content.
            Assert.Equal(new[] { "", "", "", "" }, Results(r));
            Assert.Equal("active", File.ReadAllText(Remote(folder, "a.txt")));
            Assert.Equal("passive", File.ReadAllText(Remote(folder, "b.txt")));
        }

        [Fact]
        public void SetPassive_OnSftp_Throws18007()
        {
            // On SFTP, SETPASSIVE throws instead of returning a code.
            Script.PelleTecCommandException e = Assert.Throws<Script.PelleTecCommandException>(() => RunSftp("SETPASSIVE(TRUE)"));
            Assert.Equal(18007, e.error_code);
        }

        [Fact]
        public void SetType_AsciiConvertsLineEnds_BinaryKeepsThem()
        {
            string folder = RemoteFolder();
            string local = ScriptHarness.NewFolder();
            // ASCII upload turns "a\r\nb\r\n" into "a\nb\n" on the server; ASCII download turns
            // the 6-byte "a\nb\nc\n" into 9 bytes of CRLF lines; binary upload keeps the CRLF.
            File.WriteAllText(Path.Combine(local, "crlf.txt"), "a\r\nb\r\n");
            File.WriteAllText(Remote(folder, "lf.txt"), "a\nb\nc\n");
            ScriptHarness.Result r = RunIn(local, folder,
                "$r = SETTYPE(ASCII)", "PRINT(\"R=\" & $r)", "PUTFILE2(\"crlf.txt\", \"ascii.txt\")", "GETFILE(\"lf.txt\", FALSE)",
                "$r = SETTYPE(BINARY)", "PRINT(\"R=\" & $r)", "PUTFILE2(\"crlf.txt\", \"binary.txt\")");
            // Only the two SETTYPE results are printed; the transfers are judged by the files.
            Assert.Equal(new[] { "", "" }, Results(r));
            Assert.Equal("a\nb\n", File.ReadAllText(Remote(folder, "ascii.txt")));
            Assert.Equal("a\r\nb\r\nc\r\n", File.ReadAllText(Path.Combine(local, "lf.txt"))); // the whole text, though longer than the server's size
            Assert.Equal("a\r\nb\r\n", File.ReadAllText(Remote(folder, "binary.txt")));
        }

        [Fact]
        public void SetType_Ebcdic18002_Sftp18001()
        {
            // Both cases return their code rather than throw: 18002 for EBCDIC on FTP and 18001
            // for any SETTYPE on SFTP.
            Assert.Equal(new[] { "18002" }, Results(RunFtp(RemoteFolder(), "$r = SETTYPE(EBCDIC)", "PRINT(\"R=\" & $r)")));
            Assert.Equal(new[] { "18001" }, Results(RunSftp("$r = SETTYPE(BINARY)", "PRINT(\"R=\" & $r)")));
        }

        [Fact]
        public void SetSpeed_LimitsInKiBPerSecond()
        {
            string folder = RemoteFolder();
            string local = ScriptHarness.NewFolder();
            // 96 KiB of zeros, so at 32 KiB/s the upload cannot finish much under the lower bound.
            File.WriteAllBytes(Path.Combine(local, "big.bin"), new byte[96 * 1024]);
            Stopwatch watch = Stopwatch.StartNew();
            ScriptHarness.Result r = RunIn(local, folder, "$r = SETSPEED(\"32\")", "PRINT(\"R=\" & $r)", "$r = PUTFILE(\"big.bin\", FALSE)", "PRINT(\"R=\" & $r)");
            watch.Stop();
            Assert.Equal(new[] { "", "" }, Results(r));
            Assert.Equal(96 * 1024, new FileInfo(Remote(folder, "big.bin")).Length);
            // 96 KiB at 32 KiB/s: about 3 seconds (at 32 bytes/s it would take most of an hour).
            Assert.InRange(watch.Elapsed.TotalSeconds, 1.5, 60);
        }

        [Fact]
        public void SetSpeed_NotANumber_Throws18002()
        {
            // No host is opened; text where a number belongs makes SETSPEED throw 18002.
            Script.PelleTecCommandException e = Assert.Throws<Script.PelleTecCommandException>(() => ScriptHarness.Run("SETSPEED(\"fast\")\n"));
            Assert.Equal(18002, e.error_code);
        }

        [Fact]
        public void SetModeZ_OffTransfers_OnIsSentToTheServer()
        {
            string folder = RemoteFolder();
            string local = ScriptHarness.NewFolder();
            File.WriteAllText(Path.Combine(local, "z.txt"), "zzz");
            // pyftpdlib knows only MODE S, so the transfer after SETMODEZ(TRUE) fails with its reply.
            ScriptHarness.Result r = RunIn(local, folder,
                "$r = SETMODEZ(FALSE)", "PRINT(\"R=\" & $r)", "$r = PUTFILE(\"z.txt\", FALSE)", "PRINT(\"R=\" & $r)",
                "$r = SETMODEZ(TRUE)", "PRINT(\"R=\" & $r)", "$r = PUTFILE2(\"z.txt\", \"z2.txt\")", "PRINT(\"R=\" & $r)");
            string[] results = Results(r);
            // SETMODEZ(FALSE), the first upload and SETMODEZ(TRUE) return empty results, while the
            // upload after MODE Z returns something non-empty.
            Assert.Equal(new[] { "", "", "" }, results.Take(3).ToArray());
            Assert.NotEqual("", results[3]);
            Assert.Equal("zzz", File.ReadAllText(Remote(folder, "z.txt")));
            // z2.txt may be absent or left partial; the test only rules out a full copy.
            Assert.False(File.Exists(Remote(folder, "z2.txt")) && File.ReadAllText(Remote(folder, "z2.txt")) == "zzz");
            // On SFTP, SETMODEZ returns 18001 rather than throwing.
            Assert.Equal(new[] { "18001" }, Results(RunSftp("$r = SETMODEZ(TRUE)", "PRINT(\"R=\" & $r)")));
        }

        [Fact]
        public void SetClockDiff_AcceptsSeconds_RejectsText()
        {
            // A negative difference such as "-5" is accepted like "30", while text makes
            // SETCLOCKDIFF throw 18324.
            Assert.Equal(new[] { "", "" }, Results(ScriptHarness.Run("$r = SETCLOCKDIFF(\"30\")\nPRINT(\"R=\" & $r)\n$r = SETCLOCKDIFF(\"-5\")\nPRINT(\"R=\" & $r)\n")));
            Script.PelleTecCommandException e = Assert.Throws<Script.PelleTecCommandException>(() => ScriptHarness.Run("SETCLOCKDIFF(\"soon\")\n"));
            Assert.Equal(18324, e.error_code);
        }

        [Fact]
        public void SetUploadMode_IsNotAvailable_Throws18089()
        {
            foreach (string mode in new[] { "DIRECT", "TEMP" })
            {
                // Both modes throw the same 18089, with no host opened.
                Script.PelleTecCommandException e = Assert.Throws<Script.PelleTecCommandException>(() => ScriptHarness.Run("SETUPLOADMODE(" + mode + ")\n"));
                Assert.Equal(18089, e.error_code);
            }
        }

        // ---- 15: exclusions ----

        /// <summary>
        /// GETFILE of single names, and entries without a folder part: remote exclusions with a
        /// folder part rest on hidden text in the stores.
        /// </summary>
        [Fact]
        public void AddExclusion_Remote_SkipsDownloads_ClearExclusionLetsThemThrough()
        {
            string folder = RemoteFolder("a.txt", "skip.txt");
            string local = ScriptHarness.NewFolder();
            // The pattern is upper case but skips "skip.txt", so matching ignores case; the
            // skipped download still shows up as a file action with a non-empty explanation.
            ScriptHarness.Result r = RunIn(local, folder, "$r = ADDEXCLUSION(REMOTE, \"SKIP.*\")", "PRINT(\"R=\" & $r)",
                "GETFILE(\"skip.txt\", FALSE)", "GETFILE(\"a.txt\", FALSE)");
            Assert.Equal(new[] { "" }, Results(r));
            Assert.True(File.Exists(Path.Combine(local, "a.txt")));
            Assert.False(File.Exists(Path.Combine(local, "skip.txt")));
            Assert.Contains(r.FileActions, a => a.Path.EndsWith("skip.txt") && a.Explanation != "");

            // A second script adds an exclusion and clears it before the download, so
            // CLEAREXCLUSION must drop it within that run.
            RunIn(local, folder, "ADDEXCLUSION(REMOTE, \"skip.txt\")", "CLEAREXCLUSION", "GETFILE(\"skip.txt\", FALSE)");
            Assert.True(File.Exists(Path.Combine(local, "skip.txt")));
        }

        [Fact]
        public void AddExclusion_Local_SkipsUploads()
        {
            string folder = RemoteFolder();
            string local = ScriptHarness.NewFolder();
            File.WriteAllText(Path.Combine(local, "a.txt"), "a");
            File.WriteAllText(Path.Combine(local, "skip.txt"), "s");
            // The wildcard upload picks up both .txt files, and the LOCAL exclusion removes
            // skip.txt from it.
            RunIn(local, folder, "ADDEXCLUSION(LOCAL, \"SKIP.*\")", "PUTFILE(\"*.txt\", FALSE)");
            Assert.True(File.Exists(Remote(folder, "a.txt")));
            Assert.False(File.Exists(Remote(folder, "skip.txt")));
        }

        [Fact]
        public void LegacyAddExclusion_Download_SkipsThatFile()
        {
            string folder = RemoteFolder("a.txt", "skip.txt");
            string local = ScriptHarness.NewFolder();
            // Two entries are added, one with the folder "/" + folder and one with an empty
            // folder; both return empty, and together they stop the download of skip.txt.
            ScriptHarness.Result r = RunIn(local, folder, "$r = LEGACYADDEXCLUSION(DOWNLOAD, \"skip.txt\", \"/" + folder + "\")", "PRINT(\"R=\" & $r)",
                "$r = LEGACYADDEXCLUSION(DOWNLOAD, \"skip.txt\", \"\")", "PRINT(\"R=\" & $r)", "GETFILE(\"skip.txt\", FALSE)", "GETFILE(\"a.txt\", FALSE)");
            Assert.Equal(new[] { "", "" }, Results(r));
            Assert.True(File.Exists(Path.Combine(local, "a.txt")));
            Assert.False(File.Exists(Path.Combine(local, "skip.txt")));
        }

        [Fact]
        public void AddExclusion_Remote_KeepsFilesOnRmDirAndDeleteFile()
        {
            string folder = RemoteFolder("tree/del.txt", "tree/keep.txt", "tree/sub/del2.txt");
            // RMDIR spares the excluded keep.txt but deletes del.txt and the whole tree/sub
            // folder.
            RunFtp(folder, "ADDEXCLUSION(REMOTE, \"keep.txt\")", "RMDIR(\"tree\")");
            Assert.True(File.Exists(Remote(folder, "tree/keep.txt")));
            Assert.False(File.Exists(Remote(folder, "tree/del.txt")));
            Assert.False(Directory.Exists(Remote(folder, "tree/sub")));

            // A wildcard DELETEFILE with no folder part checks the folder it deletes in ("/").
            File.WriteAllText(Remote("", "keep.txt"), "k");
            File.WriteAllText(Remote("", "del.txt"), "d");
            RunFtp("", "ADDEXCLUSION(REMOTE, \"/keep.txt\")", "DELETEFILE(\"*.txt\")");
            Assert.True(File.Exists(Remote("", "keep.txt")));
            Assert.False(File.Exists(Remote("", "del.txt")));
        }

        [Fact]
        public void AddExclusion_BadPaths_ReturnTheirCodes()
        {
            // No host is needed. The results map in order: blank local name 18001, empty remote
            // name 18003, wildcard in the folder part 18004, relative local path 18005, remote
            // path with a backslash 18012, relative legacy folder 18005, and empty legacy folder
            // "".
            ScriptHarness.Result r = ScriptHarness.Run(string.Join("\n",
                "$r = ADDEXCLUSION(LOCAL, \"  \")", "PRINT(\"R=\" & $r)",
                "$r = ADDEXCLUSION(REMOTE, \"\")", "PRINT(\"R=\" & $r)",
                "$r = ADDEXCLUSION(REMOTE, \"/a*/x.txt\")", "PRINT(\"R=\" & $r)",
                "$r = ADDEXCLUSION(LOCAL, \"rel\\x.txt\")", "PRINT(\"R=\" & $r)",
                "$r = ADDEXCLUSION(REMOTE, \"dir\\x.txt\")", "PRINT(\"R=\" & $r)",
                "$r = LEGACYADDEXCLUSION(UPLOAD, \"x.txt\", \"rel\")", "PRINT(\"R=\" & $r)",
                "$r = LEGACYADDEXCLUSION(UPLOAD, \"x.txt\", \"\")", "PRINT(\"R=\" & $r)") + "\n");
            Assert.Equal(new[] { "18001", "18003", "18004", "18005", "18012", "18005", "" }, Results(r));
        }
    }
}
