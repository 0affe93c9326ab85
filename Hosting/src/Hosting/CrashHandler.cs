/*
 * Writes a minidump of the running process into the user's temp folder and returns the file's
 * path. Any failure is swallowed, so callers only ever see a path or null.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace Hosting
{
	[ComVisible(false)]
	public static class CrashHandler
	{
		
		public static String CreateMiniDump()
		{
			try
			{
				/* Setup minidump path and dump the memory space */
				var utcNow = DateTime.UtcNow;
				// Fields are not zero-padded, so hour 9, minute 5 and second 3 appear as 9-5-3.
				var DumpFileName = string.Format("STFULauncher_MD_{0}-{1}-{2}_{3}-{4}-{5}UTC.mdmp",
					utcNow.Year, utcNow.Month, utcNow.Day, utcNow.Hour, utcNow.Minute, utcNow.Second);

				var DumpFilePath = Path.Combine(Path.GetTempPath(), DumpFileName);
				using (FileStream stream = File.OpenWrite(DumpFilePath))
				{
					MiniDump.Write(stream.SafeFileHandle, MiniDump.Option.WithThreadInfo, MiniDump.ExceptionInfo.Present);
				}
				
				return DumpFilePath;
			}
			catch (Exception)
			{
				// Any exception, from the path, the file or the dump writer, yields null instead
				// of propagating.
				return null;
			}
		}
	}
}
