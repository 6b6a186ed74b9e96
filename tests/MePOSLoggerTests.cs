/*
 * MePOSLogger raises LogEvent for log and error calls alike. Each line is a millisecond time, " :
 * ", the text and CRLF, and nothing marks an error apart from a plain log line.
 */
using System.Collections.Generic;
using Xunit;

namespace com.dorbeza.meposconnect.tests
{
    public class MePOSLoggerTests
    {
        [Fact]
        public void subscribersGetEachLogAndErrorLineTimestamped()
        {
            MePOSLogger logger = new MePOSLogger();
            List<string> lines = new List<string>();
            logger.LogEvent += (sender, e) => lines.Add(e.Log);

            logger.log("printing");
            logger.error("IP was not assigned");

            Assert.Equal(2, lines.Count);
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d : printing\r\n$", lines[0]);
            Assert.Matches(@"^\d\d:\d\d:\d\d\.\d\d\d : IP was not assigned\r\n$", lines[1]);
        }
    }
}
