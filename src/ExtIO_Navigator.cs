/*
 * Provides the static glue for a mixed native and managed program that drives a USB bulk device:
 * P/Invoke declarations for the C++ runtime, MFC, Win32, OLE automation and the USBBULK library,
 * small helpers that read and write raw struct fields at fixed byte offsets, and managed module
 * start-up and tear-down routines. Device work goes through init_usb_io, which opens the device,
 * and interf_test, which echo-checks one 64-byte packet. Two Win32 mutexes created during type
 * initialisation guard the session counters read by segwaitend, stop_ses and read_seg_ses. Setup
 * counts app domains and records a failure message in a GCHandle-backed MessageHandle, and
 * CleanupAfterFailure or DomainUnload undo that count. Pointers are stored in 4-byte int slots
 * throughout, so the code assumes a 32-bit process, and DEBUG is defined so the Debug.Assert
 * checks here are compiled in.
 */
#define DEBUG

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;

internal partial class Module1
{
	/// <summary>
	/// Guards DomainUnload so that its cleanup runs at most once: Interlocked.Exchange sets it to 1
	/// and only the caller that saw 0 proceeds. ResetUnloadStarted puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int unloadStarted;

	[FixedAddressValueType]
	internal static Progress.State vtablesState;

	[FixedAddressValueType]
	internal static bool appDomainFlag;

	[FixedAddressValueType]
	internal static Progress.State nativeState;

	/// <summary>
	/// DomainUnload does nothing while this is zero, so unload cleanup is skipped for a module
	/// whose native side never finished initialising. ResetNativeInitialized clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int nativeInitialized;

	[FixedAddressValueType]
	internal static Progress.State appDomainState;

	[FixedAddressValueType]
	internal static Progress.State processState;

	/// <summary>
	/// Capacity, in entries, of the per-domain exit table; _initatexit_app_domain sets it to 32 to
	/// match the 128 bytes it allocates at 4 bytes per entry.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static ObjectHandle domainHandle;

	/// <summary>
	/// Start of the per-domain exit table allocated by _initatexit_app_domain; it starts equal to
	/// __onexitend_app_domain, which marks an empty table.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Language selector stored by Edit_settings just before it shows form1; lang_type2 below is
	/// the matching value stored by loadses before it shows FFLOAD.
	/// </summary>
	internal static int lang_type;

	internal static int lang_type2;

	/// <summary>
	/// Stop request flag; stop_ses sets it to 1 while holding hMutex_ioses.
	/// </summary>
	internal static int stop_iose;

	/// <summary>
	/// Session write position; read_seg_ses takes a snapshot of it under hMutex_ioses and reports
	/// it only when it does not exceed maxwritepos.
	/// </summary>
	internal static uint writeposold;

	internal static uint maxwritepos;

	/// <summary>
	/// Value returned by segwaitend, which reads it only while holding hMutex_IOdata.
	/// </summary>
	internal static uint endwrite_seg;

	/// <summary>
	/// Returned by read_flag, sign-extended from sbyte to int, so byte values 128 to 255 come back
	/// negative.
	/// </summary>
	internal static sbyte testreadflag;

	/// <summary>
	/// Both mutexes are created during type initialisation with default security, no initial owner
	/// and no name, so they are private to this process and exist before any accessor first waits
	/// on them.
	/// </summary>
	internal static unsafe void* hMutex_ioses = CreateMutexA(null, 0, null);

	internal static unsafe void* hMutex_IOdata = CreateMutexA(null, 0, null);

