/*
 * Models device registers read from ini sections, and groups of variables drawn from those
 * registers. RegList reads a section's count, base and length, then parses each regist entry as
 * the body of a JSON object into a Register whose address is base plus index times length.
 * Register tracks its value and a state, which ReadData, ChangData and WritData move to read,
 * changed or written. SetList takes a comma-separated list of variable names from a setting
 * section and copies each matching register's name, address, value and default into a Variable
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MotorAccess
{
	//-- 保存屬於指定硬體裝置的變數 --//
	public class Register : IComparable<Register>
    {
		//-- 基底暫存器位置0x6000(24576) --//
		public const ushort REG_BASE_ADDRESS = 24576;
		public const ushort REG_SCHEME_COUNT = 3;

		public enum _DATA_STATE
		{
			DATA_INITE = 0,
			DATA_READ,
			DATA_CHANG,
			DATA_WRITE
		}

		//-- 偵測裝置類型存在 -//
		public enum _REGISTER_TYPE
		{
			EN_REGISTER_SYSTEM = 0,
			EN_REGISTER_SETTING,
			EN_REGISTER_RUNNING,
			EN_REGISTER_SPEED,
			EN_REGISTER_SCHEME1,
			EN_REGISTER_SCHEME2,
			EN_REGISTER_SCHEME3
		}


		/// <summary>
		/// Indexed by _REGISTER_TYPE, so the order of these names must stay aligned with that enum.
		/// </summary>
		public static string[] REGIST_SECTION = {
			"register system",
			"register setting",
			"register running",
			"register speed",
			"register scheme1",
			"register scheme2",
			"register scheme3"
		};


		private _DATA_STATE _state;
		public _DATA_STATE state { get { return _state; } }

		private RegList _rlist;
		public RegList rlist { get { return _rlist; } }

		private string _name;
		public string name { get { return _name; } }

		private string _var;
		public string var { get { return _var; } }
		private string _rw;
		public string rw { get { return _rw; } }

		private ushort _addr;
		public ushort addr { get { return _addr; } }

		private ushort _val;
		public ushort val { get { return _val; }  }

		private ushort _def;
		public ushort defa { get { return _def; } }


		public Register(RegList list, string var, string nme, string rw, ushort addr, string def)
		{
			_state = _DATA_STATE.DATA_INITE;
			_rlist = list;
			_name = nme;
			_var = var;
			_addr = addr;
			_rw = rw;
			// The default text may be decimal, 0x hex or 0b binary, as parsed by ConvertSetData.
			_def = list.ConvertSetData(def);
			_val = 0;
		}

		public _DATA_STATE ReadData(ushort val)
		{
			_val = val;
			_state = _DATA_STATE.DATA_READ;
			return _state;
		}

		public _DATA_STATE ChangData(ushort val)
		{
			_val = val;
			_state = _DATA_STATE.DATA_CHANG;
			return _state;
		}

		/// <summary>
		/// Marks the value as written and returns it; the value itself is not changed.
		/// </summary>
		public ushort WritData()
		{
			_state = _DATA_STATE.DATA_WRITE;
			return _val;
		}

        /// <summary>
        /// Orders registers by current value only, ignoring address and name.
        /// </summary>
        public int CompareTo(Register other)
        {
			if (this.val < other.val)
            {
				return -1;
            }
            return this.val > other.val ? 1 : 0;
        }

        public override string ToString()
        {
			return "address: " + addr.ToString() + "name: " + name + ";variable: " + var + ";value: " + val.ToString();
        }
	}

    /// <summary>
    /// A snapshot: later changes to the source Register's value are not reflected here.
    /// </summary>
    public class Variable
    {
        public string name;
        public ushort addr;
        public ushort value;
        public ushort defa;

        public Variable(string name, ushort addr, ushort value, ushort defa)
        {
            this.name = name;
            this.addr = addr;
            this.value = value;
            this.defa = defa;
        }
    }

    public class SetList
    {
        public enum DATA_STATE
        {
            DATA_INITE = 0,
            DATA_LOAD,
            DATA_CHANG,
            DATA_SAVE,
        }

        private readonly List<Variable> _list = new List<Variable>();
        protected DATA_STATE _datastate = DATA_STATE.DATA_INITE;

        private MotorSet._SET_TYPE _settype;
        public MotorSet._SET_TYPE SetType { get { return _settype; } }

        private string _setname;
        public string SetName { get { return _setname; } }

        private Register._REGISTER_TYPE _regtype;
        public Register._REGISTER_TYPE RegType { get { return _regtype; } }

        private string _regsection;
        public string RegSection { get { return _regsection; } }

        public DATA_STATE DataState { get { return _datastate; } }

        public SetList()
        {

        }

        /// <summary>
        /// Copies Variable references rather than creating new Variable objects, so both lists
        /// share the same entries.
        /// </summary>
        public void Assign(SetList list)
        {
            _list.Clear();
            for(int i = 0; i < list.Count; i++)
            {
                _list.Add(list[i]);
            }
            _datastate = list._datastate;
        }

        /// <summary>
        /// Pushes this list's values into the given list, marking that list changed only when some
        /// value differs. The given list must have at least as many entries as this one, or
        /// indexing throws.
        /// </summary>
        public void Update(SetList list)
        {
            for (int i = 0; i < _list.Count; i++)
            {
                if (list[i].value != _list[i].value)
                {
                    list[i].value = _list[i].value;
                    list._datastate = DATA_STATE.DATA_CHANG;
                }
            }
        }

        public int Count { get { return _list.Count; } }
        public Variable this[int idx] { get { return _list[idx]; } }

        public void Add(Variable data)
        {
            _list.Add(data);
        }

        public SetList(RegContent content, MotorSet._SET_TYPE type)
        {
            _settype = type;
            _setname = MotorSet.SET_SECTION[(int)type];
            // The register key names the RegList section in content that supplies the variables,
            // so that section must already have been read.
            _regsection = IniConfigHelper.ReadIniData(_setname, "register", "", content.inifile).Trim();
            RegList regs = content[_regsection];
            string list_var = IniConfigHelper.ReadIniData(_setname, "variable", "", content.inifile);
            // Items that are empty after trimming are skipped; for example, "a, b," yields a and
            // b.
            string[] vars = list_var.Split(',');
            _list.Clear();
            for (int idx1 = 0; idx1 < vars.Length; idx1++)
            {
                string var = vars[idx1].Trim();
                if (string.IsNullOrEmpty(var)) continue;
                // A name missing from the register list returns null, and building the Variable
                // then throws.
                Register reg = regs[var];
                _list.Add(new Variable(var, reg.addr, reg.val, reg.defa));
            }
        }
    }

    public class RegList
    {
        private ushort _base = Register.REG_BASE_ADDRESS;
        public ushort BaseAddress { get { return _base; } }

        private ushort _dlen = 1;
        public ushort DataLength { get { return _dlen; } }

        private Register._REGISTER_TYPE _regtype;
        public Register._REGISTER_TYPE RegisterType { get { return _regtype; } }   

        private string _section = string.Empty;
        public string SectionName { get { return _section; } }

        private List<Register> _list = new List<Register>();

        System.Text.Encoding utf8 = System.Text.Encoding.UTF8;      //by default encode Chinese character;
        System.Text.Encoding ascii = System.Text.Encoding.ASCII;    //in case of write ascii encode 
        System.Text.Encoding unicode = System.Text.Encoding.Unicode;//in case of write unicode encode

        /// <summary>
        /// For example, "0b101" gives 5, "0x1A" gives 26 and "100" gives 100. Values above 65535
        /// keep only their low 16 bits through the ushort cast, and empty or non-numeric text
        /// throws.
        /// </summary>
        internal ushort ConvertSetData(string istr)
        {
            bool isHex = Regex.IsMatch(istr, @"\b0x[\da-fA-F]+\b");
            bool isBin = Regex.IsMatch(istr, @"\b0b[01]+\b");

            if (isBin) return (ushort)Convert.ToInt32(istr.Trim().Substring(2), 2);
            else if (isHex) return (ushort)Convert.ToInt32(istr, 16);
            else return (ushort)Convert.ToInt32(istr);
        }

        public RegList(string inifile, Register._REGISTER_TYPE type)
        {
            _regtype = type;
            _section = Register.REGIST_SECTION[(int)type];
            // Count, base and length are read outside the try, so a bad value in any of them
            // aborts the whole constructor.
            ushort cnt = ConvertSetData(IniConfigHelper.ReadIniData(_section, "count", "", inifile));
            this._base = ConvertSetData(IniConfigHelper.ReadIniData(_section, "base", "", inifile));
            _dlen = ConvertSetData(IniConfigHelper.ReadIniData(_section, "length", "", inifile));

            //--- register variable update ---//
            _list.Clear();
            for (int idx = 0; idx < cnt; idx++)
            {
                // A failing entry is written to the console and skipped, while later entries keep
                // their own index-based addresses.
                try
                {
                    string item = "regist" + idx.ToString();
                    // The ini value is wrapped in braces so that it parses as a JSON object; it
                    // must provide the variable, name, rw and default keys used below.
                    string jdat = "{" + IniConfigHelper.ReadIniData(_section, item, "", inifile, utf8) + "}";
                    JObject jobj = (JObject)JsonConvert.DeserializeObject(jdat);    //convert json string to dynamic object
                    DataList data = new DataList();
                    data.AssignJson(jobj);

                    // Address example: base 24576 with length 2 puts regist3 at 24582.
                    Register reg = new Register(this, data["variable"].ToString().Trim(), data["name"].ToString().Trim(), data["rw"].ToString().Trim(), (ushort)(this._base + idx * _dlen), data["default"].ToString());
                    _list.Add(reg);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }

        //-- for register name --//
        private bool VarExist(string vname)
        {
            return _list.Exists(item => item.var == vname);
        }

        public Register GetVariable(string vname)
        {
            int index = _list.FindIndex(item => item.var == vname);
            if (index != -1) return _list[index];
            else return null;
        }

        public void Reset(string name)
        {
            // Matches on name, while GetVariable and the string indexer match on var.
            int index = _list.FindIndex(item => item.name == name);
            if (index != -1) _list[index].ChangData(_list[index].defa);
        }

        public void Reset(ushort addr)
        {
            int index = _list.FindIndex(item => item.addr == addr);
            if (index != -1) _list[index].ChangData(_list[index].defa);
        }


        //-- for register address --//
        public Register Address(ushort addr)
        {
            int index = _list.FindIndex(item => item.addr == addr);
            if (index != -1) return _list[index];
            else return null;
        }

        public Register this[string key] { get { return GetVariable(key); } }

        public Register this[int idx] { get { return _list[idx]; } }

        public int Count { get { return _list.Count; } }

        /// <summary>
        /// Sets every register back to its default and marks each one as changed.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < _list.Count; i++) _list[i].ChangData(_list[i].defa);
        }
    }
}
