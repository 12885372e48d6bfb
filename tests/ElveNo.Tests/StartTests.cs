using System.IO;
using Xunit;

namespace ElveNo.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRunsFramesAndQuits()
        {
            var output = new StringWriter();
            Assert.Equal(0, ElveNo.Start.Program.Run(new StringReader("wait 3\nquit\n"), output));
        }
    }
}
