using System;
using System.Collections.Generic;
using System.IO;
using AutomationUtil;

namespace SelfUpdateProbe
{
    /// <summary>
    /// Test helper: a program that updates itself as the library's callers do, from the folder
    /// UPDATE_SOURCE names, keeping its own settings.user. Each run adds its folder and result to
    /// UPDATE_LOG.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            bool updated = ProcessUtil.CheckAndUpdateMyself(Environment.GetEnvironmentVariable("UPDATE_SOURCE"), "svn", ".skip", new List<string> { "settings.user" });
            File.AppendAllText(Environment.GetEnvironmentVariable("UPDATE_LOG"), ProcessUtil.GetMyselfDir() + " " + updated + "\n");
        }
    }
}
