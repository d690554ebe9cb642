using System;
using System.Windows.Forms;

// Does the host program's part: starts the module, opens the receiver, then both windows until they are closed.
// Its argument is the language: 0 Russian (the default), 1 English.
internal static class Program
{
	[STAThread]
	private static unsafe int Main(string[] args)
	{
		int lang = args.Length > 0 ? int.Parse(args[0]) : 0;

		if (Module1.main(0, null, null) != 0)
		{
			return 1;
		}
		if (Module1.usb_open() != 0)
		{
			Module1.ioerr(lang);
			return 1;
		}
		if (Module1.test_io() != 0)
		{
			Module1.ioerr2(lang);
		}
		sbyte* date = stackalloc sbyte[64];
		Module1.date_drv_sent(date, 64);
		Console.WriteLine("driver version {0}, compiled {1}", Module1.ver_drv_sent(), new string(date));

		Module1.Edit_settings(lang);
		Module1.loadses(lang);
		string shown = null;
		Timer timer = new Timer();
		timer.Interval = 100;
		timer.Tick += delegate
		{
			string state = string.Format("segments written {0}, loading {1}, session complete {2}", Module1.read_seg_ses(), Module1.read_flag(), Module1.segwaitend());
			if (state != shown)
			{
				Console.WriteLine(state);
				shown = state;
			}
			if (Application.OpenForms.Count == 0)
			{
				Application.ExitThread();
			}
		};
		timer.Start();
		Application.Run();
		return 0;
	}
}
