using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;
using MotorAccess;

// Each job through the main window, the port and the controller stand-in, joined as Program.Main joins them.
public class JobTests
{
    static FormConsol Start()
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        FormConsol frm = new FormConsol();
        PackResolve.frmMain = frm;
        frm.Show();
        PackResolve.SerialPortClose();
        Click(frm, "button1");
        return frm;
    }

    static T Find<T>(Control parent, string name) where T : Control
    {
        return (T)parent.Controls.Find(name, true)[0];
    }

    static void Click(Control parent, string name)
    {
        Find<Button>(parent, name).PerformClick();
    }

    static void Pump(Func<bool> done, int ms = 10000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(ms);
        while (!done() && DateTime.Now < end)
        {
            Application.DoEvents();
            Thread.Sleep(1);
        }
    }

    static void WaitFor(Func<bool> done)
    {
        Pump(done);
        Assert.True(done());
    }

    static string Cell(FormConsol frm, int row, int col = 3)
    {
        return Find<DataGridView>(frm, "dataGridView1").Rows[row].Cells[col].Value.ToString();
    }

    static ListBox.ObjectCollection Log(FormConsol frm)
    {
        return Find<ListBox>(frm, "listBox1").Items;
    }

    static void Logged(FormConsol frm, string frame)
    {
        Assert.Contains(Log(frm).Cast<object>(), line => line.ToString().StartsWith(frame));
    }

    static DataList Load(int group)
    {
        Task<DataList> t = Content.LoadSettingValuesAsync(group);
        WaitFor(() => t.IsCompleted);
        return t.Result;
    }

    [Fact]
    public void PortOpensAndClosesFromTheWindow()
    {
        using (FormConsol frm = Start())
        {
            Assert.True(PackResolve.SerialOpened);
            Click(frm, "button1");
            Assert.False(PackResolve.SerialOpened);
            Assert.Equal("打开串口", Find<Button>(frm, "button1").Text);
        }
    }

    [Fact]
    public void ReadGroupFillsGridAndLogsEveryFrame()
    {
        using (FormConsol frm = Start())
        {
            MotorDevice.Words[0x10] = 0x0A01;
            MotorDevice.Words[0x11] = 300;
            Click(frm, "button2");
            WaitFor(() => Cell(frm, 0) == "2561" && Log(frm).Count == 4);
            Assert.Equal("300", Cell(frm, 1));
            Assert.Equal("start_time", Cell(frm, 1, 1));
            Assert.Equal("0x6011", Cell(frm, 1, 2));
            Logged(frm, "发送: 01 03 60 10 00 01");
            Logged(frm, "接收: 01 03 02 0A 01");
            Logged(frm, "发送: 01 03 60 11 00 01");
        }
    }

    [Fact]
    public void FormConSetPacksSourceAndFlagsIntoConFrom()
    {
        using (FormConsol frm = Start())
        {
            MotorDevice.Words[0x10] = 0x1402;
            using (FormConSet dlg = new FormConSet(MotorSet._SET_TYPE.EN_START_SET, Load(0)))
            {
                dlg.Show();
                Assert.True(Find<RadioButton>(dlg, "radioButton3").Checked);
                Assert.False(Find<CheckBox>(dlg, "checkBox1").Checked);
                Assert.True(Find<CheckBox>(dlg, "checkBox3").Checked);
                Assert.True(Find<CheckBox>(dlg, "checkBox5").Checked);
                Find<CheckBox>(dlg, "checkBox1").Checked = true;
                Find<CheckBox>(dlg, "checkBox3").Checked = false;
                Click(dlg, "button3");
                WaitFor(() => Cell(frm, 0) == "4354");
                Assert.Equal(0x1102, MotorDevice.Words[0x10]);
            }
        }
    }

    [Fact]
    public void FormRunPacksPolePairsFlagsAndCurrentLimit()
    {
        using (FormConsol frm = Start())
        {
            Find<ComboBox>(frm, "comboBox2").SelectedIndex = (int)MotorSet._SET_TYPE.EN_RUN_SET;
            MotorDevice.Words[0x12] = 0x0200;
            MotorDevice.Words[0x13] = 0x1064;
            using (FormRun dlg = new FormRun(MotorSet._SET_TYPE.EN_RUN_SET, Load(1)))
            {
                dlg.Show();
                Assert.Equal(4, Find<NumericUpDown>(dlg, "numericUpDown1").Value);
                Assert.False(Find<CheckBox>(dlg, "checkBox1").Checked);
                Assert.True(Find<CheckBox>(dlg, "checkBox2").Checked);
                Assert.Equal("100", Find<TextBox>(dlg, "textBox1").Text);
                Find<NumericUpDown>(dlg, "numericUpDown1").Value = 9;
                Find<CheckBox>(dlg, "checkBox1").Checked = true;
                Find<CheckBox>(dlg, "checkBox2").Checked = false;
                Find<TextBox>(dlg, "textBox1").Text = "4100";
                Click(dlg, "button2");
                WaitFor(() => Cell(frm, 0) == "265" && Cell(frm, 1) == "4");
                Assert.Equal(0x0109, MotorDevice.Words[0x12]);
                Assert.Equal(4, MotorDevice.Words[0x13]);
            }
        }
    }

    [Fact]
    public void FormStopPacksValueAndEnableBit()
    {
        using (FormConsol frm = Start())
        {
            Find<ComboBox>(frm, "comboBox2").SelectedIndex = (int)MotorSet._SET_TYPE.EN_STOP_SET;
            MotorDevice.Words[0x14] = 0x1064;
            MotorDevice.Words[0x15] = 0x0FFF;
            using (FormStop dlg = new FormStop(MotorSet._SET_TYPE.EN_STOP_SET, Load(2)))
            {
                dlg.Show();
                Assert.Equal("100", Find<TextBox>(dlg, "textBox1").Text);
                Assert.True(Find<CheckBox>(dlg, "checkBox1").Checked);
                Assert.Equal("4095", Find<TextBox>(dlg, "textBox2").Text);
                Assert.False(Find<CheckBox>(dlg, "checkBox2").Checked);
                Find<TextBox>(dlg, "textBox2").Text = "5000";
                Find<CheckBox>(dlg, "checkBox2").Checked = true;
                Click(dlg, "button2");
                WaitFor(() => Cell(frm, 0) == "32868" && Cell(frm, 1) == "33672");
                Assert.Equal(0x8064, MotorDevice.Words[0x14]);
                Assert.Equal(0x8388, MotorDevice.Words[0x15]);
            }
        }
    }

    [Fact]
    public void SchemeStepWrittenAndReadBack()
    {
        using (FormConsol frm = Start())
        {
            Find<ComboBox>(frm, "comboBox3").SelectedIndex = 1;
            Find<NumericUpDown>(frm, "numericUpDown1").Value = 3;
            Find<NumericUpDown>(frm, "numericUpDown2").Value = 1200;
            Find<NumericUpDown>(frm, "numericUpDown3").Value = 800;
            Find<NumericUpDown>(frm, "numericUpDown4").Value = 1;
            Click(frm, "button5");
            WaitFor(() => Log(frm).Count == 6);
            Pump(() => false, 300);
            Assert.Equal(new ushort[] { 1200, 800, 1 }, new[] { MotorDevice.Words[0x206], MotorDevice.Words[0x207], MotorDevice.Words[0x208] });

            Find<NumericUpDown>(frm, "numericUpDown2").Value = 0;
            Find<NumericUpDown>(frm, "numericUpDown3").Value = 0;
            Find<NumericUpDown>(frm, "numericUpDown4").Value = 0;
            Click(frm, "button4");
            WaitFor(() => Find<NumericUpDown>(frm, "numericUpDown4").Value == 1);
            Assert.Equal(1200, Find<NumericUpDown>(frm, "numericUpDown2").Value);
            Assert.Equal(800, Find<NumericUpDown>(frm, "numericUpDown3").Value);
        }
    }

    [Fact]
    public void TestModeSends67And6AFrames()
    {
        using (FormConsol frm = Start())
        {
            Find<CheckBox>(frm, "checkBox1").Checked = true;
            Find<ComboBox>(frm, "comboBox2").SelectedIndex = (int)MotorSet._SET_TYPE.EN_SYSTEM_SET;
            MotorDevice.Words[0x02] = 7;
            Click(frm, "button2");
            WaitFor(() => Cell(frm, 0) == "7" && Log(frm).Count == 4);
            Logged(frm, "发送: 01 67 60 02 00 01");
            Logged(frm, "接收: 01 67 02 00 07");

            Find<NumericUpDown>(frm, "numericUpDown2").Value = 55;
            Click(frm, "button5");
            WaitFor(() => Log(frm).Count == 10);
            Logged(frm, "发送: 01 6A 61 00 00 37");
            Logged(frm, "接收: 01 6A 61 00 00 37");
        }
    }

    [Fact]
    public void FramesAreBuiltAndParsedWordByWord()
    {
        using (FormConsol frm = Start())
        {
            Assert.Equal("01 06 60 10 00 05 56 0C ", PackResolve.BuildModusPack(1, PackResolve._PACKTYPE.PACK_06PACK, new ushort[] { 5 }, 0x6010));

            MotorDevice.Words[0x22] = 0x1234;
            MotorDevice.Words[0x23] = 0xABCD;
            PackResolve.BuildModusPack(1, PackResolve._PACKTYPE.PACK_03REQU, new ushort[2], 0x6022);
            Task<int> t = PackResolve.TryGetUartSendDataAsync(3);
            WaitFor(() => t.IsCompleted);
            Assert.Equal(3, t.Result);
            Assert.True(PackResolve.ResolveRecvModusPack());
            Assert.Equal(2, PackResolve.RecvCon.Count);
            Assert.Equal(0x1234, PackResolve.RecvCon.Data[0]);
            Assert.Equal(0xABCD, PackResolve.RecvCon.Data[1]);
        }
    }
}
