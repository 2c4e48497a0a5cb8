/*
 * Edits the con_from word of a settings list. Its low two bits hold a control-source code picked
 * by radio buttons, and bits 8 to 12 map one each to five check boxes. Load splits the word into
 * the code and the check states. Confirm recombines them, writes the word back into the list,
 * saves it under the constructor's setting type and then refreshes the main settings grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace MotorAccess
{ 
    public class FormConSet : Form
    {
        MotorSet._SET_TYPE _set_tp;

        private CheckBox checkBox2;
        private CheckBox checkBox3;
        private Button button3;
        private Button button4;
        private CheckBox checkBox1;
        private CheckBox checkBox4;
        private RadioButton radioButton3;
        private RadioButton radioButton2;
        private RadioButton radioButton1;
        private CheckBox checkBox5;

        public DataList Datalist {
            get {
                return _datalst;
            }
        }

        DataList _datalst = null;
        /// <summary>
        /// Source code 0 to 2, set on load and by the radio handler, and used as the low byte of
        /// the saved word.
        /// </summary>
        byte _consrc = 0;

        private IContainer components = null;
      
        public FormConSet(MotorSet._SET_TYPE tp,DataList list)
        {
           
            _set_tp = tp;
            _datalst = list;
            InitializeComponent();
        }

        private void button4_Click(object sender, EventArgs e)
        {

        }

        private async Task SaveSettingAsync()
        {
            // For example, source 1 with checkBox2 and checkBox4 set gives 0x0001 | 0x200 | 0x800
            // = 0x0A01; bits of the loaded word outside these fields are not carried over.
            ushort conset = _consrc;
            if (checkBox1.Checked)
                conset |= 0x100;
            if (checkBox2.Checked)
                conset |= 0x200;
            if (checkBox3.Checked)
                conset |= 0x400;
            if (checkBox4.Checked)
                conset |= 0x800;
            if (checkBox5.Checked)
                conset |= 0x1000;
            _datalst["con_from"] = conset;
            
            await Content.SaveSettingValuesAsync((int)_set_tp, _datalst);
            
            PackResolve.frmMain.ReFreshSetGridView();
        }

        private async void button3_Click(object sender, EventArgs e)
        {
            // The check boxes are read before the save's first await, so their states are taken
            // before the OK result closes the dialog.
            try { await SaveSettingAsync(); }
            catch (Exception ex)
            {
                DialogResult = DialogResult.None;
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK);
            }
        }

        private void FormConSet_Load(object sender, EventArgs e)
        {
            UInt16 v = Convert.ToUInt16(_datalst["con_from"]);
            // A value of 3 also takes the last branch; for example, a loaded 0x0102 selects
            // radioButton3 and checks only checkBox1.
            _consrc = (byte)(v & 0x03);
            if (_consrc == 0)
                radioButton1.Checked = true;
            else if (_consrc == 1)
                radioButton2.Checked = true;
            else
                radioButton3.Checked = true;

            if ((v & 0x100) == 0)
               checkBox1.Checked = false;
            else
               checkBox1.Checked = true;


            if ((v & 0x200) == 0)
                checkBox2.Checked = false;
            else
                checkBox2.Checked = true;


            if ((v & 0x400) == 0)
                checkBox3.Checked = false;
            else
                checkBox3.Checked = true;


            if ((v & 0x800) == 0)
                checkBox4.Checked = false;
            else
                checkBox4.Checked = true;


            if ((v & 0x1000) == 0)
                checkBox5.Checked = false;
            else
                checkBox5.Checked = true;


        }

        private void radioButton1_CheckedChanged(object sender, EventArgs e)
        {
            if (sender is RadioButton)
            {
                // Tags hold "0", "1" and "2"; setting Checked during load also runs this handler.
                _consrc =Convert.ToByte(((RadioButton)sender).Tag);
               
            }

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.checkBox2 = new CheckBox();
            this.checkBox3 = new CheckBox();
            this.button3 = new Button();
            this.button4 = new Button();
            this.checkBox1 = new CheckBox();
            this.checkBox4 = new CheckBox();
            this.radioButton3 = new RadioButton();
            this.radioButton2 = new RadioButton();
            this.radioButton1 = new RadioButton();
            this.checkBox5 = new CheckBox();
            this.SuspendLayout();
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(210, 29);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(120, 16);
            this.checkBox2.TabIndex = 140;
            this.checkBox2.Text = "使用设置启动时间";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox3
            // 
            this.checkBox3.AutoSize = true;
            this.checkBox3.Location = new Point(210, 71);
            this.checkBox3.Name = "checkBox3";
            this.checkBox3.Size = new Size(120, 16);
            this.checkBox3.TabIndex = 141;
            this.checkBox3.Text = "使用设置电流限制";
            this.checkBox3.UseVisualStyleBackColor = true;
            // 
            // button3
            // 
            this.button3.DialogResult = DialogResult.OK;
            this.button3.Location = new Point(227, 168);
            this.button3.Name = "button3";
            this.button3.Size = new Size(73, 23);
            this.button3.TabIndex = 143;
            this.button3.Text = "确定";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new EventHandler(this.button3_Click);
            // 
            // button4
            // 
            this.button4.DialogResult = DialogResult.Cancel;
            this.button4.Location = new Point(65, 168);
            this.button4.Name = "button4";
            this.button4.Size = new Size(73, 23);
            this.button4.TabIndex = 142;
            this.button4.Text = "关闭";
            this.button4.UseVisualStyleBackColor = true;
            this.button4.Click += new EventHandler(this.button4_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(29, 45);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(132, 16);
            this.checkBox1.TabIndex = 144;
            this.checkBox1.Text = "IO速度口转方案模式";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox4
            // 
            this.checkBox4.AutoSize = true;
            this.checkBox4.Location = new Point(210, 112);
            this.checkBox4.Name = "checkBox4";
            this.checkBox4.Size = new Size(132, 16);
            this.checkBox4.TabIndex = 145;
            this.checkBox4.Text = "上电时检测电机连接";
            this.checkBox4.UseVisualStyleBackColor = true;
            // 
            // radioButton3
            // 
            this.radioButton3.AutoSize = true;
            this.radioButton3.CheckAlign = ContentAlignment.TopLeft;
            this.radioButton3.Location = new Point(188, 146);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new Size(47, 16);
            this.radioButton3.TabIndex = 139;
            this.radioButton3.Tag = "2";
            this.radioButton3.Text = "数控";
            this.radioButton3.UseVisualStyleBackColor = true;
            this.radioButton3.Visible = false;
            this.radioButton3.CheckedChanged += new EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new Point(135, 146);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new Size(47, 16);
            this.radioButton2.TabIndex = 138;
            this.radioButton2.Tag = "1";
            this.radioButton2.Text = "线控";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.Visible = false;
            this.radioButton2.CheckedChanged += new EventHandler(this.radioButton1_CheckedChanged);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new Point(82, 146);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new Size(47, 16);
            this.radioButton1.TabIndex = 137;
            this.radioButton1.TabStop = true;
            this.radioButton1.Tag = "0";
            this.radioButton1.Text = "面板";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Visible = false;
            this.radioButton1.CheckedChanged += new EventHandler(this.radioButton1_CheckedChanged);
            // 
            // checkBox5
            // 
            this.checkBox5.AutoSize = true;
            this.checkBox5.Location = new Point(42, 97);
            this.checkBox5.Name = "checkBox5";
            this.checkBox5.Size = new Size(108, 16);
            this.checkBox5.TabIndex = 147;
            this.checkBox5.Text = "方案控制PG输出";
            this.checkBox5.UseVisualStyleBackColor = true;
            // 
            // FormConSet
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(387, 224);
            this.Controls.Add(this.checkBox5);
            this.Controls.Add(this.checkBox4);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button4);
            this.Controls.Add(this.checkBox3);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.radioButton3);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormConSet";
            this.Text = "控制参数";
            this.Load += new EventHandler(this.FormConSet_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
