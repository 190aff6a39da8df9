using System.Collections.Generic;
using System.IO;
using PelleTec.Logic;
using Xunit;

namespace PelleTec.Tests
{
    /// <summary>JOBS.md 1-3: loading and compiling a script, expressions, IF/ELSE and WHILE.</summary>
    public class CompilerTests
    {
        private static string Lines(string newLine, params string[] lines)
        {
            return string.Join(newLine, lines) + newLine;
        }

        /// <summary>Gives the values Script's own operator members compute.</summary>
        private class OperatorProbe : Script
        {
            public OperatorProbe()
                : base((m, s) => { }, (a, e, p, i) => { }, (c, x) => { }, (p, t, b) => { })
            {
            }

            public override void Run()
            {
            }

            public Dictionary<string, string> Expected()
            {
                return new Dictionary<string, string>
                {
                    { "add", Add("7", "5") },
                    { "sub", Substract("7", "5") },
                    { "mul", Multiply("7", "5") },
                    { "div", Divide("7", "2") },
                    { "neg", Neg("5") },
                    { "cat", Concatenate("a", "b") },
                    { "eq", IsEqual("a", "a") },
                    { "ne", IsNotEqual("a", "a") },
                    { "lt", IsLess("2", "3") },
                    { "le", IsLessOrEqual("3", "3") },
                    { "gt", IsMore("2", "3") },
                    { "ge", IsMoreOrEqual("2", "3") },
                    { "and", And("TRUE", "FALSE") },
                    { "or", Or("TRUE", "FALSE") },
                    { "not", Not("FALSE") },
                    { "dateplus", Add("2024-01-31 23:59:30", "45") },
                    { "dateminus", Substract("2024-01-31 23:59:30", "30") },
                    { "datediff", Substract("2024-01-02 00:00:00", "2024-01-01 00:00:00") },
                    { "prec1", Add("1", Multiply("2", "3")) },
                    { "prec2", Multiply(Add("1", "2"), "3") },
                    { "prec3", Multiply(Neg("2"), "3") },
                    { "prec4", Concatenate("1", Add("2", "3")) },
                    { "prec5", And(IsEqual(Add("1", "1"), "2"), Not(IsMore("1", "2"))) },
                    { "prec6", Or(And("FALSE", "FALSE"), "TRUE") },
                    { "var", Multiply("4", "4") },
                    { "unset", "[]" },
                    { "true", "TRUE" },
                };
            }
        }

        [Fact]
        public void ScriptFileIsLoadedCompiledAndRun()
        {
            ScriptHarness.Result result = ScriptHarness.Run(Lines("\r\n", "# a comment", "", "print(\"hello\")  # PRINT in any case"));

            Assert.True(result.Loaded);
            Assert.Empty(result.CompileErrors);
            Assert.Contains("hello", result.Texts());
        }

        [Theory]
        [InlineData("", "\r\n")]
        [InlineData("# header line 1\r\n$compilertests_header = \"h\"\r\nPRINT($compilertests_header)\r\n", "\r\n")]
        [InlineData("", "\n")]
        public void SyntaxErrorIsReportedAtItsLineAndColumnWithTheLinesAroundAndNothingRuns(string header, string newLine)
        {
            ScriptHarness.Result result = ScriptHarness.Run(Lines(newLine, "PRINT(\"one\")", "PRINT(\"two\"", "PRINT(\"three\")"), header);

            Assert.False(result.Loaded);
            ScriptHarness.CompileError error = Assert.Single(result.CompileErrors);
            Assert.Equal(2, error.Line);
            Assert.Equal(12, error.Column);
            Assert.NotEqual("", error.Message);
            Assert.Equal("PRINT(\"one\")", error.Extract.script_line_before_error_2);
            Assert.Equal("PRINT(\"two\"", error.Extract.script_error_line_extract);
            Assert.Equal("PRINT(\"three\")", error.Extract.script_line_after_error_1);
            Assert.Empty(result.Messages);
        }

        [Theory]
        [InlineData("PRINT(\"a\")\r\nNOSUCHCOMMAND(1)\r\n", 2, 1)]
        [InlineData("$e = EXIST(LOCAL, FOLDER, \"a.txt\")\r\n", 1, 19)]
        [InlineData("PRINT(\"a\", \"b\")\r\n", 1, 12)]
        [InlineData("IF 1 = 1\r\nEND IF\r\n", 1, 6)]
        [InlineData("WHILE TRUE\r\n  PRINT(\"a\")\r\n", 3, 1)]
        public void ParseErrorsPointAtTheOffendingToken(string script, int line, int column)
        {
            ScriptHarness.Result result = ScriptHarness.Run(script);

            Assert.False(result.Loaded);
            ScriptHarness.CompileError error = Assert.Single(result.CompileErrors);
            Assert.Equal(line, error.Line);
            Assert.Equal(column, error.Column);
            Assert.NotEqual("", error.Message);
        }

