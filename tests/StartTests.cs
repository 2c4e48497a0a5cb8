/*
 * Checks the shipped INI-driven register map, the table CRC-16 routine and the INI reader against
 * fixed expectations, with tests run one at a time.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using MotorAccess;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    [Fact]
    public void ShippedIniMapsEveryGroupToItsRegisters()
    {
        // Each set's position in SET_SECTION must equal its SetType enum value.
        for (int i = 0; i < MotorSet.SET_SECTION.Length; i++)
        {
            SetList set = Content.frmset[MotorSet.SET_SECTION[i]];
            Assert.Equal((MotorSet._SET_TYPE)i, set.SetType);
            Assert.True(set.Count > 0, set.SetName);
            int sec = Array.IndexOf(Register.REGIST_SECTION, set.RegSection);
            Assert.InRange(sec, 0, 3);
            for (int v = 0; v < set.Count; v++)
            {
                // Section index picks a 16-address block: section 1 allows only 0x6010 to 0x601F.
                Assert.Equal(0x6000 + 0x10 * sec, set[v].addr & 0xFFF0);
                Assert.Equal(set[v].name, Content.GetReginsterSet(set[v].addr).var);
            }
        }
        Assert.Equal(0x6010, Content.GetReginsterSet(Register._REGISTER_TYPE.EN_REGISTER_SETTING, "con_from").addr);
        Register step = Content.GetReginsterSet(Register._REGISTER_TYPE.EN_REGISTER_SCHEME2, "step3");
        Assert.Equal(0x6206, step.addr);
        // Lookup by address returns the same instance as lookup by name.
        Assert.Same(step, Content.GetReginsterSet((ushort)0x6206));
    }

    [Fact]
    public void RegisterAddressMapRejectsWhatNoSectionHolds()
    {
        Assert.Null(Content.GetReginsterSet((ushort)0x7010));
        Assert.Null(Content.GetReginsterSet((ushort)0x6040));
        Assert.Null(Content.GetReginsterSet((ushort)0x6400));
        Assert.Null(Content.GetReginsterSet((ushort)0x6207));
        // 0x601F falls inside a section's block but holds no register.
        Assert.Null(Content.GetReginsterSet((ushort)0x601F));
        // The string is read as a decimal address: 24595 is 0x6013.
        Assert.Equal("ilim_set", Content.GetReginsterSet("24595").var);
    }

    [Fact]
    public void Crc16OfKnownModbusFrame()
    {
        byte[] frame = { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD };
        // The result equals the frame's last two bytes read low byte first.
        Assert.Equal(0xCDC5, CRC16CHECK.table_crc16(frame, 6));
        // Only the first six bytes count, so the trailing 0x55 is ignored.
        Assert.Equal(0x0A84, CRC16CHECK.table_crc16(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x55 }, 6));
    }

    [Fact]
    public void IniReaderRules()
    {
        string file = Path.GetTempFileName();
        // Section names match trimmed and case-blind, keys are trimmed, the value keeps its inner
        // '=', ';' lines are skipped and the first 'key' wins.
        File.WriteAllText(file, "[other]\nkey=elsewhere\n\n[ Main ]\n  Key = a=b \n;note=x\nname=电机\nkey=second\n", Encoding.UTF8);
        try
        {
            Assert.Equal("a=b", IniConfigHelper.ReadIniData("main", "KEY", "", file));
            Assert.Equal("电机", IniConfigHelper.ReadIniData("main", "name", "", file, Encoding.UTF8));
            Assert.Equal("none", IniConfigHelper.ReadIniData("main", "note", "none", file));
            Assert.Equal("none", IniConfigHelper.ReadIniData("other", "name", "none", file));
            Assert.Equal("none", IniConfigHelper.ReadIniData("missing", "key", "none", file));
            // A missing file yields the default.
            Assert.Equal("none", IniConfigHelper.ReadIniData("main", "key", "none", file + ".gone"));
        }
        finally
        {
            File.Delete(file);
        }
    }
}
