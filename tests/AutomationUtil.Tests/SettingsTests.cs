/*
 * Checks INIUtil and the exe.config helpers by writing small files to temp paths and reading them
 * back. The config test loads the file into an XmlDocument, changes it through the ref calls,
 * saves it, then reads it again by exe path.
 */
using System.IO;
using System.Xml;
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
            // The bare "Key" line has no '=', Key repeats in two sections, and Conn's value itself
            // holds '=' signs. The reads below expect section-scoped lookups that split only at
            // the first '='.
            File.WriteAllLines(ini, new[] { "[First]", "Key", "Key=one", "[Second]", "Key=two", "Other=x", "Conn=Server=db1;User=sa" });
            INIUtil util = new INIUtil(ini);

            Assert.Equal("two", util.IniReadValue("Second", "Key"));
            Assert.Equal("one", util.IniReadValue("First", "Key"));
            // Other exists only under Second, so asking First for it gives null.
            Assert.Null(util.IniReadValue("First", "Other"));
            Assert.Equal("Server=db1;User=sa", util.IniReadValue("Second", "Conn"));
        }

        [Fact]
        public void ExeConfigSettingsAreReadSetAndReplaced()
        {
            string exe = Path.Combine(FtpTests.LocalTree("Tool.exe", ""), "Tool.exe");
            File.WriteAllText(exe + ".config", "<configuration><userSettings><Tool.Properties.Settings>"
                + "<setting name='Server'><value>db1</value></setting><setting name='LogDir'><value>C:\\OLD\\logs</value></setting>"
                + "</Tool.Properties.Settings></userSettings></configuration>");

            Assert.Equal("db1", XmlUtil.GetConfigValueStringByAppExePath(exe, "Server"));
            Assert.Equal("", XmlUtil.GetConfigValueStringByAppExePath(exe, "Missing"));
            XmlDocument doc = new XmlDocument();
            doc.Load(exe + ".config");
            // "server" is lower case yet Server changes, so the name match ignores case. LogDir's
            // "OLD" is replaced by "new" in the same way.
            XmlUtil.SetNewValueInExeConfig(ref doc, "Tool", "server", "db2");
            XmlUtil.ReplaceStringInExeConfig(ref doc, "Tool", "LogDir", new[] { "old" }, new[] { "new" });
            doc.Save(exe + ".config");
            Assert.Equal("db2", XmlUtil.GetConfigValueStringByAppExePath(exe, "Server"));
            Assert.Equal("C:\\new\\logs", XmlUtil.GetConfigValueStringByAppExePath(exe, "LogDir"));
        }
    }
}
