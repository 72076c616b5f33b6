/*
 * Line-based ini editing and a folder cleanup. Both ini methods read the whole file as UTF-8 lines
 * and find the section header with FindSection, ignoring case. They then scan the lines after it
 * up to the next line starting with '['. The writer rewrites the whole file at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using NLog;

namespace Util
{
    public static class FileHelper
    {
        private static Logger logger = LogManager.GetLogger(typeof(FileHelper).FullName);

        /// <summary>
        /// Writes key=value into [section] of the ini file, creating the file, the section or the key.
        /// </summary>
        public static void IniWriteValue(string section, string key, string value, string iniPath)
        {
            // A missing file starts as no lines, and the final write creates it.
            List<string> lines = File.Exists(iniPath) ? new List<string>(File.ReadAllLines(iniPath, Encoding.UTF8)) : new List<string>();
            int start = FindSection(lines, section);
            if (start < 0)
            {
                // A new section goes at the end of the file.
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int i = start + 1;
                // The loop stops at the key, at the next section or at the end of the lines, and i
                // then shows which one it was.
                for (; i < lines.Count && !IsSection(lines[i]); i++)
                {
                    if (IsKey(lines[i], key))
                    {
                        lines[i] = key + "=" + value;
                        break;
                    }
                }
                // A found key leaves i on a line that is not a section, so only a missing key is
                // inserted. For example, in "[a]", "x=1", "", "[b]", a new key of [a] lands just
                // before "[b]", after the blank line.
                if (i == lines.Count || IsSection(lines[i]))
                {
                    lines.Insert(i, key + "=" + value);
                }
            }
            File.WriteAllLines(iniPath, lines, Encoding.UTF8);
        }

        /// <summary>
        /// The value of key in [section], "" when the file, section or key is missing.
        /// </summary>
        public static string IniReadValue(string section, string key, string iniPath)
        {
            if (!File.Exists(iniPath))
            {
                return "";
            }
            List<string> lines = new List<string>(File.ReadAllLines(iniPath, Encoding.UTF8));
            int start = FindSection(lines, section);
            // When the section is missing, start < 0 skips the loop and the method returns "".
            for (int i = start + 1; start >= 0 && i < lines.Count && !IsSection(lines[i]); i++)
            {
                if (IsKey(lines[i], key))
                {
                    // The value is everything after the first '=', trimmed, so "url = a=b " gives
                    // "a=b".
                    return lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
                }
            }
            return "";
        }

        /// <summary>
        /// Deletes the files in the folder; a missing folder is left alone.
        /// </summary>
        public static void DeleteFileInDir(string dir)
        {
            if (!Directory.Exists(dir))
            {
                return;
            }
            // Only files directly in the folder are deleted, and subfolders are kept. A file that
            // can't be deleted is logged and skipped.
            foreach (string file in Directory.GetFiles(dir))
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "delete " + file);
                }
            }
        }

        private static int FindSection(List<string> lines, string section)
        {
            return lines.FindIndex(l => string.Equals(l.Trim(), "[" + section + "]", StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsSection(string line)
        {
            // Any line that starts with '[' after leading spaces ends a section, even if it is not
            // a full header.
            return line.TrimStart().StartsWith("[");
        }

        private static bool IsKey(string line, string key)
        {
            int eq = line.IndexOf('=');
            // eq > 0 rejects lines with no '=' and lines with nothing before it. The key is
            // compared without case and without the spaces around it.
            return eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase);
        }
    }
}
