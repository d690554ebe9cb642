/*
 * Copies the receiver's recorded session into a file on a background thread while the window polls
 * progress. Load checks the file name, clears the shared stop flag, segment counter and end flag
 * under their mutexes, raises testreadflag and starts load_session. That thread asks the receiver
 * for the segment count with 'N'. It then sends 'R' and a 32-bit index for each position, appends
 * whatever comes back, and checks the stop flag between segments. A timer shows segments written
 * against the count every 200 ms, and errors are posted back to the window's thread.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ExtIO_Navigator
{
	// The session window: copies the session recorded in the receiver, segment by segment, to a file.
	internal class FFLOAD : Form
	{
		private const int SEGMENT_SIZE = 4096;

		private System.ComponentModel.IContainer components;
		private Label labelFile;
		private TextBox textBoxFile;
		private Button buttonLoad;
		private Button buttonStop;
		private Label labelSegments;
		private System.Windows.Forms.Timer timerProgress;
		private string file_name;

		public FFLOAD()
		{
			InitializeComponent();
			if (Module1.lang_type2 == 0)
			{
				this.Text = "Загрузка сеанса";
				this.labelFile.Text = "Файл:";
				this.buttonLoad.Text = "Загрузить";
				this.buttonStop.Text = "Стоп";
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelFile = new Label();
			this.textBoxFile = new TextBox();
			this.buttonLoad = new Button();
			this.buttonStop = new Button();
			this.labelSegments = new Label();
			this.timerProgress = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelFile
			// 
			this.labelFile.AutoSize = true;
			this.labelFile.Location = new Point(12, 15);
			this.labelFile.Name = "labelFile";
			this.labelFile.Text = "File:";
			// 
			// textBoxFile
			// 
			this.textBoxFile.Location = new Point(70, 12);
			this.textBoxFile.Name = "textBoxFile";
			this.textBoxFile.Size = new Size(250, 20);
			// 
			// buttonLoad
			// 
			this.buttonLoad.Location = new Point(12, 45);
			this.buttonLoad.Name = "buttonLoad";
			this.buttonLoad.Size = new Size(100, 25);
			this.buttonLoad.Text = "Load";
			this.buttonLoad.Click += new EventHandler(this.buttonLoad_Click);
			// 
			// buttonStop
			// 
			this.buttonStop.Location = new Point(120, 45);
			this.buttonStop.Name = "buttonStop";
			this.buttonStop.Size = new Size(100, 25);
			this.buttonStop.Text = "Stop";
			this.buttonStop.Click += new EventHandler(this.buttonStop_Click);
			// 
			// labelSegments
			// 
			this.labelSegments.AutoSize = true;
			this.labelSegments.Location = new Point(12, 80);
			this.labelSegments.Name = "labelSegments";
			this.labelSegments.Text = "0 / 0";
			// 
			// timerProgress
			// 
			this.timerProgress.Enabled = true;
			this.timerProgress.Interval = 200;
			this.timerProgress.Tick += new EventHandler(this.timerProgress_Tick);
			// 
			// FFLOAD
			// 
			this.ClientSize = new Size(334, 105);
			this.Controls.Add(this.labelFile);
			this.Controls.Add(this.textBoxFile);
			this.Controls.Add(this.buttonLoad);
			this.Controls.Add(this.buttonStop);
			this.Controls.Add(this.labelSegments);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "FFLOAD";
			this.Text = "Session load";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void timerProgress_Tick(object sender, EventArgs e)
		{
			this.labelSegments.Text = Module1.read_seg_ses() + " / " + Module1.maxwritepos;
		}

		private unsafe void buttonLoad_Click(object sender, EventArgs e)
		{
			if (this.textBoxFile.Text.Length == 0)
			{
				MessageBox.Show(Module1.lang_type2 == 0 ? "Введите имя файла" : "Enter a file name", "Navigator", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			// uint.MaxValue is the Win32 INFINITE wait. The flags are cleared before the thread
			// starts, so a stop or end left by an earlier load can't end this one at once.
			Module1.WaitForSingleObject(Module1.hMutex_ioses, uint.MaxValue);
			Module1.stop_iose = 0;
			Module1.writeposold = 0;
			Module1.ReleaseMutex(Module1.hMutex_ioses);
			Module1.WaitForSingleObject(Module1.hMutex_IOdata, uint.MaxValue);
			Module1.endwrite_seg = 0;
			Module1.ReleaseMutex(Module1.hMutex_IOdata);
			Module1.testreadflag = 1;
			// The thread works from this copy, not from the TextBox, which belongs to the window's
			// thread.
			this.file_name = this.textBoxFile.Text;
			Thread thread = new Thread(new ThreadStart(this.load_session));
			thread.IsBackground = true;
			thread.Start();
		}

		private void buttonStop_Click(object sender, EventArgs e)
		{
			Module1.stop_ses();
		}

		// The load's own thread: asks the segment count, then reads each segment and appends it to the file.
		private unsafe void load_session()
		{
			byte* cmd = stackalloc byte[5];
			byte[] segment = new byte[SEGMENT_SIZE];
			uint count = 0;
			bool failed = false;
			bool stop = false;
			string file_error = null;

			cmd[0] = (byte)'N';
			// A reply of any length but 4 counts as failure, and then no file is created.
			if (Module1.USBBULK_WriteRead(cmd, 1, &count, 4) != 4)
			{
				failed = true;
			}
			else
			{
				Module1.maxwritepos = count;
				try
				{
					using (FileStream file = new FileStream(this.file_name, FileMode.Create))
					{
						for (uint pos = 0; pos < count; pos++)
						{
							Module1.WaitForSingleObject(Module1.hMutex_ioses, uint.MaxValue);
							stop = Module1.stop_iose != 0;
							Module1.ReleaseMutex(Module1.hMutex_ioses);
							if (stop)
							{
								break;
							}
							cmd[0] = (byte)'R';
							// The position goes out in little-endian order: 0x00012345 is sent as
							// 0x45, 0x23, 0x01, 0x00.
							cmd[1] = (byte)pos;
							cmd[2] = (byte)(pos >> 8);
							cmd[3] = (byte)(pos >> 16);
							cmd[4] = (byte)(pos >> 24);
							int size;
							fixed (byte* p = segment)
							{
								size = Module1.USBBULK_WriteRead(cmd, 5, p, SEGMENT_SIZE);
							}
							if (size <= 0)
							{
								failed = true;
								break;
							}
							// Only the bytes returned are written, so a short last segment is kept
							// as is: 3 × 4096 + 1000 bytes arrive as four segments, the last of
							// 1000.
							file.Write(segment, 0, size);
							Module1.WaitForSingleObject(Module1.hMutex_ioses, uint.MaxValue);
							Module1.writeposold = pos + 1;
							Module1.ReleaseMutex(Module1.hMutex_ioses);
						}
					}
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
				{
					failed = true;
					file_error = ex.Message;
				}
			}
			// A stop or a failure leaves endwrite_seg at 0, so it marks only a finished load;
			// testreadflag is cleared in every case.
			if (!failed && !stop)
			{
				Module1.WaitForSingleObject(Module1.hMutex_IOdata, uint.MaxValue);
				Module1.endwrite_seg = 1;
				Module1.ReleaseMutex(Module1.hMutex_IOdata);
			}
			Module1.testreadflag = 0;
			// Once the window is closed its handle is gone and the error is dropped. Otherwise it
			// is shown on the window's thread: the file's own message if there is one, else the
			// receiver error.
			if (failed && this.IsHandleCreated)
			{
				this.BeginInvoke(new MethodInvoker(delegate
				{
					if (file_error != null)
					{
						MessageBox.Show(file_error, "Navigator", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
					}
					else
					{
						Module1.ioerr2(Module1.lang_type2);
					}
				}));
			}
		}
	}
}
