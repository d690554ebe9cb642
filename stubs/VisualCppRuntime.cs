// Stand-in for the Visual C++ runtime compiled into the original mixed C++/CLI DLL: the C++/CLI start-up
// (CrtImplementationDetails, msvcm80), the C++ library's types (std, msvcp80), ATL, MFC and the Win32 structures
// that ExtIO_Navigator.cs names. The types are plain structures; the members of Module1 have the plainest bodies.
// Nothing that the host calls runs through them, except _SYSTEMTIME, filled by GetLocalTime.

using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

namespace CrtImplementationDetails
{
	internal static class Progress
	{
		internal enum State
		{
			Unset,
			Started,
			Completed
		}
	}

	internal struct ObjectHandle { }
	internal struct LanguageSupport { }
	internal struct MessageHandle { }
	internal class ThisModule { }
}

namespace std
{
	internal struct ios_base { }
	internal struct stream_state { }
	internal struct string_buffer { }
	internal struct char_box { }
	internal struct stream_buf { }
	internal struct locale_facet { }
	internal struct locale_info { }
	internal struct error_code { }
	internal struct _Lockit { }
	internal struct exception { }
	internal struct logic_error { }
	internal struct runtime_error { }
}

namespace ATL
{
	internal struct CTrace { }
	internal struct CTraceFileAndLineInfo { }
	internal struct CTraceCategory { }
	internal struct CComBSTR { }
	internal struct CComVariant { }
	internal struct CW2AEX { }
	internal struct CW2AConverter { }

	namespace _ATL_SAFE_ALLOCA_IMPL
	{
		internal struct SafeAllocBufferManager
		{
			internal struct CAtlSafeAllocBufferNode { }
		}
	}
}

internal struct HINSTANCE__ { }
internal struct _SECURITY_ATTRIBUTES { }
internal struct tagVARIANT { }
internal struct CWinApp { }
internal struct _EXCEPTION_POINTERS { }
internal struct EHExceptionRecord { }
internal struct PostDllMain { }
internal struct PostRawDllMain { }

[StructLayout(LayoutKind.Sequential)]
internal struct _SYSTEMTIME
{
	internal ushort wYear;
	internal ushort wMonth;
	internal ushort wDayOfWeek;
	internal ushort wDay;
	internal ushort wHour;
	internal ushort wMinute;
	internal ushort wSecond;
	internal ushort wMilliseconds;
}

internal enum __enative_startup_state
{
	__uninitialized,
	__initializing,
	__initialized
}

internal partial class Module1
{
	// C++/CLI start-up (msvcm80)
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	internal static bool processInitialized;
	internal static bool nativeStarted;
	internal static __enative_startup_state __native_startup_state;
	internal static bool appDomainInitialized;
	internal static bool nativeCrtInitialized;
	internal static int allDomainsCount;
	internal static unsafe delegate*<void>* __onexitbegin_m;
	internal static unsafe delegate*<void>* __onexitend_m;
	internal static uint __exit_list_size_m;

	internal static bool CanInitializeProcess()
	{
		return !processInitialized;
	}

	internal static bool CanInitializeNative()
	{
		return !nativeStarted;
	}

	internal static bool IsModuleInitialized()
	{
		return true;
	}

	internal static void InitializeModule()
	{
	}

	internal static void InitializeDefaultPrecision()
	{
	}

	internal static void InitializeMtAction()
	{
	}

	internal static unsafe void SetupModule(LanguageSupport* e)
	{
	}

	internal static void UninitializeDefaultDomain()
	{
	}

	internal static void ThrowStartupFailure()
	{
		throw new InvalidOperationException("The C++ module failed to load.");
	}

	internal static void _app_exit_callback()
	{
	}

	internal static void _exit_callback()
	{
	}

	/// <summary>
	/// The Visual C++ runtime keeps func and calls it when the application domain exits; this stub
	/// ignores it and reports success, so nothing registered here ever runs.
	/// </summary>
	internal static unsafe int _atexit_m_appdomain(delegate*<void> func)
	{
		return 0;
	}

	internal static void AppDomainExit()
	{
	}

	internal static unsafe void AssignHandle(ObjectHandle* e, object value)
	{
		*(int*)e = (int)(IntPtr)GCHandle.Alloc(value);
	}

	// ATL
	internal static void ThrowHResult(int hr)
	{
		throw new COMException(null, hr);
	}

	internal static unsafe void AllocateBuffer(sbyte** ppBuff, uint nLength, sbyte* pszFixedBuffer, uint nFixedBufferLength)
	{
		*ppBuff = nLength <= nFixedBufferLength ? pszFixedBuffer : (sbyte*)malloc(nLength);
	}

	// MFC
	internal static uint thunkInitFlags;
	internal static bool isWin9x;
}
