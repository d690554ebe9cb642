using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// What the tests share: a receiver (its recorded memory in a file) plugged in or not, and the windows' message boxes.
internal static class Receiver
{
	// Plugs in a receiver whose memory holds `size` random bytes; returns its file.
	internal static string PlugIn(int size)
	{
		string path = Path.GetTempFileName();
		byte[] memory = new byte[size];
		// Seeded with the size, so the same size always gives the same bytes.
		new Random(size).NextBytes(memory);
		File.WriteAllBytes(path, memory);
		Environment.SetEnvironmentVariable("NAVIGATOR_DEVICE", path);
		// usb_open is called again so the new NAVIGATOR_DEVICE takes effect before the test goes
		// on.
		Xunit.Assert.Equal(0, Module1.usb_open());
		return path;
	}

	internal static void Unplug()
	{
		Environment.SetEnvironmentVariable("NAVIGATOR_DEVICE", null);
		Xunit.Assert.Equal(1, Module1.usb_open());
	}

	// Runs the action and waits for `count` message boxes: each one shown is closed, and its text returned.
	internal static List<string> MessageBoxes(int count, Action action)
	{
		List<string> texts = new List<string>();
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			// ToList first, since closing a box changes OpenForms while it is being walked.
			foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
			{
				texts.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
				box.Close();
			}
		};
		timer.Start();
		try
		{
			action();
			RunUntil(() => texts.Count >= count);
		}
		finally
		{
			timer.Dispose();
		}
		return texts;
	}

	// Lets the windows run until done() holds (at most ten seconds).
	internal static void RunUntil(Func<bool> done)
	{
		// 1000 rounds of 10 ms. On timeout it returns quietly, so callers must assert afterwards.
		for (int i = 0; i < 1000 && !done(); i++)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	internal static void Click(Form form, string button)
	{
		((Button)form.Controls[button]).PerformClick();
	}
}
