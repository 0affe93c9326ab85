/*
 * Writes a minidump of this process into an already open file through dbghelp's MiniDumpWriteDump.
 * The dump records the calling thread and, on request, the exception being handled, and Write
 * answers with the native call's result.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Hosting
{
	/// <summary>
	/// Writes a dump of this process through dbghelp's MiniDumpWriteDump.
	/// </summary>
	[ComVisible(false)]
	public static class MiniDump
	{
		/// <summary>
		/// Flags combine, so WithDataSegs | WithHandleData passes 0x5.
		/// </summary>
		[Flags]
		public enum Option : uint
		{
			Normal = 0x00000000,
			WithDataSegs = 0x00000001,
			WithFullMemory = 0x00000002,
			WithHandleData = 0x00000004,
			WithThreadInfo = 0x00001000,
		}

		/// <summary>
		/// With Present, Write must run while an exception is being handled for the dump to carry
		/// its pointers.
		/// </summary>
		public enum ExceptionInfo
		{
			None,
			Present
		}

		[StructLayout(LayoutKind.Sequential, Pack = 4)]
		private struct MINIDUMP_EXCEPTION_INFORMATION
		{
			public uint ThreadId;
			public IntPtr ExceptionPointers;
			public int ClientPointers;
		}

		/// <summary>
		/// SetLastError lets a caller read Marshal.GetLastWin32Error after a false answer.
		/// </summary>
		[DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
		private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType, ref MINIDUMP_EXCEPTION_INFORMATION expParam, IntPtr userStreamParam, IntPtr callbackParam);

		[DllImport("KERNEL32.dll")]
		private static extern uint GetCurrentThreadId();

		public static bool Write(SafeHandle fileHandle, Option options, ExceptionInfo exceptionInfo)
		{
			Process currentProcess = Process.GetCurrentProcess();
			MINIDUMP_EXCEPTION_INFORMATION exp;
			// This is the native thread id, not the managed one.
			exp.ThreadId = GetCurrentThreadId();
			exp.ClientPointers = 0;
			exp.ExceptionPointers = (exceptionInfo == ExceptionInfo.Present) ? Marshal.GetExceptionPointers() : IntPtr.Zero;
			return MiniDumpWriteDump(currentProcess.Handle, (uint)currentProcess.Id, fileHandle, (uint)options, ref exp, IntPtr.Zero, IntPtr.Zero);
		}
	}
}