	/// <summary>
	/// The msvcp80 and mfc80 imports marked ThisCall take the C++ object they act on as their first
	/// pointer argument; the others pass every argument on the stack using the convention named on
	/// each import.
	/// </summary>
	[DllImport("msvcp80.dll", EntryPoint = "?eof@ios_base@std@@SA?BHXZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* aqu(std.ios_base* p0);

	[DllImport("msvcp80.dll", EntryPoint = "??1ei@std@@UAE@XZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void aqw(std.stream_state* p0);

	[DllImport("msvcp80.dll", EntryPoint = "??4?$char_traits@D@std@@SAPAD0ABQBD0_K@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.string_buffer* aqx(std.string_buffer* p0, std.string_buffer* p1);

	[DllImport("msvcp80.dll", EntryPoint = "??1locale@std@@QAE@XZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void aqy(std.string_buffer* p0);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* c_str(std.string_buffer* p0);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.char_box* ara(std.char_box* p0, sbyte p1);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int arb(std.stream_buf* p0);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.stream_buf* arc(std.stream_buf* p0, sbyte* p1, int p2);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.stream_buf* ard(std.stream_buf* p0, int p1, int p2);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.stream_state* are(std.stream_state* p0, int p1);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void arf(std.stream_state* p0, ushort* p1, int p2, int p3);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void arf(std.stream_state* p0, sbyte* p1, int p2, int p3);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void arg(std.stream_state* p0);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.locale_facet* arh(std.locale_facet* p0, std.locale_facet* p1);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.locale_info* ari(std.locale_info* p0, std.locale_info* p1);

	[DllImport("msvcp80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.error_code* arj(std.error_code* p0, std.error_code* p1);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(uint p0);

	[DllImport("mfc80.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void AfxThrowInvalidArgException();

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint GetVersion();

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int ReleaseMutex(void* p0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int wcscpy_s(ushort* p0, uint p1, ushort* p2);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int CompareStringA(uint p0, uint p1, sbyte* p2, int p3, sbyte* p4, int p5);

	[DllImport("mfc80.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int AfxWinInit(HINSTANCE__* p0, HINSTANCE__* p1, sbyte* p2, int p3);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* CreateMutexA(_SECURITY_ATTRIBUTES* p0, int p1, sbyte* p2);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HINSTANCE__* GetModuleHandleA(sbyte* p0);

	[DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint SysStringByteLen(ushort* p0);

	[DllImport("mfc80.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void AfxThrowOleException(int p0);

	/// <summary>
	/// The USBBULK imports use the default Winapi calling convention with PreserveSig and do not
	/// set SetLastError, so GetLastError after them does not reliably reflect their outcome.
	/// </summary>
	[DllImport("USBBULK.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int USBBULK_Read(void* p0, int p1);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void GetLocalTime(_SYSTEMTIME* p0);

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* CharUpperA(sbyte* p0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* p0);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int lstrcmpiA(sbyte* p0, sbyte* p1);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint GetLastError();

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int InterlockedExchange(int* p0, int p1);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int GetStringTypeExA(uint p0, uint p1, sbyte* p2, int p3, ushort* p4);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int lstrlenW(ushort* p0);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int MultiByteToWideChar(uint p0, uint p1, sbyte* p2, int p3, ushort* p4, int p5);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint GetEnvironmentVariableA(sbyte* p0, sbyte* p1, uint p2);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void ark(void* p0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _recalloc(void* p0, uint p1, uint p2);

	[DllImport("user32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* CharLowerA(sbyte* p0);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint p0);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int WideCharToMultiByte(uint p0, uint p1, ushort* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

	[DllImport("mfc80.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void AfxThrowMemoryException();

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* GetCommandLineA();

	[DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort* SysAllocStringByteLen(sbyte* p0, uint p1);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int _resetstkoflw();

	[DllImport("oleaut32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int VariantCopy(tagVARIANT* p0, tagVARIANT* p1);

	[DllImport("mfc80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe CWinApp* arl(CWinApp* p0, sbyte* p1);

	[DllImport("mfc80.dll", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void arm(CWinApp* p0);

	[DllImport("USBBULK.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int USBBULK_Write(void* p0, int p1);

	/// <summary>
	/// Every caller in this class passes uint.MaxValue as the timeout, which is the Win32 infinite
	/// wait.
	/// </summary>
	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint WaitForSingleObject(void* p0, uint p1);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* malloc(uint p0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* calloc(uint p0, uint p1);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void free(void* p0);

	[DllImport("USBBULK.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int USBBULK_WriteRead(void* p0, int p1, void* p2, int p3);

	[DllImport("kernel32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int lstrlenA(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void AtlTraceVA(uint p0, sbyte* p1, int p2, uint p3, uint p4, sbyte* p5, sbyte* p6);

	[DllImport("msvcp80.dll", EntryPoint = "??0_Lockit@std@@QAE@H@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std._Lockit* arn(std._Lockit* p0, int p1);

	[DllImport("msvcp80.dll", EntryPoint = "??1_Init@locale@std@@QAE@XZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void aro(std._Lockit* p0);

	[DllImport("msvcp80.dll", EntryPoint = "??4exception@std@@QAEAAV01@ABV01@@Z", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.exception* arp(std.exception* p0, std.exception* p1);

	[DllImport("msvcp80.dll", EntryPoint = "??1exception@std@@UAE@XZ", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void arq(std.exception* p0);

	[DllImport("msvcp80.dll", EntryPoint = "?_BT36_unsafe_wmemcpy@@YAXPAG0I@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void arr(ushort* p0, ushort* p1, uint p2);

	[DllImport("USBBULK.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint USBBULK_GetDriverCompileDate(sbyte* p0, uint p1);

	[DllImport("USBBULK.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint USBBULK_GetDriverVersion();

	[DllImport("USBBULK.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* USBBULK_Open();

	[DllImport("USBBULK.dll")]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void USBBULK_SetTimeout(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int InternalDllMain(HINSTANCE__* p0, uint p1, void* p2);

	[DllImport("mfc80.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int AfxIsModuleDll();

	[DllImport("mfc80.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe HINSTANCE__* AfxGetInstanceHandleHelper();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int RawDllMain(HINSTANCE__* p0, uint p1, void* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _getFiberPtrId();

	[DllImport("msvcrt.dll", EntryPoint = "__amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("msvcm80.dll", EntryPoint = "??0TypeInitException@TestCPP@@QAE@PBDPAVException@System@@@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowTypeInitException(string p0, Exception p1);

	[DllImport("msvcm80.dll", EntryPoint = "??0TypeInitException@TestCPP@@QAE@PBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowTypeInitException(string p0);

	[DllImport("msvcm80.dll", EntryPoint = "??0ProcessExitException@TestCPP@@QAE@XZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void art();

	[DllImport("msvcm80.dll", EntryPoint = "??_0Trace@TestCPP@@QAEXPAVException@System@@0@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void TraceCleanupFailure(Exception p0, Exception p1);

	[DllImport("msvcm80.dll", EntryPoint = "??_0Trace@TestCPP@@QAEXP6AXPAXPAVEventArgs@System@@@Z@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterDomainUnload(EventHandler p0);

	[DllImport("msvcrt.dll", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("msvcrt.dll", EntryPoint = "?__FrameUnwindFilter@@YAHPAU_EXCEPTION_POINTERS@@@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[DllImport("msvcrt.dll", EntryPoint = "?terminate@@YAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void terminate();

	/// <summary>
	/// Reads the exception's message by treating the 12 bytes past the start of the object as a std
	/// string buffer and returning its C string; RuntimeErrorWhat below relies on the same layout.
	/// </summary>
	internal static unsafe sbyte* LogicErrorWhat(std.logic_error* e)
	{
		return c_str((std.string_buffer*)((nint)e + 12));
	}

	internal static unsafe sbyte* RuntimeErrorWhat(std.runtime_error* e)
	{
		return c_str((std.string_buffer*)((nint)e + 12));
	}

	/// <summary>
	/// Widens both operands to 64 bits so the true product is exact, then adds 2^31, which shifts
	/// the int range onto 0 to uint.MaxValue so one unsigned compare checks both bounds. Example:
	/// 65536 * 32768 = 2^31, shifted to 2^32, which is too large and fails; -65536 * 32768 = -2^31,
	/// shifted to 0, which passes.
	/// </summary>
	internal static unsafe int CheckedMultiplyInt(int* piResult, int iLeft, int iRight)
	{
		long num = (long)iLeft * (long)iRight;
		if ((ulong)(num + 2147483648L) <= uint.MaxValue)
		{
			*piResult = (int)num;
			return 0;
		}
		// On overflow *piResult is left untouched and -2147024809 is returned; 0 means the result
		// was written.
		return -2147024809;
	}

	/// <summary>
	/// Same contract as CheckedMultiplyInt for unsigned values. Example: 70000 * 70000 =
	/// 4,900,000,000, above 4,294,967,295, so the call fails and *piResult keeps its old value.
	/// </summary>
	internal static unsafe int CheckedMultiplyUInt(uint* piResult, uint iLeft, uint iRight)
	{
		ulong num = (ulong)iLeft * (ulong)iRight;
		if (num > uint.MaxValue)
		{
			return -2147024809;
		}
		*piResult = (uint)num;
		return 0;
	}

	internal static unsafe void* MallocCrt(uint nBytes)
	{
		return malloc(nBytes);
	}

	internal static unsafe void FreeCrt(void* p)
	{
		free(p);
	}

	/// <summary>
	/// Exchanges the pointer through the 32-bit InterlockedExchange by casting both pointers to
	/// int, which is correct only while pointers are 4 bytes; the previous pointer value is
	/// returned.
	/// </summary>
	internal static unsafe void* InterlockedExchangePointer(void** pp, void* pNew)
	{
		return (void*)InterlockedExchange((int*)pp, (int)pNew);
	}

	/// <summary>
	/// Passes the 4-byte field at offset 4 of the trace object as the first argument of AtlTraceVA,
	/// followed by the caller's location, category, level and format data unchanged.
	/// </summary>
	internal static unsafe void TraceVA(ATL.CTrace* e, sbyte* pszFileName, int nLine, uint dwCategory, uint nLevel, sbyte* pszFmt, sbyte* args)
	{
		AtlTraceVA((uint)(*(int*)((nint)e + 4)), pszFileName, nLine, dwCategory, nLevel, pszFmt, args);
	}

	/// <summary>
	/// Lays out the location record as the file-name pointer at offset 0 and the line number at
	/// offset 4, then returns the same pointer so the call can be chained.
	/// </summary>
	internal static unsafe ATL.CTraceFileAndLineInfo* InitTraceFileAndLineInfo(ATL.CTraceFileAndLineInfo* e, sbyte* pszFileName, int nLineNo)
	{
		*(int*)e = (int)pszFileName;
		*(int*)((nint)e + 4) = nLineNo;
		return e;
	}

	/// <summary>
	/// The category value is the first 4 bytes of the category object.
	/// </summary>
	internal static unsafe uint GetTraceCategory(ATL.CTraceCategory* e)
	{
		return (uint)(*(int*)e);
	}

	/// <summary>
	/// Maps a C runtime error code to MFC exception helpers: 0 and 80 pass through; 12 calls the
	/// memory helper and then the invalid-argument helper; 22 and 34 call the invalid-argument
	/// helper. Any other code calls the invalid-argument helper and, should that call return,
	/// yields 0 rather than the code.
	/// </summary>
	internal static int AfxCrtErrorCheck(int error)
	{
		switch (error)
		{
		case 0:
		case 80:
			break;
		case 12:
			AfxThrowMemoryException();
			AfxThrowInvalidArgException();
			break;
		case 22:
		case 34:
			AfxThrowInvalidArgException();
			break;
		default:
			AfxThrowInvalidArgException();
			return 0;
		}
		// Reached for 0, 80, 12, 22 and 34, returning the code the caller passed in.
		return error;
	}

	/// <summary>
	/// Turns the calling thread's last Win32 error into an HRESULT and hands it to ThrowHResult.
	/// Values that are zero or negative when read as int are passed on unchanged; positive ones
	/// keep their low 16 bits and gain the 0x8007 prefix. Example: error 5 becomes 0x80070005.
	/// </summary>
	internal static void ThrowLastError()
	{
		uint lastError = GetLastError();
		uint num;
		if ((int)lastError <= 0)
		{
			num = lastError;
		}
		else
		{
			num = ((lastError & 0xFFFF) | 0x80070000u);
		}
		ThrowHResult((int)num);
	}

	/// <summary>
	/// Copies a wide string with wcscpy_s and sorts its return code the same way as
	/// AfxCrtErrorCheck, but returns nothing; _S1max is the destination size in UTF-16 units.
	/// </summary>
	internal static unsafe void CheckedWcscpy(ushort* _S1, uint _S1max, ushort* _S2)
	{
		switch (wcscpy_s(_S1, _S1max, _S2))
		{
		case 0:
		case 80:
			break;
		case 12:
			AfxThrowMemoryException();
			AfxThrowInvalidArgException();
			AfxThrowInvalidArgException();
			break;
		case 22:
		case 34:
			AfxThrowInvalidArgException();
			AfxThrowInvalidArgException();
			break;
		default:
			AfxThrowInvalidArgException();
			break;
		}
	}

	/// <summary>
	/// Duplicates the BSTR held in src's first 4 bytes with SysAllocStringByteLen and its exact
	/// byte length, so embedded nulls and odd byte counts are kept. A null source gives a null
	/// destination without error.
	/// </summary>
	[SpecialName]
	internal static unsafe ATL.CComBSTR* AssignBstr(ATL.CComBSTR* e, ATL.CComBSTR* src)
	{
		ushort* p2;
		if (*(int*)src == 0)
			p2 = null;
		else
			p2 = SysAllocStringByteLen((sbyte*)(*(int*)src), SysStringByteLen((ushort*)(*(int*)src)));
		*(int*)e = (int)p2;
		// The destination slot has already been overwritten with null at this point, so an
		// allocation failure leaves e empty when ThrowHResult is called.
		if (*(int*)src != 0 && p2 == null)
		{
			ThrowHResult(unchecked((int)2147942414u));
		}
		return e;
	}

	/// <summary>
	/// Returns a fresh copy that the caller owns, or null when e holds no string; e itself is not
	/// changed.
	/// </summary>
	internal static unsafe ushort* CopyBstr(ATL.CComBSTR* e)
	{
		if (*(int*)e == 0)
			return null;
		return SysAllocStringByteLen((sbyte*)(*(int*)e), SysStringByteLen((ushort*)(*(int*)e)));
	}

	/// <summary>
	/// True only when the stored pointer is null; a non-null BSTR of zero length reports false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsBstrEmpty(ATL.CComBSTR* e)
	{
		return *(int*)e == 0;
	}

	/// <summary>
	/// Sets the type tag in e's first 2 bytes to 0 before VariantCopy, so the copy starts from an
	/// empty destination. On failure e is marked with type tag 10 and the failing code in the 4
	/// bytes at offset 8 before ThrowHResult runs.
	/// </summary>
	[SpecialName]
	internal static unsafe ATL.CComVariant* AssignVariant(ATL.CComVariant* e, ATL.CComVariant* varSrc)
	{
		*(short*)e = 0;
		int num = VariantCopy((tagVARIANT*)e, (tagVARIANT*)varSrc);
		if (num < 0)
		{
			*(short*)e = 10;
			*(int*)((nint)e + 8) = num;
			ThrowHResult(num);
		}
		return e;
	}

	/// <summary>
	/// Unlike AssignVariant this does not reset e's type tag first and reports the VariantCopy
	/// result instead of throwing; negative values mean failure.
	/// </summary>
	internal static unsafe int CopyVariantTo(ATL.CComVariant* e, tagVARIANT* pSrc)
	{
		return VariantCopy((tagVARIANT*)e, pSrc);
	}

	/// <summary>
	/// Copies pSrc into e without resetting e first, and uses the same failure marking as
	/// AssignVariant: type tag 10, code at offset 8, then ThrowHResult.
	/// </summary>
	internal static unsafe void AttachVariant(ATL.CComVariant* e, tagVARIANT* pSrc)
	{
		int num = VariantCopy((tagVARIANT*)e, pSrc);
		if (num < 0)
		{
			*(short*)e = 10;
			*(int*)((nint)e + 8) = num;
			ThrowHResult(num);
		}
	}

	/// <summary>
	/// Chooses between two function pointers once per process state. The first call sets bit 0 of
	/// thunkInitFlags and reads GetVersion, where a set top bit selects pfnWin9x. If GetVersion
	/// throws, the finally block clears bit 0 so the probe is retried on the next call. The chosen
	/// pointer is then stored atomically into *ppThunk through the 32-bit exchange.
	/// </summary>
	internal static unsafe void InitThunk(void** ppThunk, void* pfnWin9x, void* pfnNT)
	{
		if ((thunkInitFlags & 1u) == 0)
		{
			thunkInitFlags |= 1;
			bool flag = false;
			try
			{
				isWin9x = GetVersion() >> 31 != 0;
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					thunkInitFlags &= 4294967294u;
				}
			}
		}
		void* newValue;
		if (isWin9x)
		{
			newValue = pfnWin9x;
		}
		else
		{
			newValue = pfnNT;
		}
		InterlockedExchange((int*)ppThunk, (int)newValue);
	}

	internal static int _AfxInitManaged()
	{
		return 0;
	}

	internal static unsafe CExtIO_Navigator* AssignNavigator(CExtIO_Navigator* e, CExtIO_Navigator* p)
	{
		return e;
	}

	/// <summary>
	/// Starts MFC with this module's handle and the process command line; if AfxWinInit returns 0 a
	/// fatal-error box is shown and 1 is returned, otherwise 0. The argument parameters are not
	/// read.
	/// </summary>
	internal static unsafe int main(int argc, sbyte** argv, sbyte** envp)
	{
		int num = 0;

		if (AfxWinInit(GetModuleHandleA(null), null, GetCommandLineA(), 0) == 0)
		{
			System.Windows.Forms.MessageBox.Show("Fatal Error: MFC initialization failed", "SDRUSB ver.1.0", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			num = 1;
		}

		return num;
	}

	/// <summary>
	/// Packs a value from 0 to 99 into two BCD nibbles by subtracting 10 repeatedly and counting
	/// the tens into the high nibble. Example: 47 gives four subtractions leaving 7, so the result
	/// is 0x47. Inputs above 99 return 0, which is the same as the BCD for zero.
	/// </summary>
	internal static byte BINBCD(byte bin_in)
	{
		sbyte b = 0;

		if (bin_in > 99)
		{
			return 0;
		}
		while (bin_in >= 10)
		{
			bin_in -= 10;
			b++;
		}
		return (byte)(bin_in | (b << 4));
	}

	/// <summary>
	/// Reverses BINBCD: 0x47 gives 4 * 10 + 7 = 47. The nibbles are not checked, so 0x1A gives 1 *
	/// 10 + 10 = 20.
	/// </summary>
	internal static byte BCDBIN(byte bcd_in)
	{
		return (byte)((bcd_in >> 4) * 10 + (bcd_in & 0xF));
	}

	/// <summary>
	/// Returns 0 when the device opened and 1 when it did not, widened from init_usb_io's sbyte.
	/// </summary>
	internal static int usb_open()
	{
		return init_usb_io();
	}

	internal static int test_io()
	{
		return interf_test();
	}

	/// <summary>
	/// Stores lang in lang_type, then shows a new form1 modelessly and returns 0 at once without
	/// waiting for the form to close; each call creates another form.
	/// </summary>
	internal static int Edit_settings(int lang)
	{
		lang_type = lang;
		ExtIO_Navigator.form1 form = new ExtIO_Navigator.form1();
		form.Visible = true;
		form.BringToFront();
		form.Show();
		return 0;
	}

	/// <summary>
	/// Same pattern as Edit_settings, storing lang in lang_type2 and showing a new FFLOAD form.
	/// </summary>
	internal static int loadses(int lang)
	{
		lang_type2 = lang;
		ExtIO_Navigator.FFLOAD form = new ExtIO_Navigator.FFLOAD();
		form.Visible = true;
		form.BringToFront();
		form.Show();
		return 0;
	}

	/// <summary>
	/// Takes a snapshot of endwrite_seg while holding hMutex_IOdata; values above int.MaxValue come
	/// back negative after the cast.
	/// </summary>
	internal static unsafe int segwaitend()
	{
		WaitForSingleObject(hMutex_IOdata, uint.MaxValue);
		uint result = endwrite_seg;
		ReleaseMutex(hMutex_IOdata);
		return (int)result;
	}

	/// <summary>
	/// Raises the stop flag under hMutex_ioses and always returns 0.
	/// </summary>
	internal static unsafe int stop_ses()
	{
		WaitForSingleObject(hMutex_ioses, uint.MaxValue);
		stop_iose = 1;
		ReleaseMutex(hMutex_ioses);
		return 0;
	}

	/// <summary>
	/// Reads writeposold under hMutex_ioses and then compares it with maxwritepos after the mutex
	/// is released; any position past the maximum is reported as 0. Example: maxwritepos 1000 and
	/// writeposold 1200 give 0, while 800 gives 800.
	/// </summary>
	internal static unsafe int read_seg_ses()
	{
		WaitForSingleObject(hMutex_ioses, uint.MaxValue);
		uint result = writeposold;
		ReleaseMutex(hMutex_ioses);
		uint result2;
		if (result <= maxwritepos)
		{
			result2 = result;
		}
		else
		{
			result2 = 0u;
		}
		return (int)result2;
	}

	internal static int read_flag()
	{
		return testreadflag;
	}

	/// <summary>
	/// Starts the manager's block list empty by setting its head pointer, the first 4 bytes, to
	/// null.
	/// </summary>
	internal static unsafe ATL._ATL_SAFE_ALLOCA_IMPL.SafeAllocBufferManager* InitSafeAllocManager(ATL._ATL_SAFE_ALLOCA_IMPL.SafeAllocBufferManager* e)
	{
		*(int*)e = 0;
		return e;
	}

	/// <summary>
	/// Gives each request an 8-byte node header. The first 4 bytes of the header link to the
	/// previous head, and the node becomes the new head stored in e's first 4 bytes. The caller
	/// receives the address just past the header. Example: a request for 100 bytes mallocs 108 and
	/// returns node + 8.
	/// </summary>
	internal static unsafe void* SafeAllocate(ATL._ATL_SAFE_ALLOCA_IMPL.SafeAllocBufferManager* e, uint nRequestedSize)
	{
		ATL._ATL_SAFE_ALLOCA_IMPL.SafeAllocBufferManager.CAtlSafeAllocBufferNode* ptr;
		uint size = 0;
		// Rejects sizes within 8 of uint.MaxValue so that adding the header cannot wrap around to
		// a small allocation.
		if (uint.MaxValue - nRequestedSize >= 8u)
		{
			size = nRequestedSize + 8;
		}
		else
		{
			ThrowHResult(-2147024809);
		}
		ptr = (ATL._ATL_SAFE_ALLOCA_IMPL.SafeAllocBufferManager.CAtlSafeAllocBufferNode*)malloc(size);
		// When malloc fails the list is left unchanged and null is returned, so callers must check
		// the result.
		if (ptr == null)
		{
			return null;
		}
		*(int*)ptr = *(int*)e;
		*(int*)e = (int)ptr;
		return (void*)((nint)ptr + 8);
	}

	/// <summary>
	/// Sets the converted-string pointer, the first 4 bytes, to null.
	/// </summary>
	internal static unsafe ATL.CW2AEX* InitW2A(ATL.CW2AEX* e)
	{
		*(int*)e = 0;
		return e;
	}

	/// <summary>
	/// The converter keeps an inline buffer starting at offset 4, so only a pointer to somewhere
	/// other than that buffer is passed to free; a null pointer also reaches free, which ignores
	/// it.
	/// </summary>
	internal static unsafe void DestroyW2A(ATL.CW2AEX* e)
	{
		if (*(int*)e != (nint)e + 4)
		{
			FreeW2A(e);
		}
	}

	internal static unsafe sbyte* GetW2AString(ATL.CW2AEX* e)
	{
		return (sbyte*)(*(int*)e);
	}

	internal static unsafe sbyte* GetConvertedString(ATL.CW2AConverter* e)
	{
		return (sbyte*)(*(int*)e);
	}

	internal static unsafe void FreeW2A(ATL.CW2AEX* e)
	{
		free((void*)(*(int*)e));
	}

	/// <summary>
	/// Converts a UTF-16 string to the given code page. Null input yields a null pointer. Otherwise
	/// the length counts the terminator, and the first guess allows 4 bytes per UTF-16 unit, using
	/// the 128-byte inline buffer at offset 4 when AllocateBuffer finds it large enough. Example:
	/// "abc" gives 4 units and a 16-byte guess.
	/// </summary>
	internal static unsafe void ConvertW2A(ATL.CW2AConverter* e, ushort* psz, uint nConvertCodePage)
	{
		if (psz == null)
		{
			*(int*)e = 0;
		}
		else
		{
			int num = lstrlenW(psz) + 1;
			int num2 = num << 2;
			AllocateBuffer((sbyte**)e, (uint)num2, (sbyte*)((nint)e + 4), 128u);
			if (WideCharToMultiByte(nConvertCodePage, 0u, psz, num, (sbyte*)(*(int*)e), num2, null, null) == 0)
			{
				// Error 122 is the Win32 insufficient-buffer code. In that case the converter asks
				// WideCharToMultiByte for the exact size by passing a null output and size 0,
				// reallocates and converts again. Any other failure, or a failed retry, ends in
				// ThrowLastError.
				if (GetLastError() == 122)
				{
					num2 = WideCharToMultiByte(nConvertCodePage, 0u, psz, num, null, 0, null, null);
					AllocateBuffer((sbyte**)e, (uint)num2, (sbyte*)((nint)e + 4), 128u);
					if (WideCharToMultiByte(nConvertCodePage, 0u, psz, num, (sbyte*)(*(int*)e), num2, null, null) != 0)
					{
						return;
					}
				}
				ThrowLastError();
			}
		}
	}

	/// <summary>
	/// Returns the address 8 bytes past the node header, the same address that SafeAllocate hands
	/// out.
	/// </summary>
	internal static unsafe void* GetNodeData(ATL._ATL_SAFE_ALLOCA_IMPL.SafeAllocBufferManager.CAtlSafeAllocBufferNode* e)
	{
		return (void*)((nint)e + 8);
	}

	/// <summary>
	/// Mallocs nBytes and stores the pointer in e's first 4 bytes. On failure ThrowHResult is
	/// called before anything is stored, and a pointer already held in e is not freed here.
	/// </summary>
	internal static unsafe void AllocateW2A(ATL.CW2AEX* e, uint nBytes)
	{
		sbyte* ptr = (sbyte*)malloc(nBytes);
		if (ptr == null)
		{
			ThrowHResult(-2147024882);
		}
		*(int*)e = (int)ptr;
	}

	/// <summary>
	/// Detects overflow without wrapping by checking whether tRight fits in the space left above
	/// tLeft. Example: 4294967290 + 10 has only 5 left, so -2147024809 is returned and *ptResult is
	/// untouched.
	/// </summary>
	internal static unsafe int UIntAdd(uint* ptResult, uint tLeft, uint tRight)
	{
		if (uint.MaxValue - tLeft < tRight)
		{
			return -2147024809;
		}
		*(int*)ptResult = (int)(tLeft + tRight);
		return 0;
	}

	/// <summary>
	/// Same overflow test as UIntAdd, but failure goes to ThrowHResult, and 0 is returned if that
	/// call comes back.
	/// </summary>
	internal static uint CheckedAdd(uint tLeft, uint tRight)
	{
		uint result;
		if (uint.MaxValue - tLeft >= tRight)
		{
			result = tLeft + tRight;
		}
		else
		{
			ThrowHResult(-2147024809);
			result = 0;
		}
		return result;
	}

	/// <summary>
	/// Computes the product in 64 bits so it is exact, then accepts it only if it fits in 32 bits;
	/// otherwise ThrowHResult is called and 0 is returned if that call comes back.
	/// </summary>
	internal static uint CheckedMultiply(uint tLeft, uint tRight)
	{
		ulong num = (ulong)tLeft * (ulong)tRight;
		uint result;

		if (num <= uint.MaxValue)
			result = (uint)num;
		else
		{
			ThrowHResult(-2147024809);
			result = 0u;
		}
		return result;
	}

	/// <summary>
	/// The timeout is set before opening so that it is in force for the first transfers. Only the
	/// null test on USBBULK_Open's result decides the return value: 1 means no device, 0 means
	/// opened.
	/// </summary>
	internal static unsafe sbyte init_usb_io()
	{
		USBBULK_SetTimeout(300);

		sbyte returnValue;
		if (USBBULK_Open() == null)
		{
			returnValue = 1;
		}
		else
		{
			returnValue = 0;
		}

		return returnValue;
	}

	/// <summary>
	/// Sends 64 bytes: 'T' followed by bytes i * 3 for i from 1 to 63, which wrap as sbyte, so i =
	/// 43 stores 129 as -127. The device must return exactly 63 bytes, and each one must equal the
	/// byte one position later in the outgoing packet. Any short read or mismatch returns 1, and
	/// full agreement returns 0.
	/// </summary>
	internal static unsafe sbyte interf_test()
	{
		sbyte* buf_out = stackalloc sbyte[64];
		sbyte* buf_in = stackalloc sbyte[64];

		buf_out[0] = (sbyte)'T';
		for (int i = 1; i < 64; i++)
		{
			buf_out[i] = (sbyte)(i * 3);
		}
		if (USBBULK_WriteRead(buf_out, 64, buf_in, 63) != 63)
		{
			return 1;
		}
		for (int i = 0; i < 63; i++)
		{
			if (buf_in[i] != buf_out[i + 1])
			{
				return 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Passes the caller's buffer and its size straight to the driver; the driver's return value is
	/// dropped, so the caller cannot tell whether the buffer was filled.
	/// </summary>
	internal static unsafe void date_drv_sent(sbyte* vdv_buf, int size_buf)
	{
		USBBULK_GetDriverCompileDate(vdv_buf, (uint)size_buf);
	}

	internal static uint ver_drv_sent()
	{
		return USBBULK_GetDriverVersion();
	}

	/// <summary>
	/// lang 0 shows the Russian message and any other value shows the English one.
	/// </summary>
	internal static void ioerr(int lang)
	{
		if (lang == 0)
		{
			System.Windows.Forms.MessageBox.Show("Устройство не готово к работе с компьютером", "Navigator", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
		}
		else
		{
			System.Windows.Forms.MessageBox.Show("Device busy", "Navigator", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
		}
	}

	/// <summary>
	/// Here lang 0 selects the English text and any other value the Russian one, the opposite order
	/// to ioerr.
	/// </summary>
	internal static void ioerr2(int lang)
	{
		if (lang == 0)
		{
			System.Windows.Forms.MessageBox.Show("Command error !", "Navigator", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
		}
		else
		{
			System.Windows.Forms.MessageBox.Show("Нарушено исполнение команд", "Navigator", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
		}
	}

	/// <summary>
	/// Saves AfxIsModuleDll's result at offset 0 and the instance handle at offset 4. When the
	/// module is a DLL, InternalDllMain is called with reason 1 (attach). DestroyPostDllMain uses
	/// the saved flag and handle to make the matching reason 0 (detach) call.
	/// </summary>
	internal static unsafe PostDllMain* InitPostDllMain(PostDllMain* e)
	{
		*(int*)e = (sbyte)0;
		*(int*)e = AfxIsModuleDll();
		*(int*)((nint)e + 4) = (int)AfxGetInstanceHandleHelper();
		if (*(int*)e != (sbyte)0)
		{
			InternalDllMain((HINSTANCE__*)(*(int*)((nint)e + 4)), 1u, null);
		}
		return e;
	}

	internal static unsafe void DestroyPostDllMain(PostDllMain* e)
	{
		if (*(int*)e != (sbyte)0)
		{
			InternalDllMain((HINSTANCE__*)(*(int*)((nint)e + 4)), 0u, null);
		}
	}

	/// <summary>
	/// Calls RawDllMain with a null handle and reason 1; DestroyPostRawDllMain makes the matching
	/// reason 0 call.
	/// </summary>
	internal static unsafe PostRawDllMain* InitPostRawDllMain(PostRawDllMain* e)
	{
		RawDllMain(null, 1u, null);
		return e;
	}

	internal static unsafe void DestroyPostRawDllMain(PostRawDllMain* e)
	{
		RawDllMain(null, 0u, null);
	}

	/// <summary>
	/// True whenever __native_dllmain_reason differs from uint.MaxValue, which is the marker value
	/// this test treats as not managed.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsManagedApp()
	{
		int num;
		if (__native_dllmain_reason != uint.MaxValue)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		bool result = num != 0;
		return result;
	}

	/// <summary>
	/// IsNativeStartupInitializing is true only when the recorded reason is 1, and
	/// IsNativeStartupUninitialized only when it is 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeStartupInitializing()
	{
		int num;
		if (__native_dllmain_reason == 1u)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		bool result = num != 0;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeStartupUninitialized()
	{
		int num;
		if (__native_dllmain_reason == 0u)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		bool result = num != 0;
		return result;
	}

	/// <summary>
	/// Uses the same uint.MaxValue marker test as IsManagedApp, but on __native_vcclrit_reason.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsClrPureDll()
	{
		int num;
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			num = 1;
		}
		else
		{
			num = 0;
		}
		bool result = num != 0;
		return result;
	}

	/// <summary>
	/// True when the app is not managed or is a pure DLL. Otherwise it is true only when the native
	/// reason is neither 1 nor 0. Example: reason 2 gives true, while reason 1 gives false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSetupNeeded()
	{
		bool result2;
		if (!IsManagedApp())
		{
			result2 = true;
		}
		else if (IsClrPureDll())
		{
			result2 = true;
		}
		else
		{
			int num;
			if (!IsNativeStartupInitializing() && !IsNativeStartupUninitialized())
			{
				num = 1;
			}
			else
			{
				num = 0;
			}
			result2 = (num != 0);
		}

		return result2;
	}

	/// <summary>
	/// Always returns 0 whatever the cookie; the KeepAlive call on a boxed constant has no lasting
	/// effect.
	/// </summary>
	internal static unsafe int ThreadExit(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// False only when both paths are blocked: the process path (cannot initialise, or already
	/// initialised) and the native path (cannot initialise, already started, or startup state not
	/// uninitialised). If either path is still open the result is true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool CanInitializeGlobalState()
	{
		int num;
		if ((!CanInitializeProcess() || processInitialized) && (!CanInitializeNative() || nativeStarted || __native_startup_state != __enative_startup_state.__uninitialized))
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		bool result = num != 0;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsAppDomainInitialized()
	{
		bool result = appDomainInitialized;

		return result;
	}

	/// <summary>
	/// Each Reset helper puts one start-up field back to zero, false or Progress.State.Unset.
	/// </summary>
	internal static void ResetNativeInitialized()
	{
		nativeInitialized = 0;
	}

	internal static void ResetUnloadStarted()
	{
		unloadStarted = 0;
	}

	internal static void ResetAppDomainFlag()
	{
		appDomainFlag = false;
	}

	internal static void ResetAppDomainState()
	{
		appDomainState = Progress.State.Unset;
	}

	internal static void ResetNativeState()
	{
		nativeState = Progress.State.Unset;
	}

	internal static void ResetProcessState()
	{
		processState = Progress.State.Unset;
	}

	internal static void ResetVtablesState()
	{
		vtablesState = Progress.State.Unset;
	}

	/// <summary>
	/// Records the failure text first, so that anything reading the message handle afterwards
	/// reports the default-domain failure, and then calls ThrowStartupFailure.
	/// </summary>
	internal static unsafe void DefaultDomainStartupFailed(LanguageSupport* e)
	{
		SetMessage((MessageHandle*)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ThrowStartupFailure();
	}

	/// <summary>
	/// The message is set before RegisterDomainUnload, so if that registration fails, the text read
	/// later through GetMessage on the same handle names this step.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void SetupUnloadEvents(LanguageSupport* e)
	{
		SetMessage((MessageHandle*)e, "The C++ module failed to load during registration for the unload events.\n");
		RegisterDomainUnload(DomainUnload);
	}

	internal static void AppDomainCleanup()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Must run in the default domain, and with DEBUG defined the assert checks this. It runs the
	/// exit callbacks and clears processInitialized. If the native CRT was initialised, it calls
	/// _cexit and resets the startup state so a later start can initialise again. nativeStarted is
	/// cleared in every case, and the return value is always 0.
	/// </summary>
	internal static unsafe int AppExitCallback(void* cookie)
	{
		Debug.Assert(AppDomain.CurrentDomain.IsDefaultAppDomain(), "This function must be called in the default domain");
		_exit_callback();
		processInitialized = false;
		if (nativeCrtInitialized)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			nativeCrtInitialized = false;
		}
		nativeStarted = false;
		return 0;
	}

	/// <summary>
	/// Runs only for an initialised module, and only for the first caller that changes
	/// unloadStarted from 0. Each unload decrements allDomainsCount and runs per-domain cleanup,
	/// and the unload that reaches zero also uninitialises the default domain. Example: with two
	/// domains the first unload leaves 1 and only cleans up; the second reaches 0 and does both.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		if (nativeInitialized != 0 && Interlocked.Exchange(ref unloadStarted, 1) == 0)
		{
			int num;
			if (Interlocked.Decrement(ref allDomainsCount) == 0)
			{
				num = 1;
			}
			else
			{
				num = 0;
			}
			bool flag = num != 0;
			AppDomainCleanup();
			if (flag)
			{
				UninitializeDefaultDomain();
			}
		}
	}

	/// <summary>
	/// Undoes Setup's increment of allDomainsCount with the same last-domain rule as DomainUnload,
	/// but without the unloadStarted guard. An exception raised during cleanup is traced together
	/// with the original one and then swallowed, so Setup can still report the original failure.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal static unsafe void CleanupAfterFailure(LanguageSupport* e, Exception innerException)
	{
		try
		{
			int num;
			if (Interlocked.Decrement(ref allDomainsCount) == 0)
			{
				num = 1;
			}
			else
			{
				num = 0;
			}
			bool flag = num != 0;
			AppDomainCleanup();
			if (flag)
			{
				UninitializeDefaultDomain();
			}
		}
		catch (Exception exception)
		{
			TraceCleanupFailure(innerException, exception);
		}
		catch
		{
			TraceCleanupFailure(innerException, null);
		}
	}

	/// <summary>
	/// Increments allDomainsCount inside the finally of an empty try within a constrained region,
	/// so the increment cannot be split from the flag that records it. On failure the count is
	/// undone only when flag shows the increment happened, and the reported message is whichever
	/// text the last SetMessage stored.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void Setup(LanguageSupport* e)
	{
		bool flag = false;

		System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();

		try
		{
			SetMessage((MessageHandle*)e, "The C++ module failed to load.\n");

			System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref allDomainsCount);
				flag = true;
			}

			SetupModule(e);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				CleanupAfterFailure(e, ex);
			}
			ThrowTypeInitException(GetMessage((MessageHandle*)e), ex);
		}
		catch
		{
			if (flag)
			{
				CleanupAfterFailure(e, null);
			}
			ThrowTypeInitException(GetMessage((MessageHandle*)e), null);
		}
	}

	/// <summary>
	/// LanguageSupport begins with a MessageHandle, so constructing it allocates that handle, and
	/// DestroyLanguageSupport frees it; the pair must be called in that order.
	/// </summary>
	internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* e)
	{
		AllocMessageHandle((MessageHandle*)e);
		return e;
	}

	internal static unsafe void DestroyLanguageSupport(LanguageSupport* e)
	{
		FreeMessageHandle((MessageHandle*)e);
	}

	/// <summary>
	/// Allocates a normal GCHandle with no target and stores its integer form in e's first 4 bytes;
	/// SetMessage and GetMessage need this slot filled first.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe MessageHandle* AllocMessageHandle(MessageHandle* e)
	{
		IntPtr intPtr = (IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(int*)e = (int)((void*)intPtr);
		return e;
	}

	/// <summary>
	/// Frees the GCHandle and zeroes the slot, so the string it held can be collected; the slot
	/// must not be used again until AllocMessageHandle refills it.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void FreeMessageHandle(MessageHandle* e)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)e = 0;
	}

	/// <summary>
	/// Replaces the handle's target with t; the handle keeps the string alive until it is replaced
	/// or freed.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe MessageHandle* SetMessage(MessageHandle* e, string t)
	{
		MessageHandle* result;
		IntPtr intPtr = new IntPtr(*(int*)e);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Target = (object)t;
		result = e;
		return result;
	}

	/// <summary>
	/// Returns the handle's current target as a string, or null if no message has been set.
	/// </summary>
	internal static unsafe string GetMessage(MessageHandle* e)
	{
		string result;
		IntPtr intPtr = new IntPtr(*(int*)e);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		result = (string)gCHandle.Target;
		return result;
	}

	/// <summary>
	/// Takes the exception record from the first field of the pointer block and compares the
	/// record's first 4 bytes, the exception code, with one fixed value. Only that value leads to
	/// terminate. Every other value falls through, and the result is 0 in all returning cases.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe int CrtUnhandledException(_EXCEPTION_POINTERS* pExPtrs)
	{
		int result;

		EHExceptionRecord* ptr = (EHExceptionRecord*)(*(int*)pExPtrs);
		if (*(int*)ptr != -529697949)
		{
		}
		else
		{
			terminate();
		}
		result = 0;

		return result;
	}

	/// <summary>
	/// Adds AppDomainExit to the per-domain exit list through _atexit_m_appdomain, so it runs when
	/// that list is processed.
	/// </summary>
	internal static unsafe void RegisterAppDomainExit()
	{
		_atexit_m_appdomain((delegate*<void>)(&AppDomainExit));
	}

	/// <summary>
	/// TryInitializeDefaultPrecision and TryInitializeMtAction below perform their step only once
	/// the module is initialised, and return whether it ran.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryInitializeDefaultPrecision()
	{
		bool result = false;
		if (IsModuleInitialized())
		{
			InitializeDefaultPrecision();
			result = true;
		}

		return result;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryInitializeMtAction()
	{
		bool result = false;
		if (IsModuleInitialized())
		{
			InitializeMtAction();
			result = true;
		}

		return result;
	}

	/// <summary>
	/// Initialises the module on demand, then re-checks instead of assuming success, so false means
	/// InitializeModule did not leave the module initialised.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureModuleInitialized()
	{
		if (!IsModuleInitialized())
		{
			InitializeModule();
		}
		bool result = IsModuleInitialized();
		return result;
	}

	/// <summary>
	/// Allocates a 128-byte table, room for 32 four-byte entries, with begin equal to end to mark
	/// it empty. It returns 1 on success and 0 when the module could not be initialised, in which
	/// case no table is allocated.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe int _initatexit_m()
	{
		bool flag = true;
		Debug.Assert(AppDomain.CurrentDomain.IsDefaultAppDomain(), "This function must be called in the default domain");
		int result = 0;
		if (EnsureModuleInitialized() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_m = (delegate*<void>*)((void*)intPtr);
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32u;
			result = 1;
		}

		return result;
	}

	/// <summary>
	/// Same table setup as _initatexit_m for the per-domain list, except that it returns 1 even
	/// when module initialisation failed and no table was allocated.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe int _initatexit_app_domain()
	{
		bool flag = true;
		int result;
		if (EnsureModuleInitialized() == flag)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)((void*)intPtr);
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		result = 1;

		return result;
	}

	/// <summary>
	/// Clears the handle slot before passing it and the value to AssignHandle, so AssignHandle
	/// starts from an empty slot.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe void SetHandle(ObjectHandle* e, object value)
	{
		ObjectHandle* ptr = e;
		*(int*)ptr = 0;
		AssignHandle(ptr, value);
	}

	/// <summary>
	/// A zero slot yields null; otherwise the GCHandle struct itself is boxed and returned, not the
	/// object it refers to.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe ValueType GetHandle(ObjectHandle* e)
	{
		ValueType result;
		if (*(int*)e != 0)
		{
			IntPtr intPtr = new IntPtr(*(int*)e);
			result = (ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(intPtr);
		}
		else
		{
			result = null;
		}
		return result;
	}

	/// <summary>
	/// The module is identified through the ThisModule type, so tokens resolved against it must
	/// come from this same module.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		ModuleHandle moduleHandle = typeof(ThisModule).Module.ModuleHandle;

		return moduleHandle;
	}

	/// <summary>
	/// Treats the pointer value as a metadata method token, resolves it in this module and returns
	/// the method's native entry point; the token is truncated to int first.
	/// </summary>
	[DebuggerStepThrough]
	internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		delegate*<void*> result;
		IntPtr functionPointer;
		RuntimeMethodHandle runtimeMethodHandle;
		ModuleHandle moduleHandle = GetThisModuleHandle();
		runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		functionPointer = runtimeMethodHandle.GetFunctionPointer();
		result = (delegate*<void*>)((void*)functionPointer);

		return result;
	}
}
