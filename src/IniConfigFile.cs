/*
 * Keeps parsed configuration sections in dictionaries keyed by section name. RegContent holds the
 * register lists read from one ini file, and SetContent builds setting lists that look those
 * register lists up. A register section must be read into RegContent before SetContent.ReadSetting
 * needs it.
 */
using System.Collections.Generic;

namespace MotorAccess
{
    public class SetContent
    {
        //-- 配置檔案 registers.ini 完整檔案路徑名稱 --//
        private string _inifile = string.Empty;
        public string inifile { get { return _inifile; } }

        //-- registers.ini 資料內容轉存 --//
        RegContent _conten = null;      //-- 套件使用保存的暫存器縮寫名稱 --//
        Dictionary<string, SetList> setlist = new Dictionary<string, SetList>();

        //-- 使用 registers.ini 資料內容轉存物件, 編譯檔案 scheme_xxx.ini --//
        public SetContent(RegContent conten)
        {
            _inifile = conten.inifile;
            _conten = conten;
        }

        public void ReadSetting(MotorSet._SET_TYPE type)
        {
            SetList sections = new SetList(_conten, type);
            // Dictionary.Add throws if the same set section is read twice, and GetSetlist throws
            // KeyNotFoundException for a key that was never read.
            setlist.Add(sections.SetName, sections);
        }

        public SetList GetSetlist(string key)
        {
            return setlist[key];
        }

        public SetList this[string key] { get { return GetSetlist(key); } }
    }

    public class RegContent
    {
        //-- 配置檔案 registers.ini 完整檔案路徑名稱 --//
        private string _inifile = string.Empty;
        public string inifile { get { return _inifile; } }

        //-- registers.ini 資料內容轉存 --//
        Dictionary<string, RegList> regsets = new Dictionary<string, RegList>();

        //-- 使用 registers.ini 產生物件 --//
        public RegContent(string inifile)
        {
            _inifile = inifile;
        }

        public void ReadSection(Register._REGISTER_TYPE type)
        {
            RegList sections = new RegList(_inifile, type);
            // Each section is stored under its section name, so reading the same type twice throws
            // on the duplicate key.
            regsets.Add(sections.SectionName, sections);
        }

        public RegList GetReglist(string key)
        {
            return regsets[key];
        }

        public RegList this[string key] { get { return GetReglist(key); } }
    }
}
