/*
 * Edits two words. In run_set, the low byte holds the pole-pair count from a 1-to-15 spinner, and
 * bits 8 and 9 map to two check boxes. ilim_set holds a 12-bit current limit typed into a text
 * box. Load unpacks both words into the controls; confirm packs them back, saves the list under
 * the constructor's setting type and refreshes the main settings grid.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace MotorAccess
{
    public class FormRun : Form
    {
        MotorSet._SET_TYPE _set_tp;

        private Button button2;
        private Button button1;
        private TextBox textBox1;
        private Label label4;
        private NumericUpDown numericUpDown1;
        private Label label2;
        private CheckBox checkBox1;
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

        public FormRun(MotorSet._SET_TYPE tp,DataList list)
        {
            _set_tp = tp;
            _datalst =list;
            
            InitializeComponent();
        }

        private void FormRun_Load(object sender, EventArgs e)
        {
            UInt16 v = Convert.ToUInt16(Datalist["run_set"]);
            UInt16 pp = (UInt16)(v&0xff);
            // Zero is shown as 4; a low byte above 15 makes the spinner assignment throw, because
            // Value must lie between Minimum and Maximum.
            if (pp == 0)
                pp = 4;
            numericUpDown1.Value = pp;

            if ((v & 0x100) != 0)
                checkBox1.Checked = true;

            if ((v & 0x200) != 0)
                checkBox2.Checked = true;

            UInt16 ilim = Convert.ToUInt16(Datalist["ilim_set"]);
            textBox1.Text = (ilim & 0x0fff).ToString();



        }

        private async Task SaveSettingAsync()
        {
            // For example, 6 pairs with only checkBox1 set gives 0x0106; other bits of the loaded
            // run_set are dropped.
            UInt16 ipp = (UInt16)(Convert.ToUInt16(numericUpDown1.Value) & 0xff);
            if (checkBox1.Checked)
                ipp |= 0x100;

            if (checkBox2.Checked)
                ipp |= 0x200;

            _datalst["run_set"] = ipp;


            // Masked to 12 bits, so 4100 is saved as 4; text outside 0 to 65535 throws before the
            // save call.
            UInt16 ilim = (UInt16)(Convert.ToUInt16(textBox1.Text) & 0x0fff);
            _datalst["ilim_set"] = ilim;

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
            this.textBox1 = new TextBox();
            this.label4 = new Label();
            this.numericUpDown1 = new NumericUpDown();
            this.label2 = new Label();
            this.checkBox1 = new CheckBox();
            this.checkBox2 = new CheckBox();
            ((ISupportInitialize)(this.numericUpDown1)).BeginInit();
            this.SuspendLayout();
            // 
            // button2
            // 
            this.button2.DialogResult = DialogResult.OK;
            this.button2.Location = new Point(232, 117);
            this.button2.Name = "button2";
            this.button2.Size = new Size(73, 23);
            this.button2.TabIndex = 137;
            this.button2.Text = "确定";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new EventHandler(this.button2_Click);
            // 
            // button1
            // 
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new Point(49, 117);
            this.button1.Name = "button1";
            this.button1.Size = new Size(73, 23);
            this.button1.TabIndex = 136;
            this.button1.Text = "关闭";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(232, 22);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new Size(98, 21);
            this.textBox1.TabIndex = 135;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(35, 26);
            this.label4.Name = "label4";
            this.label4.Size = new Size(53, 12);
            this.label4.TabIndex = 146;
            this.label4.Text = "电机对级";
            // 
            // numericUpDown1
            // 
            this.numericUpDown1.Location = new Point(93, 23);
            this.numericUpDown1.Maximum = new decimal(new int[] { 15, 0, 0, 0 });
            this.numericUpDown1.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numericUpDown1.Name = "numericUpDown1";
            this.numericUpDown1.Size = new Size(62, 21);
            this.numericUpDown1.TabIndex = 149;
            this.numericUpDown1.Value = new decimal(new int[] { 4, 0, 0, 0 });
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(173, 29);
            this.label2.Name = "label2";
            this.label2.Size = new Size(53, 12);
            this.label2.TabIndex = 134;
            this.label2.Text = "限流设置";
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Location = new Point(175, 73);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(204, 16);
            this.checkBox1.TabIndex = 153;
            this.checkBox1.Text = "低速时使用弦波（有感模式有效）";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.AutoSize = true;
            this.checkBox2.Location = new Point(37, 73);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(96, 16);
            this.checkBox2.TabIndex = 154;
            this.checkBox2.Text = "强制无感运行";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // FormRun
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(383, 174);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.numericUpDown1);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormRun";
            this.Text = "运行设置";
            this.Load += new EventHandler(this.FormRun_Load);
            ((ISupportInitialize)(this.numericUpDown1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
