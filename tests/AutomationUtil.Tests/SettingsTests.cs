using System.IO;
using AutomationUtil;
using Xunit;

namespace AutomationUtil.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void IniReadValueReadsAKeyOfItsSection()
        {
            string ini = Path.GetTempFileName();
            File.WriteAllLines(ini, new[] { "[First]", "Key=one", "[Second]", "Key=two", "Other=x" });
            INIUtil util = new INIUtil(ini);

            Assert.Equal("two", util.IniReadValue("Second", "Key"));
            Assert.Equal("one", util.IniReadValue("First", "Key"));
            Assert.Null(util.IniReadValue("First", "Other"));
        }
    }
}
