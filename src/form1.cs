/*
 * Shows and sets the receiver's clock, which travels as six BCD bytes in the order year, month,
 * day, hour, minute, second. On load the window sends 'C' and shows the reply day first. Set sends
 * 'S' with the computer's local time and, if the receiver answers 0, reads the clock back so the
 * label shows what the receiver now holds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ExtIO_Navigator
{
	// The settings window: the receiver's clock, kept in BCD.
	internal class form1 : Form
	{
		private Label labelClock;
		private Label labelTime;
		private Button buttonSet;

		public form1()
		{
			InitializeComponent();
			if (Module1.lang_type == 0)
			{
				this.Text = "Настройки";
				this.labelClock.Text = "Часы приёмника:";
				this.buttonSet.Text = "Установить время компьютера";
			}
		}

		private void InitializeComponent()
		{
			this.labelClock = new Label();
			this.labelTime = new Label();
			this.buttonSet = new Button();
			this.SuspendLayout();
			// 
			// labelClock
			// 
			this.labelClock.AutoSize = true;
			this.labelClock.Location = new Point(12, 15);
			this.labelClock.Name = "labelClock";
			this.labelClock.Text = "Receiver clock:";
			// 
			// labelTime
			// 
			this.labelTime.AutoSize = true;
			this.labelTime.Location = new Point(150, 15);
			this.labelTime.Name = "labelTime";
			this.labelTime.Text = "";
			// 
			// buttonSet
			// 
			this.buttonSet.Location = new Point(12, 45);
			this.buttonSet.Name = "buttonSet";
			this.buttonSet.Size = new Size(260, 25);
			this.buttonSet.Text = "Set from the computer's clock";
			this.buttonSet.Click += new EventHandler(this.buttonSet_Click);
			// 
			// form1
			// 
			this.ClientSize = new Size(284, 82);
			this.Controls.Add(this.labelClock);
			this.Controls.Add(this.labelTime);
			this.Controls.Add(this.buttonSet);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "form1";
			this.Text = "Settings";
			this.Load += new EventHandler(this.form1_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void form1_Load(object sender, EventArgs e)
		{
			read_clock();
		}

		private unsafe void read_clock()
		{
			byte cmd = (byte)'C';
			byte* t = stackalloc byte[6];

			if (Module1.USBBULK_WriteRead(&cmd, 1, t, 6) != 6)
			{
				Module1.ioerr(Module1.lang_type);
				return;
			}
			this.labelTime.Text = string.Format("{0:00}.{1:00}.{2:00} {3:00}:{4:00}:{5:00}", Module1.BCDBIN(t[2]), Module1.BCDBIN(t[1]), Module1.BCDBIN(t[0]), Module1.BCDBIN(t[3]), Module1.BCDBIN(t[4]), Module1.BCDBIN(t[5]));
		}

		private unsafe void buttonSet_Click(object sender, EventArgs e)
		{
			_SYSTEMTIME st;
			byte* cmd = stackalloc byte[7];
			byte answer = 1;

			Module1.GetLocalTime(&st);
			cmd[0] = (byte)'S';
			// Only two digits fit a BCD byte: hour 14 is sent as 0x14.
			cmd[1] = Module1.BINBCD((byte)(st.wYear % 100));
			cmd[2] = Module1.BINBCD((byte)st.wMonth);
			cmd[3] = Module1.BINBCD((byte)st.wDay);
			cmd[4] = Module1.BINBCD((byte)st.wHour);
			cmd[5] = Module1.BINBCD((byte)st.wMinute);
			cmd[6] = Module1.BINBCD((byte)st.wSecond);
			// A short reply or any nonzero answer byte counts as failure.
			if (Module1.USBBULK_WriteRead(cmd, 7, &answer, 1) != 1 || answer != 0)
			{
				Module1.ioerr(Module1.lang_type);
				return;
			}
			read_clock();
		}
	}
}
