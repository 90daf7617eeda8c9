using System.IO;
using Host;
using Xunit;

namespace GameTests
{
    public class HostTests
    {
        [Fact]
        public void HostStartsAnswersTreeAndQuits()
        {
            Boot.Start();
            var output = new StringWriter();
            var commands = new Commands(output);
            Assert.True(commands.Execute("wait 6"));
            Assert.True(commands.Execute("tree"));
            Assert.False(commands.Execute("quit"));
            Assert.Contains("PopupWelcome", output.ToString());
        }
    }
}
