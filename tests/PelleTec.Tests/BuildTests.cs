using Xunit;

namespace PelleTec.Tests
{
    public class BuildTests
    {
        [Fact]
        public void ExampleWithoutScriptPrintsUsage()
        {
            Assert.Equal(1, RunScript.Program.Main(new string[0]));
        }
    }
}
