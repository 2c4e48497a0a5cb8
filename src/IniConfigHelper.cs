using System;
using System.IO;
using System.Text;

namespace MotorAccess
{
    public class IniConfigHelper
    {
        public static string ReadIniData(string section, string key, string noText, string iniFilePath)
        {
            return ReadIniData(section, key, noText, iniFilePath, Encoding.UTF8);
        }

        //-- 區段與鍵名不分大小寫, 值取第一個 '=' 之後的內容 --//
        public static string ReadIniData(string section, string key, string noText, string iniFilePath, Encoding encoding)
        {
            if (!File.Exists(iniFilePath)) return noText;

            bool insection = false;
            foreach (string line in File.ReadAllLines(iniFilePath, encoding))
            {
                string str = line.Trim();
                if (str.StartsWith("[") && str.EndsWith("]"))
                    insection = string.Equals(str.Substring(1, str.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                else if (insection)
                {
                    int pos = str.IndexOf('=');
                    if (pos > 0 && string.Equals(str.Substring(0, pos).Trim(), key, StringComparison.OrdinalIgnoreCase))
                        return str.Substring(pos + 1).Trim();
                }
            }
            return noText;
        }
    }
}
