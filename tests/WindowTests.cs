/*
 * Drives the two windows as the host does, against the receiver simulated by Receiver, and checks
 * what reaches the receiver, the file and the module's flags. Each test opens its window through
 * the module's opener, clicks buttons and lets the message loop run until a condition holds.
 * Message boxes are caught and closed by Receiver.MessageBoxes. Dispose closes every open form, so
 * the next test starts with none.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

// The two windows, opened as the host opens them: Edit_settings (the receiver's clock) and loadses (the session).
public class WindowTests : IDisposable
{
	public void Dispose()
	{
		foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
		{
			form.Close();
		}
	}

	/// <summary>
	/// The opener must return 0, and the newest open form of type T is taken as the one it just
	/// created.
	/// </summary>
	private static T Open<T>(Func<int, int> opener, int lang) where T : Form
	{
		Assert.Equal(0, opener(lang));
		return Application.OpenForms.OfType<T>().Last();
	}

	[Fact]
	public unsafe void SettingsSetsTheReceiverClockFromTheComputer()
	{
		Receiver.PlugIn(4096);
		ExtIO_Navigator.form1 form = Open<ExtIO_Navigator.form1>(Module1.Edit_settings, 1);
		Assert.Equal("Settings", form.Text);
		Receiver.Click(form, "buttonSet");
		DateTime now = DateTime.Now;

		byte cmd = (byte)'C';
		byte* t = stackalloc byte[6];
		Assert.Equal(6, Module1.USBBULK_WriteRead(&cmd, 1, t, 6));
		// Rebuilding the time with t[0] as the year confirms the byte order year, month, day,
		// hour, minute, second.
		DateTime clock = new DateTime(2000 + Module1.BCDBIN(t[0]), Module1.BCDBIN(t[1]), Module1.BCDBIN(t[2]), Module1.BCDBIN(t[3]), Module1.BCDBIN(t[4]), Module1.BCDBIN(t[5]));
		// A minute's slack covers the time between the click and DateTime.Now.
		Assert.True(Math.Abs((now - clock).TotalMinutes) < 1);
		Assert.Equal(clock.ToString("dd.MM.yy HH:mm:ss"), form.Controls["labelTime"].Text);

		Assert.Equal("Настройки", Open<ExtIO_Navigator.form1>(Module1.Edit_settings, 0).Text);
	}

	[Fact]
	public void SettingsWithoutReceiverSaysDeviceNotReady()
	{
		Receiver.Unplug();
		// Two boxes appear: one from the clock read on Load and one from Set.
		Assert.Equal(new[] { "Device busy", "Device busy" }, Receiver.MessageBoxes(2, delegate
		{
			ExtIO_Navigator.form1 form = Open<ExtIO_Navigator.form1>(Module1.Edit_settings, 1);
			Receiver.Click(form, "buttonSet");
		}));
	}

	private static ExtIO_Navigator.FFLOAD OpenSession(string file)
	{
		ExtIO_Navigator.FFLOAD form = Open<ExtIO_Navigator.FFLOAD>(Module1.loadses, 1);
		form.Controls["textBoxFile"].Text = file;
		return form;
	}

	[Fact]
	public void SessionLoadsIntoTheFile()
	{
		// 3 × 4096 + 1000 bytes make four segments, the last of 1000 bytes.
		string device = Receiver.PlugIn(3 * 4096 + 1000);
		string file = Path.GetTempFileName();
		ExtIO_Navigator.FFLOAD form = OpenSession(file);
		Receiver.Click(form, "buttonLoad");
		Receiver.RunUntil(() => form.Controls["labelSegments"].Text == "4 / 4");

		Assert.Equal("4 / 4", form.Controls["labelSegments"].Text);
		Assert.Equal(File.ReadAllBytes(device), File.ReadAllBytes(file));
		Assert.Equal(4, Module1.read_seg_ses());
		Assert.Equal(1, Module1.segwaitend());
		Assert.Equal(0, Module1.read_flag());
	}

	[Fact]
	public unsafe void SessionStopEndsTheLoadEarly()
	{
		Receiver.PlugIn(3 * 4096);
		ExtIO_Navigator.FFLOAD form = OpenSession(Path.GetTempFileName());
		// Holding the session mutex keeps the load from its first segment until Stop is asked.
		Module1.WaitForSingleObject(Module1.hMutex_ioses, uint.MaxValue);
		// The Load handler takes the same mutex, but a Win32 mutex can be taken again by the
		// thread that owns it, so only the load thread blocks.
		Receiver.Click(form, "buttonLoad");
		Assert.Equal(1, Module1.read_flag());
		Receiver.Click(form, "buttonStop");
		Module1.ReleaseMutex(Module1.hMutex_ioses);
		Receiver.RunUntil(() => Module1.read_flag() == 0);

		Assert.Equal(0, Module1.read_flag());
		// The stop is seen before the first segment, so nothing is counted and the end flag stays
		// 0.
		Assert.Equal(0, Module1.read_seg_ses());
		Assert.Equal(0, Module1.segwaitend());
	}

	[Fact]
	public unsafe void SessionErrorsAreShownAndEndTheLoad()
	{
		Receiver.Unplug();
		ExtIO_Navigator.FFLOAD form = OpenSession("");
		// An empty name is refused before testreadflag is raised.
		Assert.Equal(new[] { "Enter a file name" }, Receiver.MessageBoxes(1, () => Receiver.Click(form, "buttonLoad")));
		Assert.Equal(0, Module1.read_flag());

		form.Controls["textBoxFile"].Text = Path.GetTempFileName();
		Assert.Equal(new[] { "Нарушено исполнение команд" }, Receiver.MessageBoxes(1, () => Receiver.Click(form, "buttonLoad")));
		Assert.Equal(0, Module1.read_flag());
		Assert.Equal(0, Module1.segwaitend());

		// A file that can't be made is shown, and the load ends.
		Receiver.PlugIn(4096);
		string file = Path.Combine(Path.GetTempPath(), "no such folder", "session.bin");
		form.Controls["textBoxFile"].Text = file;
		// The missing folder makes FileStream throw an IOException whose message names the path.
		Assert.Contains(file, Assert.Single(Receiver.MessageBoxes(1, () => Receiver.Click(form, "buttonLoad"))));
		Assert.Equal(0, Module1.read_flag());
		Assert.Equal(0, Module1.segwaitend());

		// The receiver unplugged after the window is closed ends the load without the window.
		Receiver.PlugIn(2 * 4096);
		form.Controls["textBoxFile"].Text = Path.GetTempFileName();
		// The held mutex stops the load after the count is read (maxwritepos 2) and before the
		// first segment. The segment read then fails with no window left to show the error.
		Module1.WaitForSingleObject(Module1.hMutex_ioses, uint.MaxValue);
		Receiver.Click(form, "buttonLoad");
		Receiver.RunUntil(() => Module1.maxwritepos == 2);
		form.Close();
		Receiver.Unplug();
		Module1.ReleaseMutex(Module1.hMutex_ioses);
		Receiver.RunUntil(() => Module1.read_flag() == 0);
		Assert.Equal(0, Module1.read_flag());
		Assert.Equal(0, Module1.segwaitend());
	}
}
