/*
 * Loads the register and setting tables from Motorset.ini beside the executable and maps device
 * register addresses back to Register entries. Both tables are built lazily on first use, the
 * setting table on top of the register table, and every static method here shares them. The async
 * methods drive the serial link in a fixed order. PackResolve.BuildModusPack fills the send
 * buffer, TryGetUartSendDataAsync sends it and waits, ResolveRecvModusPack decodes the reply into
 * RecvCon, and RecvCon.Data[0] is stored in the matching Register. A failed step makes the method
 * return null or false.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;

namespace MotorAccess
{
    class Content
    {
        /// <summary>
        /// Resolved once at type load from the folder of the executing assembly, so the ini must
        /// sit beside the program file.
        /// </summary>
        public static string configPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Motorset.ini";

        private static RegContent _reginst = null;
        private static SetContent _setting = null;

        public static RegContent regdata
        {
            get
            {
                // On first access this creates the table and reads every register section from
                // EN_REGISTER_SYSTEM through EN_REGISTER_SCHEME3, so the enum order decides which
                // sections load.
                if (_reginst == null)
                {
                    _reginst = new RegContent(configPath);
                    for (Register._REGISTER_TYPE i = Register._REGISTER_TYPE.EN_REGISTER_SYSTEM; i <= Register._REGISTER_TYPE.EN_REGISTER_SCHEME3; i++)
                        _reginst.ReadSection(i);
                }
                return _reginst;
            }
        }
        public static SetContent frmset
        {
            get
            {
                if (_setting == null)
                {
                    // Building the settings touches regdata first, so the register table is always
                    // loaded before the setting sections EN_START_SET through EN_IO_SET are read.
                    _setting = new SetContent(regdata);
                    for(MotorSet._SET_TYPE i = MotorSet._SET_TYPE.EN_START_SET; i <= MotorSet._SET_TYPE.EN_IO_SET;i++)
                        _setting.ReadSetting(i);
                }

                return _setting;
            }
        }

        /// <summary>
        /// Finds the section name through the enum's integer value in REGIST_SECTION, then the
        /// register by its name in that section.
        /// </summary>
        public static Register GetReginsterSet(Register._REGISTER_TYPE rtp, string vname)
        {
            RegList rlst = regdata[Register.REGIST_SECTION[(int)rtp]];
            Register reg = rlst[vname];

            return reg;
        }

        /// <summary>
        /// Only 0x6xxx addresses are decoded. A nonzero second nibble selects a scheme section;
        /// otherwise the third nibble selects one of the first four register types.
        /// </summary>
        public static Register GetReginsterSet(ushort addr)
        {
            if ((addr & 0xF000) != 0x6000) return null;

            RegList rlst;
            Register reg;
            Register._REGISTER_TYPE rtp = Register._REGISTER_TYPE.EN_REGISTER_SYSTEM;

            if ((addr & 0x0f00) > 0)
            {
                byte scm = (byte)((addr & 0x0f00) >> 8);
                if (scm > Register.REG_SCHEME_COUNT) return null;

                // Example: 0x6205 gives scm 2, so the type is EN_REGISTER_SCHEME1 plus one.
                rtp = Register._REGISTER_TYPE.EN_REGISTER_SCHEME1 + (scm - 1);
                rlst = regdata[Register.REGIST_SECTION[(int)rtp]];
                reg = rlst.Address(addr);
            }
            else
            {
                // Example: 0x6031 gives id 3, which is used directly as the enum value; an id of 4
                // or more gives null.
                byte id = (byte)((addr & 0x00f0) >> 4);
                if(id >= 4) return null;
                rtp = (Register._REGISTER_TYPE)id;
                rlst = regdata[Register.REGIST_SECTION[(int)rtp]];
                reg = rlst.Address(addr);
            }

            return reg;
        }

        public static Register GetReginsterSet(string strAddr)
        {
            // Parsed as decimal, so text such as "0x6010" or a number above 65535 throws instead
            // of giving null.
            UInt16 addr = Convert.ToUInt16(strAddr);

            return GetReginsterSet(addr);
        }        

        /// <summary>
        /// The request must already be built. The register is found through SendCon.rAddr, the
        /// address that was asked for, because a read reply carries no address.
        /// </summary>
        public static async Task<Register> GetUartReginstValuesAsync()
        {
            Register reg = null;

            int result = await PackResolve.TryGetUartSendDataAsync(3);
            if (result != 3) return null;

            if (PackResolve.ResolveRecvModusPack())
            {
                reg = GetReginsterSet(PackResolve.SendCon.rAddr);
                if (reg != null) reg.ReadData(PackResolve.RecvCon.Data[0]);
            }
            return reg;
        }

        public static async Task<SchemeStep> LoadSchemeStepValuesAsync(int schno, SchemeStep stp)
        {
            // Example: schno 1 gives section index 4.
            int regid = 3 + schno;
            RegList reglst = regdata[Register.REGIST_SECTION[regid]];
            string vname = "step" + stp.stp.ToString();
            UInt16 addr = reglst[vname].addr;
            UInt16[] dlst = new UInt16[1];
            // A step takes three consecutive registers from the stepN address: set, then lim, then
            // chg, read one at a time. Only set is also copied into its Register. On failure this
            // returns null, but stp keeps the fields already read.
            for (int i = 0; i < 3; i++)
            {
                dlst[0] = 0;
                PackResolve.BuildModusPack(1, PackResolve._PACKTYPE.PACK_03REQU, dlst, (UInt16)(addr + i));
                int result = await PackResolve.TryGetUartSendDataAsync(3);
                if (result != 3) return null;

                if (!PackResolve.ResolveRecvModusPack()) return null;
                if (i == 0)
                {
                    Register reg = GetReginsterSet(PackResolve.SendCon.rAddr);
                    if (reg == null) return null;
                    stp.set = PackResolve.RecvCon.Data[0];
                    reg.ReadData(PackResolve.RecvCon.Data[0]);
                }
                else if (i == 1)
                    stp.lim = PackResolve.RecvCon.Data[0];
                else stp.chg = PackResolve.RecvCon.Data[0];
            }
            return stp;
        }

        public static async Task<SchemeStep> SaveSchemeStepValuesAsync(int schno , SchemeStep stp)
        {
            int regid = 3 + schno;
            RegList reglst = regdata[Register.REGIST_SECTION[regid]];
            string vname = "step" + stp.stp.ToString();
            UInt16 addr = reglst[vname].addr;
            UInt16[] dlst = new UInt16[1];

            // Each write must echo back the value sent; on a mismatch or failure, earlier writes
            // stay on the device.
            for (int i = 0; i < 3; i++)
            {
                UInt16 send =0;
                if (i == 0) send = stp.set;
                else if (i == 1) send = stp.lim;
                else send = stp.chg;
                dlst[0] = send;
                PackResolve.BuildModusPack(1, PackResolve._PACKTYPE.PACK_06PACK, dlst, (UInt16)(addr + i));
                int result = await PackResolve.TryGetUartSendDataAsync(3);
                if (result != 3) return null;
                if (!PackResolve.ResolveRecvModusPack())
                    return null;
                UInt16 recv = PackResolve.RecvCon.Data[0];
                if (send != recv) return null;
            }
            return stp;
        }

        public static async Task<DataList> LoadSettingValuesAsync(int seleidx)
        {
            DataList datalst = new DataList();
            string sname = MotorSet.SET_SECTION[seleidx];
            SetList setctn = frmset[sname];
            UInt16[] dlst = new UInt16[1];
            // dlst has length one, so each request reads one register and the value put in it is
            // not sent. Results are keyed by the register's var name.
            for (int i = 0; i < setctn.Count; i++)
            {
                dlst[0] = setctn[i].value;
                PackResolve.BuildModusPack(1, PackResolve._PACKTYPE.PACK_03REQU, dlst, setctn[i].addr);
                Register reg = await Content.GetUartReginstValuesAsync();
                if (reg != null)
                    datalst[reg.var] = reg.val;
                else return null;
            }
            return datalst;
        }

        public static async Task<bool> SaveSettingValuesAsync(int seleidx, DataList datalst)
        {
            string sname = MotorSet.SET_SECTION[seleidx];
            SetList setctn = frmset[sname];
            UInt16[] dlst = new UInt16[1];
            for (int i = 0; i < setctn.Count; i++)
            {
                // The value stored under the setting's name must convert to an unsigned 16-bit
                // number, or Convert throws.
                dlst[0] = Convert.ToUInt16(datalst[setctn[i].name]);
                PackResolve.BuildModusPack(1, PackResolve._PACKTYPE.PACK_06PACK, dlst, setctn[i].addr);
                Register reg = await Content.GetUartReginstValuesAsync();
                if (reg != null)
                {
                    reg.ReadData(PackResolve.RecvCon.Data[0]);
                }
                else return false;
            }
            return true;
        }
    }
}
