/*
 * Edits two words, brake_set and pull_set, each split into a 12-bit value in a text box and an
 * enable flag in a check box. Load treats any set bit in the top four as enabled. Confirm writes
 * the flag as bit 15 only, saves the list under the constructor's setting type, and refreshes the
 * main settings grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace MotorAccess
{
    public class FormStop : Form
    {
        MotorSet._SET_TYPE _set_tp;

        private Button button2;
        private Button button1;
        private TextBox textBox2;
        private CheckBox checkBox1;
        private TextBox textBox1;
        private CheckBox checkBox2;

        public DataList Datalist
        {
            get
            {
                return _datalst;
            }
        }

        DataList _datalst = null;

        private IContainer components = null;

        public FormStop(MotorSet._SET_TYPE tp, DataList list)
        {
            _set_tp = tp;
            _datalst = list;
            InitializeComponent();
        }

        private void FormStop_Load(object sender, EventArgs e)
        {
            UInt16 v = Convert.ToUInt16(Datalist["brake_set"]);
            // For example, 0x8064 shows 100 with checkBox1 checked, and 0x1064 also counts as
            // enabled.
            textBox1.Text = (v & 0x0fff).ToString();
            if ((v >> 12) > 0)
                checkBox1.Checked = true;

            UInt16 s = Convert.ToUInt16(Datalist["pull_set"]);
            if ((s >> 12) > 0)
                checkBox2.Checked = true;
            textBox2.Text = (s & 0x0fff).ToString();
        }


        private async Task SaveSettingAsync()
        {
            // The text is parsed as a 16-bit number and then masked, so 5000 (0x1388) is stored as
            // 0x388 = 904; text that is not a number from 0 to 65535 throws before anything is
            // written.
            UInt16 brake_set = (UInt16)(Convert.ToUInt16(textBox1.Text) & 0x0fff);
            if (checkBox1.Checked)
                _datalst["brake_set"] = (UInt16)(0x8000 | brake_set);
            else
                _datalst["brake_set"] = brake_set;


            UInt16 pull_set = (UInt16)(Convert.ToUInt16(textBox2.Text) & 0x0fff);
            if (checkBox2.Checked)
                _datalst["pull_set"] = (UInt16)(0x8000 | pull_set);
            else
                _datalst["pull_set"] = pull_set;
            

            // Awaited so the grid refresh shows the saved values.
            await Content.SaveSettingValuesAsync((int)_set_tp, _datalst);

            PackResolve.frmMain.ReFreshSetGridView();
        }
        private async void button2_Click(object sender, EventArgs e)
        {
            try { await SaveSettingAsync(); }
            catch (Exception ex)
            {
                DialogResult = DialogResult.None;
                MessageBox.Show(ex.Message, "提示", MessageBoxButtons.OK);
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
            this.button2 = new Button();
            this.button1 = new Button();
            this.textBox2 = new TextBox();
            this.checkBox1 = new CheckBox();
            this.textBox1 = new TextBox();
            this.checkBox2 = new CheckBox();
            this.SuspendLayout();
            // 
            // button2
            // 
            this.button2.DialogResult = DialogResult.OK;
            this.button2.Location = new Point(260, 156);
            this.button2.Name = "button2";
            this.button2.Size = new Size(73, 23);
            this.button2.TabIndex = 150;
            this.button2.Text = "确定";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new Point(40, 156);
            this.button1.Name = "button1";
            this.button1.Size = new Size(73, 23);
            this.button1.TabIndex = 149;
            this.button1.Text = "关闭";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // textBox2
            // 
            this.textBox2.Location = new Point(166, 88);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new Size(102, 21);
            this.textBox2.TabIndex = 154;
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(88, 51);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(72, 16);
            this.checkBox1.TabIndex = 153;
            this.checkBox1.Text = "刹车制动";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(166, 46);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(102, 21);
            this.textBox1.TabIndex = 152;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(88, 93);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(72, 16);
            this.checkBox2.TabIndex = 155;
            this.checkBox2.Text = "低转逆推";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // FormStop
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(381, 220);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormStop";
            this.Text = "制动设置";
            this.Load += new EventHandler(this.FormStop_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