        [Fact]
        public void MissingFileIsReportedAsAnErrorMessage()
        {
            string path = Path.Combine(ScriptHarness.NewFolder(), "missing.ftps");

            ScriptHarness.Result result = ScriptHarness.RunFile(path);

            Assert.False(result.Loaded);
            ScriptHarness.Message message = Assert.Single(result.Messages);
            Assert.Equal(Script.MessageStyle.Error, message.Style);
            Assert.Contains(path, message.Text);
            Assert.Empty(result.CompileErrors);
        }

        [Fact]
        public void ExpressionsGiveTheValuesOfScriptsOperatorMembers()
        {
            string script = Lines("\r\n",
                "$compilertests_v = 4",
                "PRINT(\"add=\" & (7 + 5))",
                "PRINT(\"sub=\" & (7 - 5))",
                "PRINT(\"mul=\" & (7 * 5))",
                "PRINT(\"div=\" & (7 / 2))",
                "PRINT(\"neg=\" & -5)",
                "PRINT(\"cat=\" & (\"a\" & \"b\"))",
                "PRINT(\"eq=\" & (\"a\" == \"a\"))",
                "PRINT(\"ne=\" & (\"a\" != \"a\"))",
                "PRINT(\"lt=\" & (2 < 3))",
                "PRINT(\"le=\" & (3 <= 3))",
                "PRINT(\"gt=\" & (2 > 3))",
                "PRINT(\"ge=\" & (2 >= 3))",
                "PRINT(\"and=\" & (TRUE AND FALSE))",
                "PRINT(\"or=\" & (TRUE OR FALSE))",
                "PRINT(\"not=\" & (NOT FALSE))",
                "PRINT(\"dateplus=\" & (\"2024-01-31 23:59:30\" + 45))",
                "PRINT(\"dateminus=\" & (\"2024-01-31 23:59:30\" - 30))",
                "PRINT(\"datediff=\" & (\"2024-01-02 00:00:00\" - \"2024-01-01 00:00:00\"))",
                "PRINT(\"prec1=\" & (1 + 2 * 3))",
                "PRINT(\"prec2=\" & ((1 + 2) * 3))",
                "PRINT(\"prec3=\" & (-2 * 3))",
                "PRINT(\"prec4=\" & (1 & 2 + 3))",
                "PRINT(\"prec5=\" & (1 + 1 == 2 AND NOT 1 > 2))",
                "PRINT(\"prec6=\" & (FALSE AND FALSE OR TRUE))",
                "PRINT(\"var=\" & ($compilertests_v * $COMPILERTESTS_V))",
                "PRINT(\"unset=\" & (\"[\" & $compilertests_never_set & \"]\"))",
                "PRINT(\"true=\" & true)");

            ScriptHarness.Result result = ScriptHarness.Run(script);

            Assert.Empty(result.CompileErrors);
            List<string> texts = result.Texts();
            foreach (KeyValuePair<string, string> expected in new OperatorProbe().Expected())
            {
                Assert.Contains(expected.Key + "=" + expected.Value, texts);
            }
        }

        [Fact]
        public void IfElseAndWhileFollowTheirConditions()
        {
            string script = Lines("\r\n",
                "$compilertests_n = 0",
                "$compilertests_out = \"\"",
                "WHILE $compilertests_n < 4",
                "  $compilertests_n = $compilertests_n + 1",
                "  IF $compilertests_n == 2",
                "    $compilertests_out = $compilertests_out & \"two,\"",
                "  ELSE",
                "    if $compilertests_n > 2",
                "      $compilertests_out = $compilertests_out & \"big\" & $compilertests_n & \",\"",
                "    end if",
                "    IF $compilertests_n < 2",
                "      $compilertests_out = $compilertests_out & $compilertests_n & \",\"",
                "    END IF",
                "  END IF",
                "END WHILE",
                "WHILE FALSE",
                "  PRINT(\"never\")",
                "END WHILE",
                "PRINT(\"loop=\" & $compilertests_out)");

            ScriptHarness.Result result = ScriptHarness.Run(script);

            Assert.Empty(result.CompileErrors);
            Assert.Contains("loop=1,two,big3,big4,", result.Texts());
            Assert.DoesNotContain("never", result.Texts());
        }
    }
}
