/*
 * Static helpers for three jobs: reading settings from XML files, building HTML table text for
 * reports, and forgiving string parsing. The ini reader and the .exe.config reader and writer each
 * take the first element with a section tag, then all its descendants with a node tag ("setting"
 * for the config methods). The letter-trimming helpers build on each other and feed the fuzzy key
 * lookup in GetValueStringFromCompounds. The GetSafe and GetSaft helpers turn missing or
 * unparsable text into a caller-supplied default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Diagnostics;

namespace AutomationUtil
{
    /// <summary>
    /// Holds no fields and every member is static, so calls share no state.
    /// </summary>
    public class XmlUtil
    {
        #region get generic report html

        /// <summary>
        /// 读取xml格式的ini文件中指定节下所有节点的属性值列表
        /// </summary>
        /// <param name="IniFilePath">ini文件路径</param>
        /// <param name="SectionTag">节的标签名</param>
        /// <param name="NodeTag">节点的标签名</param>
        /// <returns>每个节点的属性值数组组成的列表</returns>
        public static List<string[]> LoadIniSettings(string IniFilePath, string SectionTag, string NodeTag)
        {
            using (TraceSystem theTrace = new TraceSystem("ini file: " + IniFilePath))
            {
                List<string[]> theList = new List<string[]>();

                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, Load does not fetch external DTDs or entities that the file
                // references.
                xmlDoc.XmlResolver = null;
                // The file's existence is checked before Load, so a missing file is traced at
                // Error level and surfaces as a plain Exception with this message.
                if (!File.Exists(IniFilePath))
                {
                    string sExcep = "ini file does not exist";
                    theTrace.WriteLine(sExcep, TraceLevel.Error);
                    throw new Exception(sExcep);
                }
                xmlDoc.Load(IniFilePath);
                // Only the first element named SectionTag is used. If there is none, arrayNode[0]
                // is null and the next call throws NullReferenceException.
                XmlNodeList arrayNode = xmlDoc.GetElementsByTagName(SectionTag);
                // GetElementsByTagName searches all descendants, so NodeTag elements nested at any
                // depth under the section are included.
                XmlNodeList nodeList = ((XmlElement)arrayNode[0]).GetElementsByTagName(NodeTag);

                foreach (XmlNode node in nodeList)
                {
                    // Each row holds the node's attribute values in document order, trimmed, so
                    // rows can differ in length and a node with no attributes gives an empty
                    // array; e.g. <item a=" x " b="y"/> yields ["x","y"].
                    string[] itemString = new string[node.Attributes.Count];
                    for (int index = 0; index < itemString.Length; index++)
                    {
                        itemString[index] = node.Attributes[index].Value.Trim();
                    }
                    theList.Add(itemString);
                }

                theTrace.WriteLine("total line read = " + theList.Count, TraceLevel.Verbose);
                return theList;
            }
        }
        /// <summary>
        /// 通过传入的数据构造并返回一个网页的文本串（不含：'Content-Length: 11387'等）
        /// </summary>
        /// <param name="TitleArray">表格的标题行，元素数为列数</param>
        /// <param name="RowList">各行数据，其中每行的元素数需要和标题行数对应</param>
        /// <returns></returns>
        public static string GetTableHtmlByArray(string Head, string Caption, String[] TitleArray, List<String[]> RowList)
        {
            // The header row's th cells are grey. Each row then gets one td per item, so a row's
            // cell count follows its own length, not TitleArray's.
            string tabHtml = "<head><title>" + Head + "</title></head><body><table border=2>";
            tabHtml = tabHtml + "<caption>" + Caption + "</caption>";
            tabHtml += "<tr>";
            foreach (string title in TitleArray)
            {
                tabHtml = tabHtml + "<th bgcolor=lightgray>" + title + "</th>";
            }
            tabHtml += "</tr>";

            foreach (string[] row in RowList)
            {
                tabHtml += "<tr>";
                foreach (string item in row)
                {
                    tabHtml = tabHtml + "<td>" + item + "</td>";
                }
                tabHtml += "</tr>";
            }
            tabHtml += "</body>";

            return tabHtml;
        }

        /// <summary>
        /// 合并多个为一个完整的html字符串
        /// </summary>
        /// <param name="TitleArray"></param>
        /// <param name="RowList"></param>
        /// <returns></returns>
        public static string GetTableHtmlFullString(string Head, string Caption, string[] TitleArray, List<string[]> RowList)
        {
            // Unlike GetTableHtmlByArray, this wraps the output in an html element and colours
            // every data cell.
            string tabHtml = "<html><head><title>" + Head + "</title></head><body><table border=2>";
            tabHtml = tabHtml + "<caption>" + Caption + "</caption>";
            tabHtml += "<tr>";
            foreach (string title in TitleArray)
            {
                tabHtml = tabHtml + "<th bgcolor=lightgray>" + title + "</th>";
            }
            tabHtml += "</tr>";

            foreach (string[] row in RowList)
            {
                tabHtml += "<tr>";
                foreach (string item in row)
                {
                    // Colour is chosen by case-insensitive value: "pass" is green, "fail" is red,
                    // and anything else is yellow. For example, row {"Login","PASS"} gives a
                    // yellow Login cell and a green PASS cell.
                    if (item.ToLower() == "pass")
                    {
                        tabHtml = tabHtml + "<td bgcolor=#00FF00>" + item + "</td>";
                    }
                    else if (item.ToLower() == "fail")
                    {
                        tabHtml = tabHtml + "<td bgcolor=#FF0000>" + item + "</td>";
                    }
                    else
                    {
                        tabHtml = tabHtml + "<td bgcolor=#FFFF00>" + item + "</td>";
                    }
                }
                tabHtml += "</tr>";
            }

            return tabHtml;
        }

        /// <summary>
        /// 构造表格的部分完整html串（即一行）
        /// </summary>
        /// <param name="RowString"></param>
        /// <returns></returns>
        public static string GetPartialTableHtmlFullString(string[] RowString)
        {
            // Produces a single <tr> fragment with uncoloured cells, unlike the coloured cells of
            // GetTableHtmlFullString.
            string tabHtml = "<tr>";
            foreach (string item in RowString)
            {
                tabHtml = tabHtml + "<td>" + item + "</td>";
            }
            tabHtml += "</tr>";

            return tabHtml;
        }
        #endregion


        public static string GetValueStringFromArg(List<KeyValuePair<string, string>> ArgList, string Key)
        {
            // The key match is exact and case-sensitive, and the first match wins on duplicates.
            // When nothing matches, Find returns a default KeyValuePair whose Value is null, so
            // the method returns null.
            KeyValuePair<string, string> pair = ArgList.Find(
            delegate(KeyValuePair<string, string> target) { return target.Key == Key; });
            return pair.Value;
        }

        public static bool IsAllAlpha(string StrToCheck)
        {
            bool retval = true;
            // An empty string counts as not all letters.
            if (StrToCheck == "")
            {
                return false;
            }

            // The pattern matches any character outside ASCII a-z and A-Z, so the result is true
            // only when none is found: "abC" gives true, while "ab1" and "é" give false.
            System.Text.RegularExpressions.Regex regeng = new System.Text.RegularExpressions.Regex("[^a-zA-Z]");
            retval = !(regeng.IsMatch(StrToCheck));

            return retval;
        }

        public static bool IsAllNumeric(string StrToCheck)
        {
            bool retval = true;
            if (StrToCheck == "")
            {
                return false;
            }

            // Only ASCII digits pass, so "-1" and "1.5" return false.
            System.Text.RegularExpressions.Regex regeng = new System.Text.RegularExpressions.Regex("[^0-9]");
            retval = !(regeng.IsMatch(StrToCheck));

            return retval;
        }

        /// <summary>
        /// 获取不为字母的连续部分起始地址（只针对在字符串尾部的），如果存在，则返回地址（从0开始）
        /// </summary>
        /// <param name="StrToCheck"></param>
        /// <returns></returns>
        public static int GetIndexNonAlphaAtTail(string StrToCheck)
        {
            int retval = -1; ;
            if (StrToCheck == "")
            {
                return -1;
            }

            // Walks back from the end, moving retval left on each non-letter and stopping at the
            // first letter. "abc12" gives 3, "abc" gives -1, and "123" gives 0.
            for (int i = StrToCheck.Length - 1; i >= 0; i--)
            {
                if (IsAllAlpha(StrToCheck[i] + ""))
                {
                    break;
                }
                else
                {
                    retval = i;
                }
            }

            return retval;
        }

        /// <summary>
        /// 获取从头开始的连续不为字母的字符长度（只针对在字符串头部的），如果存在，则返回地址（从0开始）
        /// </summary>
        /// <param name="StrToCheck"></param>
        /// <returns></returns>
        public static int GetCountNonAlphaAtHead(string StrToCheck)
        {
            int retval = -1; ;
            if (StrToCheck == "")
            {
                return -1;
            }

            // Counts leading non-letters and returns -1, not 0, when the string starts with a
            // letter. "12ab" gives 2, "ab" gives -1, and "12" gives 2.
            for (int i = 0; i < StrToCheck.Length; i++)
            {
                if (IsAllAlpha(StrToCheck[i] + ""))
                {
                    break;
                }
                else
                {
                    retval = i + 1;
                }
            }

            return retval;
        }

        /// <summary>
        /// 清除字符串头尾连续不为字母的部分
        /// </summary>
        /// <param name="StrToTrim"></param>
        /// <returns></returns>
        public static string TrimNonAlpha(string StrToTrim)
        {
            // Whitespace is trimmed first. Then the trailing run is cut, then the leading run. For
            // " #1abc-2 ", trimming gives "#1abc-2", the tail index is 5, leaving "#1abc", and the
            // head count is 2, giving "abc". Letters inside the string are kept, and an
            // all-non-letter string ends up as "".
            string retval = StrToTrim.Trim();
            int tmpIndex = -1;
            tmpIndex = GetIndexNonAlphaAtTail(retval);
            if (tmpIndex >= 0)
            {
                retval = retval.Remove(tmpIndex);
            }

            tmpIndex = GetCountNonAlphaAtHead(retval);
            if (tmpIndex >= 0)
            {
                retval = retval.Remove(0, tmpIndex);
            }

            return retval;
        }

        public static string GetValueStringFromCompounds(List<KeyValuePair<string, string>> ArgList, string Compounds)
        {
            KeyValuePair<string, string> pair = ArgList.Find(
            delegate(KeyValuePair<string, string> target)
            {
                // An exact key, ignoring case, matches first. If Compounds is letters only, no
                // looser match is tried. Otherwise both sides are stripped of non-letter ends and
                // compared ignoring case, so "(NaCl)" matches the key "NaCl2". List order decides
                // between candidates, and no match returns null.
                if (target.Key.ToLower() == Compounds.ToLower())
                {
                    return true;
                }
                if (IsAllAlpha(Compounds))
                {
                    return false;
                }
                if (TrimNonAlpha(Compounds).ToLower() == TrimNonAlpha(target.Key).ToLower())
                {
                    return true;
                }

                return false;
            });
            return pair.Value;
        }

        public static string GetConfigValueStringByAppExePath(string AppExePath, string AttributeName)
        {
            using (TraceSystem theTrace = new TraceSystem())
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(AppExePath);
                    if (!fileInfo.Exists)
                    {
                        throw new Exception("the AppExePath does not exist:" + AppExePath);
                    }

                    if ((AttributeName == null) || (AttributeName.Length < 1))
                    {
                        throw new Exception("invalid attribute name");
                    }

                    theTrace.WriteLine("AppExePath=" + AppExePath + ", AttributeName=" + AttributeName, TraceLevel.Verbose);

                    // The settings section tag comes from dropping the file name's last four
                    // characters, so "Runner.exe" gives "Runner.Properties.Settings", read from
                    // "Runner.exe.config".
                    string appSettingsTag = fileInfo.Name.Substring(0, fileInfo.Name.Length - 4) + ".Properties.Settings";

                    string configPath = AppExePath + ".config";

                    if (!File.Exists(configPath))
                    {
                        throw new Exception("the app config file doesn't exist:" + configPath);
                    }
                    theTrace.WriteLine("configPath=" + configPath, TraceLevel.Verbose);

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(configPath);

                    theTrace.WriteLine("appSettingsTag=" + appSettingsTag, TraceLevel.Verbose);

                    XmlNodeList arrayNode = xmlDoc.GetElementsByTagName(appSettingsTag);
                    if (arrayNode == null || arrayNode.Count < 1)
                    {
                        throw new Exception("failed to find the element by '" + appSettingsTag + "'");
                    }
                    XmlNodeList nodeList = ((XmlElement)arrayNode[0]).GetElementsByTagName("setting");
                    if (nodeList == null || nodeList.Count < 1)
                    {
                        throw new Exception("failed to find the element by 'setting'");
                    }
                    // The name attribute must match exactly, including case. InnerText returns all
                    // text under the setting, which is the text of its value child.
                    foreach (XmlNode node in nodeList)
                    {
                        if (node.Attributes["name"].Value == AttributeName)
                        {
                            theTrace.WriteLine("return value =" + node.InnerText, TraceLevel.Verbose);
                            return node.InnerText;
                        }
                    }

                    throw new Exception("failed to find");
                }
                catch (Exception ex)
                {
                    theTrace.WriteLine(ex.Message, TraceLevel.Warning);
                    return "";
                }
            }
        }

        #region exe config
        /// <summary>
        /// 设置.exe.Config文件中的值（所有相关级联元素的同一属性赋值为相同值）
        /// </summary>
        /// <param name="XmlDoc">传出的xml对象</param>
        /// <param name="ProcName">进程名称</param>
        /// <param name="SettingName">需要替换的元素</param>
        /// <param name="NewValue">新的替换字符串</param>
        public static void SetNewValueInExeConfig(ref XmlDocument XmlDoc, string ProcName, string SettingName, string NewValue)
        {
            using (TraceSystem theTrace = new TraceSystem("ProcName=" + ProcName + ", SettingName=" + SettingName + ", NewValue=" + NewValue))
            {
                // A single empty old string makes ReplaceStringInExeConfig set the value outright
                // instead of replacing text. Only the XmlDocument in memory changes; nothing here
                // writes it to disk.
                ReplaceStringInExeConfig(ref XmlDoc, ProcName, SettingName, new string[] { "" }, new string[] { NewValue });
            }
        }

        /// <summary>
        /// 设置.exe.Config文件中的值（所有相关级联元素的同一属性赋值为相同值）
        /// </summary>
        /// <param name="XmlDoc"></param>
        /// <param name="ProcName">进程名称</param>
        /// <param name="SettingName">需要替换的元素</param>
        /// <param name="OldStringArray">需要被替换的字符串，为空时直接设置为新值</param>
        /// <param name="NewStringArray">如果OldString存在，则替换为该字符串</param>
        public static void ReplaceStringInExeConfig(ref XmlDocument XmlDoc, string ProcName, string SettingName, string[] OldStringArray, string[] NewStringArray)
        {
            using (TraceSystem theTrace = new TraceSystem("ProcName=" + ProcName + ", SettingName=" + SettingName))
            {
                string procSectionTag = ProcName + ".Properties.Settings";

                try
                {
                    XmlNodeList arrayNode = XmlDoc.GetElementsByTagName(procSectionTag);
                    if (arrayNode == null || arrayNode.Count == 0)
                    {
                        throw new Exception("no setting of '" + procSectionTag + "'");
                    }

                    XmlNodeList nodeList = ((XmlElement)arrayNode[0]).GetElementsByTagName("setting");
                    if (nodeList == null || nodeList.Count == 0)
                    {
                        throw new Exception("no any 'setting' node");
                    }

                    bool findIt = false;
                    string nodeName = "";

                    // Setting names are trimmed and compared ignoring case. Every matching setting
                    // is updated, not just the first, and its first child is taken as the value
                    // node.
                    foreach (XmlNode node in nodeList)
                    {
                        nodeName = node.Attributes["name"].Value.Trim();
                        if (SettingName.ToLower() == nodeName.ToLower())
                        {
                            findIt = true;
                            XmlNode valueNode = ((XmlElement)node).FirstChild;
                            // The arrays are used in parallel, so NewStringArray needs at least as
                            // many items as OldStringArray. Each pair works on the text left by
                            // the earlier pairs.
                            for (int index = 0; index < OldStringArray.Length; index++)
                            {
                                if (OldStringArray[index].Length == 0)
                                {
                                    theTrace.WriteLine("set 'value' with new value=" + NewStringArray[index], TraceLevel.Verbose);
                                    valueNode.InnerText = NewStringArray[index];
                                }
                                else
                                {
                                    theTrace.WriteLine("replace 'value', old=" + OldStringArray[index] + ", new=" + NewStringArray[index], TraceLevel.Verbose);
                                    // Only three spellings are replaced: as given, lower case and
                                    // upper case. Old "Path" replaces "Path", "path" and "PATH",
                                    // but not "pATH".
                                    valueNode.InnerText = valueNode.InnerText.Replace(OldStringArray[index], NewStringArray[index]);
                                    valueNode.InnerText = valueNode.InnerText.Replace(OldStringArray[index].ToLower(), NewStringArray[index]);
                                    valueNode.InnerText = valueNode.InnerText.Replace(OldStringArray[index].ToUpper(), NewStringArray[index]);
                                }
                            }
                        }
                    }

                    if (!findIt)
                    {
                        throw new Exception("failed to find 'setting' node with given setting name");
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged at Verbose level and thrown again to the caller.
                    theTrace.WriteLine(ex.Message, TraceLevel.Verbose);
                    throw ex;
                }
            }
        }
        #endregion


        #region GetSafeMethod in old commmonlib
        public static string GetSaftAttrStrFronNode(XmlNode TheNode, string AttrName, string DefaultValue)
        {
            using (TraceSystem theTrace = new TraceSystem("AttrName=" + AttrName + ", Default=" + DefaultValue))
            {
                string retval = DefaultValue;
                try
                {
                    // A missing attribute or a null node throws inside the try, so the untrimmed
                    // DefaultValue is returned. A value that is found is trimmed.
                    retval = TheNode.Attributes[AttrName].Value.Trim();
                }
                catch (Exception ex)
                {
                    theTrace.WriteLine(ex.Message, TraceLevel.Warning);
                }

                return retval;
            }
        }

        public static int GetSaftAttrIntFronNode(XmlNode TheNode, string AttrName, int DefaultValue)
        {
            using (TraceSystem theTrace = new TraceSystem("AttrName=" + AttrName + ", Default=" + DefaultValue))
            {
                string tmpRetString = "";

                tmpRetString = GetSaftAttrStrFronNode(TheNode, AttrName, "");
                // Missing and blank attributes both come back as "" and fall through to
                // DefaultValue. Text that Convert.ToInt32 rejects, such as "1.5" or one too large
                // for an int, is logged and also gives DefaultValue.
                if (tmpRetString != "")
                {
                    try
                    {
                        return Convert.ToInt32(tmpRetString);
                    }
                    catch (Exception ex)
                    {
                        theTrace.WriteLine(ex.Message, TraceLevel.Warning);
                    }
                }

                return DefaultValue;
            }
        }

        public static double GetSaftAttrDoubleFronNode(XmlNode TheNode, string AttrName, int DefaultValue)
        {
            using (TraceSystem theTrace = new TraceSystem("AttrName=" + AttrName + ", Default=" + DefaultValue))
            {
                string tmpRetString = "";

                tmpRetString = GetSaftAttrStrFronNode(TheNode, AttrName, "");
                if (tmpRetString != "")
                {
                    try
                    {
                        return Convert.ToDouble(tmpRetString);
                    }
                    catch (Exception ex)
                    {
                        theTrace.WriteLine(ex.Message, TraceLevel.Warning);
                    }
                }

                return DefaultValue;
            }
        }

        public static bool GetSaftAttrBoolFronNode(XmlNode TheNode, string AttrName, bool DefaultValue)
        {
            using (TraceSystem theTrace = new TraceSystem("AttrName=" + AttrName + ", Default=" + DefaultValue))
            {
                string tmpRetString = "";

                tmpRetString = GetSaftAttrStrFronNode(TheNode, AttrName, "");
                if (tmpRetString != "")
                {
                    // Accepts "1" or "true" and "0" or "false", ignoring case. Any other text,
                    // such as "yes", gives DefaultValue.
                    if (tmpRetString == "1" || tmpRetString.ToLower() == "true")
                    {
                        return true;
                    }
                    if (tmpRetString == "0" || tmpRetString.ToLower() == "false")
                    {
                        return false;
                    }
                }

                return DefaultValue;
            }
        }

        public static string GetSafeString(string OriginalString, string DefaultValue)
        {
            try
            {
                // Null and "" give the default, but whitespace such as " " is returned unchanged.
                if (OriginalString == null || OriginalString.Length == 0)
                {
                    return DefaultValue;
                }
                else
                {
                    return OriginalString;
                }
            }
            catch (Exception)
            {
                return DefaultValue;
            }
        }

        public static int GetSafeInt(string OriginalString, int DefaultValue)
        {
            try
            {
                if (OriginalString == null || OriginalString.Length == 0)
                {
                    return DefaultValue;
                }
                else
                {
                    // Text that Convert.ToInt32 rejects, such as "12abc", is caught and gives
                    // DefaultValue.
                    return Convert.ToInt32(OriginalString);
                }
            }
            catch (Exception)
            {
                return DefaultValue;
            }
        }

        public static double GetSafeDouble(string OriginalString, double DefaultValue)
        {
            try
            {
                if (OriginalString == null || OriginalString.Length == 0)
                {
                    return DefaultValue;
                }
                else
                {
                    return Convert.ToDouble(OriginalString);
                }
            }
            catch (Exception)
            {
                return DefaultValue;
            }
        }

        public static bool GetSafeBool(string OriginalString, bool DefaultValue)
        {
            try
            {
                if (OriginalString == null || OriginalString.Length == 0)
                {
                    return DefaultValue;
                }
                else
                {
                    // Only "0" and "1" are recognised here. Unlike GetSaftAttrBoolFronNode, "true"
                    // and "false" return DefaultValue.
                    if (OriginalString == "0")
                    {
                        return false;
                    }
                    else if (OriginalString == "1")
                    {
                        return true;
                    }
                    else
                    {
                        return DefaultValue;
                    }
                }
            }
            catch (Exception)
            {
                return DefaultValue;
            }
        }
        #endregion//GetSafeMethod

    }
}
