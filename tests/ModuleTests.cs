/*
 * Checks the module's plain functions without any window: BCD conversion, the start-up call, the
 * receiver check and the driver's version and date.
 */
using System;
using System.Globalization;
using Xunit;

// The module's plain functions: start-up, BCD, the receiver over USB and the driver.
public class ModuleTests
{
	[Fact]
	public void BcdRoundTripsEveryTwoDigitValueAndRefusesLarger()
	{
		for (int i = 0; i <= 99; i++)
		{
			// Each decimal digit takes a nibble: 47 becomes 0x47, that is 71.
			Assert.Equal((i / 10) << 4 | i % 10, Module1.BINBCD((byte)i));
			Assert.Equal(i, Module1.BCDBIN(Module1.BINBCD((byte)i)));
		}
		Assert.Equal(0, Module1.BINBCD(100));
		Assert.Equal(0, Module1.BINBCD(255));
	}

	[Fact]
	public unsafe void MainStartsMfc()
	{
		Assert.Equal(0, Module1.main(0, null, null));
	}

	[Fact]
	public void UsbOpenAndTestIoNeedAReceiver()
	{
		Receiver.Unplug();
		Assert.Equal(1, Module1.test_io());
		Receiver.PlugIn(4096);
		Assert.Equal(0, Module1.test_io());
	}

	[Fact]
	public unsafe void DriverGivesItsVersionAndCompileDate()
	{
		sbyte* buf = stackalloc sbyte[32];
		Module1.date_drv_sent(buf, 32);
		// Double spaces are collapsed so that a day padded with a space still parses as MMM d
		// yyyy.
		string date = new string(buf).Replace("  ", " ");
		DateTime.ParseExact(date, "MMM d yyyy", CultureInfo.InvariantCulture);
		Assert.NotEqual(0u, Module1.ver_drv_sent());
	}
}
