using System;
using System.IO;

namespace AutomationUtil
{
    public class INIUtil
    {
        public string path;

        public INIUtil(string INIPath)
        {
            path = INIPath;
        }
        
        /// <summary>
        /// Leaves StartIndex untouched when the section is absent, so the caller's 0 stands and the
        /// search starts at the top of the file. The last matching header wins, and lines are
        /// trimmed before comparing, so "  [Main]  " matches.
        /// </summary>
        private void GetSectionStartIndex(string[] INIData, String Section, ref int StartIndex)
        {
            if (INIData != null && Section != null)
            {
                for (int index = 0; index < INIData.Length; index++)
                {
                    String strTemp;
                    strTemp = INIData[index].TrimStart().TrimEnd();
                    if (strTemp == "["+Section+"]")
                    {
                        StartIndex = index + 1;
                    }
                }
            }
            else StartIndex = -1;

        }

        /// <summary>
        /// Keys are compared untrimmed and exactly, so "Key = x" does not match "Key". The value is
        /// all the text after the first '=', so it may itself hold '='.
        /// Returns null when the key is not found.
        /// </summary>
        private string GetINIFileStringBySectionAndKey(String Section, String Key, String Path)
        {
            int StartSectionIndex = 0;
            string[] INIData = File.ReadAllLines(Path);
            GetSectionStartIndex(INIData, Section, ref StartSectionIndex);
            if (StartSectionIndex != -1)
            {
                // Stops at the next line starting with '[' so keys in a later section are not
                // read.
                for (int index = StartSectionIndex; index < INIData.Length; index++)
                {
                    if (INIData[index].StartsWith(Key + "=", StringComparison.Ordinal))
                        return INIData[index].Split(new char[] { '=' }, 2)[1];
                    else if (INIData[index].StartsWith("["))
                        break;
                }
            }
            return null;
        }

        public string IniReadValue(string Section, string Key)
        {
            return GetINIFileStringBySectionAndKey(Section, Key, path);
        }
    }
}
