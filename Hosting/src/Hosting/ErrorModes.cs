/*
 * Wraps the Win32 process-wide and per-thread error-mode calls so callers can switch individual
 * flags on or off without disturbing the rest. Each helper reads the current mask, combines it
 * with the requested bits and writes the result back.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using WinFileHandle = Microsoft.Win32.SafeHandles.SafeFileHandle;

namespace Hosting
{
	[ComVisible(false)]
	public static class ErrorModes
	{
		[Flags]
		public enum Modes: uint
		{
			SystemDefault = 0,
			FailCriticalErrors = 1,
			NoGPFFaultErrorBox = 2,
			NoAlignmentFaultExcept = 4,
			NoOpenFileErrorBox = 0x8000
		};

		[DllImport("KERNEL32.dll")]
		private static extern Modes SetErrorMode( Modes mode );

		[DllImport("KERNEL32.dll")]
		public static extern Modes GetErrorMode();

		[DllImport("KERNEL32.dll")]
		private static extern Boolean SetThreadErrorMode( Modes mode, out Modes oldMode );

		[DllImport("KERNEL32.dll")]
		public static extern Modes GetThreadErrorMode();


		public static void AddErrorModes( Modes mode )
		{
			var current = GetErrorMode();
			// OR adds bits: a current mode of 0x1 with 0x8000 requested becomes 0x8001. The
			// previous mode that SetErrorMode returns is discarded.
			SetErrorMode( current | mode );
		}

		public static void RemoveErrorModes( Modes mode )
		{
			var current = GetErrorMode();
			// AND with the complement clears only the given bits: 0x8003 with mode 0x2 leaves
			// 0x8001.
			SetErrorMode( current & ~mode );
		}

		public static Boolean AddThreadErrorModes( Modes mode )
		{
			var current = GetThreadErrorMode();
			Modes old;
			// Returns the Win32 success flag; the prior thread mode is ignored.
			return SetThreadErrorMode( current | mode, out old );
		}

		public static Boolean RemoveThreadErrorModes( Modes mode )
		{
			var current = GetThreadErrorMode();
			Modes old;
			return SetThreadErrorMode( current & ~mode, out old );
		}
	}
}
