using System;
using System.IO;
using System.Linq;
using Apps.Log;
using Xunit;

namespace Apps.Tests
{
    public class SystemLogTests
    {
        /// <summary>
        /// The page log (what 012's logCreate writes a warning to) lands in log/UI/SystemLog.log,
        /// as the log window parses it: the 19-character time, a space, the level its filters
        /// name (WARN), the message.
        /// </summary>
        [Fact]
        public void PageLogLineLandsInTheSystemLogAsTheLogWindowReadsIt()
        {
            string marker = "system log test " + Guid.NewGuid();
            LogHelper.pageCreateLog.Warn(marker);

            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log/UI/SystemLog.log");
            string line = File.ReadLines(path).Last(l => l.EndsWith(marker));
            Assert.Matches(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} ", line);
            Assert.Equal("WARN " + marker, line.Substring(20));
        }
    }
}
