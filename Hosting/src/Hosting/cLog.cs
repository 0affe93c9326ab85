using System;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.Management;
using System.Collections;
using System.Text;
using Microsoft.Win32;

namespace Hosting
{
	/// <summary>
	/// Writing log file
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public static class cLog
	{
		#region	member variable

		/// <summary>
		/// Type of first log
		/// </summary>
		private enum LogInitialType
		{
			CREATE_NEW,
			APPEND,
			CHANGE_LOG_FILE_NAME,
		}

		/// <summary>
		/// Writing log instance
		/// </summary>
		private static TextWriter	m_tw = null;

		/// <summary>
		/// Filename of output log
		/// </summary>
		private static string	m_sFilename;

		internal static string Filename { get { return m_sFilename; } }

		/// <summary>
		/// Flag : is sent error report
		/// </summary>
		private static bool	bIsSentErrorReport;

		/// <summary>
		/// Flag : is sent log report
		/// </summary>
		private static bool	bIsSentLogReport;

		#endregion

		#region	functions : class initializere

		/// <summary>
		/// Initialize class
		/// </summary>
		static cLog(){
			m_sFilename = @"launcher.log";
			bIsSentErrorReport = false;
			bIsSentLogReport = false;

			// コマンドライン文字列とコマンドライン引数を、既存のストリーム作成方法を変更するかどうか
			string[]	sArgs = System.Environment.GetCommandLineArgs();
			// Arguments are compared case-insensitively and the last matching one wins, so
			// "-restart_done -patchtest" selects patchtest.log.
			LogInitialType eLogInitialType = LogInitialType.CREATE_NEW;
			foreach( string sArg in sArgs ){
				switch( sArg.ToLower() ){
				case "-restart_start":
				case "-restart_done":
					eLogInitialType = LogInitialType.APPEND;
					break;

				case "-patchtest":
					eLogInitialType = LogInitialType.CHANGE_LOG_FILE_NAME;
					break;
				}
			}

			switch( eLogInitialType ){
			// A fresh run moves the previous log aside and records system diagnostics once, at the
			// top of the new file.
			case LogInitialType.CREATE_NEW:
				Open();
				WriteDiagnoseMessages();
				break;

			// A restarted run keeps writing to the same file and skips diagnostics, so one log
			// covers both runs.
			case LogInitialType.APPEND:
				Open( true );
				break;

			// Must be set before Open, which reads m_sFilename; no diagnostics are written to this
			// file.
			case LogInitialType.CHANGE_LOG_FILE_NAME:
				m_sFilename = @"patchtest.log";
				Open();
				break;

			default:
				Open();
				break;
			};
		}

		/// <summary>
		/// Calls to this method are compiled out unless DEBUG is defined; the caller's flag then
		/// keeps whatever value it had before the call.
		/// </summary>
		[Conditional("DEBUG")]
		private static void IsDebugMode(ref bool bIsValue)
		{
			bIsValue = true;
		}

		[Conditional("SKIP_DIAGNOSE")]
		private static void IsTestMode(ref bool bIsValue)
		{
		}

		/// <summary>
		/// Writing log tool(Initialize)
		/// </summary>
		public static TextWriter Out{
			// Null until a log file opens, and null again after Close.
			get{
				return m_tw;
			}
		}

		#endregion

		#region	functions : open log

		/// <summary>
		/// Open log file
		/// </summary>
		/// <returns>true:success
		/// false:fail</returns>
		public static bool Open()
		{
			return Open( false );
		}

		/// <summary>
		/// Open log file
		/// </summary>
		/// <param name="bAppend">true:when file exist do not move file on directory(append write)</param>
		/// <returns>true:success
		/// false:fail</returns>
		public static bool Open( bool bAppend )
		{
			// ファイル存在チェック
			try{
				// 追記フラグ時はファイルを移動しない
				if( !bAppend && File.Exists( m_sFilename ) ){
					// ファイルを移動する(旧ファイルは削除しない)
					if( !cGlobals.MoveFile( m_sFilename, m_sFilename + @".1", true ) ){
						// Returning here skips Append, so no new writer is opened.
						return false;
					}
				}

				Append( m_sFilename );
			}catch( Exception e ){
				// Write still echoes to the console when no file writer could be opened.
				cLog.Write( e.ToString() );
				return false;
			}
			return true;
		}

		/// <summary>
		/// File append path
		/// </summary>
		/// <param name="sFileName">Appending file name</param>
		/// <returns></returns>
		public static bool Append( string	sFileName )
		{
			// 新しく開く
			try{
				// Synchronized makes each single call thread-safe; callers that must keep several
				// lines together also lock m_tw.
				m_tw = TextWriter.Synchronized( File.AppendText(sFileName) );
				// An empty entry, only time and thread id, separates this session from earlier
				// ones in an appended file.
				Write( @"" );
				Write( @"open " + sFileName);

				Write( @"Assembly:" + cGlobals.GetAssembly().Name );
				Write( @"Version:" + cGlobals.GetAssembly().Version.ToString() );
				Write( @"FileVersion:" + cGlobals.GetAssemblyFileVersion() );
				Write( @"File Description:" + cGlobals.GetAssemblyFileDescription() );
			}catch( Exception e ){
				cLog.Write( e.ToString() );
				return false;
			}

			return true;
		}
		#endregion

		#region	functions : writing log(function : write other)

		/// <summary>
		/// Send file contents to output log
		/// </summary>
		public static void Flush()
		{
			try{
				// Only IOException is caught here; other exceptions reach the caller.
				if( m_tw != null ){
					m_tw.Flush();
				}
			}catch( System.IO.IOException e ){
				cMessageBoxEx.Show( e.ToString(), cMessageBoxEx.etID_BUTTON_TYPE.OK, MessageBoxIcon.Error );
			}

		}

		/// <summary>
		/// Close file
		/// </summary>
		public static void Close()
		{
			if( m_tw != null ){
				m_tw.Close();
				// Later Write calls then go to the console only, and Warning and Error write
				// nothing until Open runs again.
				m_tw = null;
			}
		}

		/// <summary>
		/// Send a blank line
		/// </summary>
		/// <param name="nCount">Line count</param>
		public static void LineSpace( int nCount )
		{
			try{
				if( m_tw != null ){
					lock( m_tw ){
						// A count of zero or less writes nothing.
						for( int i = 0; i < nCount; i++ ) {
							m_tw.WriteLine(@"");

							// Write message out to console if console exists
							if (cWin32Dll.IsActiveConsole) {
								Console.WriteLine("");
							}
						}
					}
				}
			}catch( Exception e ){
				Warning( e.ToString() );
			}
		}

		/// <summary>
		/// Acquisition of thread name
		/// </summary>
		/// <returns></returns>
		static private string GetTimeThread()
		{
			// Prefix of every entry: local long time, OS thread id and a space, e.g. "14:05:09
			// 5120 "; the time format follows the current culture.
			return System.DateTime.Now.ToLongTimeString() + " " + AppDomain.GetCurrentThreadId().ToString() + " ";
		}

		/// <summary>
		/// Write to console
		/// </summary>
		/// <param name="sMessage"></param>
		static private void ConsoleWrite(string sMessage)
		{
			// Any console failure, a null message included, is swallowed so that file logging
			// still happens.
			try {
				if (cWin32Dll.IsActiveConsole) {
					ConsoleColor defaultColor = Console.ForegroundColor;

					// Tags are matched anywhere in the text and WARNING is tested first, so a
					// message holding both prints yellow.
					if (sMessage.Contains("WARNING:")) {
						Console.ForegroundColor = ConsoleColor.Yellow;
					}
					else if (sMessage.Contains("ERROR:")) {
						Console.ForegroundColor = ConsoleColor.Red;
					}

					Console.WriteLine(GetTimeThread() + sMessage);
					// Restores the prior color so the next line is not tinted.
					Console.ForegroundColor = defaultColor;
				}
			}
			catch (Exception) {
				// nothing...
			}
		}

		/// <summary>
		/// Write text on file and console
		/// </summary>
		/// <param name="sMessage">Information message</param>
		public static void Write( string sMessage )
		{
			ConsoleWrite(sMessage);

			if ( m_tw != null )	{
				// Monitor locks are re-entrant, so callers already holding m_tw can call Write.
				lock (m_tw) {
					// Not flushed here; the text reaches disk on Flush, on Close, or when the
					// buffer fills.
					m_tw.WriteLine(GetTimeThread() + sMessage);
				}
			}
		}

		/// <summary>
		/// Write warning message out log file
		/// </summary>
		/// <param name="sMessage">Warning message</param>
		public static void Warning( string sMessage )
		{
			// Add warning tag ahead of message lead
			string	sWMessage = @"WARNING: " + sMessage;

			// Unlike Write, nothing is echoed to the console while no file is open.
			if( m_tw != null ){
			
				lock( m_tw )
				{
					Write( sWMessage );
					// Flushed at once so the warning is on disk even if the process ends right
					// after.
					Flush();
				}
			}
		}

		/// <summary>
		/// Write error message out log file
		/// </summary>
		/// <param name="sMessage">Error message</param>
		public static void Error( string sMessage )
		{
			Error(sMessage, null);
		}

		/// <summary>
		/// Write error message out log file
		/// </summary>
		/// <param name="ex">Exception</param>
		public static void Error(Exception ex, string miniDumpFilePath)
		{
			// Add error tag ahead of message lead
			string	sWMessage = @"ERROR: " + ex.Message;

			if( m_tw != null ){
			
				lock( m_tw )
				{
					Write( sWMessage );
					// An exception that was created but never thrown has no stack trace, so the
					// current call stack is logged instead.
					if (string.IsNullOrEmpty(ex.StackTrace)) {
						WriteStackFrame();
					}
					else {
						Write(ex.StackTrace);
					}
					Flush();

					// Runs while m_tw is locked; ReportError launches the tool at most once per
					// process.
					ReportError(ex.ToString(), "", miniDumpFilePath);
				}
			}
		}

		/// <summary>
		/// Write error message out log file
		/// </summary>
		/// <param name="sMessage">Error message</param>
		public static void Error( string sMessage, string miniDumpFilePath )
		{
			// Add error tag ahead of message lead
			string	sWMessage = @"ERROR: " + sMessage;

			if( m_tw != null ){
			
				lock( m_tw )
				{
					Write( sWMessage );
					WriteStackFrame();
					Flush();

					ReportError(sMessage, "", miniDumpFilePath);
				}
			}
		}

		#endregion

		#region	functions : __File__ macro functoin

		/// <summary>
		/// __File__ macro functoin
		/// </summary>
		/// <param name="nFrame">Index of the stack frame</param>
		/// <returns></returns>
		public static string __FILE__( int nFrame )
		{
			// Frame 0 is this method, so 1 names the caller; without debug symbols the file name
			// is null.
			return new System.Diagnostics.StackTrace( true ).GetFrame( nFrame ).GetFileName();
		}

		/// <summary>
		/// __Line__ macro functoin
		/// </summary>
		/// <param name="nFrame">Index of the stack frame</param>
		/// <returns></returns>
		public static int __LINE__( int nFrame )
		{
			// Frame 0 is this method; without debug symbols the line number is 0.
			return new System.Diagnostics.StackTrace( true ).GetFrame( nFrame ).GetFileLineNumber();
		}
		#endregion

		#region	functions : write stack frame

		/// <summary>
		/// Write stack frame on log file
		/// </summary>
		private static void WriteStackFrame()
		{
			try{
				StringBuilder	sb = new StringBuilder();

				StackTrace	stackTrace = new StackTrace(true);
				StackFrame[]	stackFrames = stackTrace.GetFrames();
				for( int i = 0; i < stackFrames.Length; ++i )
				{
					// Frames 0 and 1 are this method and its direct caller, so output starts above
					// the Error or WarningWithStackFrame call that asked for it.
					if( 2 <= i ){
						StackFrame	stackFrame = stackFrames[i];
						MethodBase	methodBase = stackFrame.GetMethod();
						{
							// One line per frame, e.g. "Hosting.cFoo.Run(System.String sPath)
							// ->cFoo.cs:42"; the file part appears only when symbols give a file
							// name.
							sb.AppendFormat( "{0}.{1}", methodBase.DeclaringType, methodBase.Name );

							ParameterInfo[]	parameterInfos = methodBase.GetParameters();
							sb.AppendFormat( "(" );
							for( int j = 0; j < parameterInfos.Length; ++j )
							{
								sb.AppendFormat( "{0} {1}", parameterInfos[j].ParameterType.ToString(), parameterInfos[j].Name );
								if( parameterInfos.Length > j + 1 )
									sb.AppendFormat( ", " );
							}
							sb.AppendFormat( ")" );

							string	sFileName = System.IO.Path.GetFileName( stackFrame.GetFileName() );
							if( null != sFileName && 0 < sFileName.Length )
								sb.AppendFormat( " ->{0}:{1}", sFileName, stackFrame.GetFileLineNumber() );
							sb.AppendLine();
						}
					}
				}
				sb.AppendLine();
				// The whole trace goes out as one entry, with a single time prefix.
				cLog.Write(sb.ToString());
			}catch( Exception e ){
				Write( @"ERROR: " + e.ToString() );
			}
		}

		/// <summary>
		/// Print warning message out log file
		/// </summary>
		/// <param name="sMsg">string</param>
		public static void WarningWithStackFrame( string sMsg )
		{
			if( m_tw != null ){
			
				// The lock is held across all three calls so Write calls from other threads, which
				// take the same lock, cannot land between the warning and its stack.
				lock( m_tw )
				{
					Warning( sMsg );
					WriteStackFrame();
					Flush();
				}
			}
		}
		#endregion

		#region	functions : write diagnose message

		/// <summary>
		/// Print diagnosis message(UserName)
		/// </summary>
		private static void StartDiagnoseMessageUserName()
		{
			try{
				ArrayList psFoundList = new ArrayList();
				psFoundList.Add("UserName");
				foreach (PropertyData o in new cOSInfoWMI.Win32_ComputerSystem().GetWMI(psFoundList)) {
					Write(o.Name + ": " + o.Value);
				}
			}catch( Exception e ){
				// Diagnostic failures become warnings and never stop startup.
				Warning( e.Message );
			}
		}

		/// <summary>
		/// Print diagnosis message(UAC)
		/// </summary>
		private static void StartDiagnoseMessageUAC()
		{
			try{
				// if regest success 
				if (cModifyRegistry.IsExistSubKey(
					Registry.LocalMachine,
					@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System"))
				{
					// read registry
					object obj = (new cModifyRegistry()).Read(
						Registry.LocalMachine,
						@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System",
						@"EnableLUA"
					);

					// if read success
					if (obj != null)
					{
						int	nUacValue = cConvertType.Value<int>(obj.ToString());
						string	sRegKetValue = "User Access Control";
						// EnableLUA greater than zero counts as enabled, e.g. 1 gives "User Access
						// Control Enable: 1"; a missing key or value writes nothing.
						if( 0 < nUacValue )
							sRegKetValue += " Enable: ";
						else
							sRegKetValue += " Disable: ";

						// Write output log
						Write(sRegKetValue + nUacValue.ToString());
					}
				}
			}catch( Exception e ){
				Warning( e.ToString() );
			}
		}

		/// <summary>
		/// Send diagnostic information to diagnosis log first
		/// </summary>
		private static void WriteDiagnoseMessages()
		{
			StartDiagnoseMessages();
		}

		/// <summary>
		/// Send diagnostic information to diagnosis log at start
		/// </summary>
		private static void StartDiagnoseMessages()
		{
			// Start date and time
			Write(@"[ZALTALIA Launcher] " + System.DateTime.Now.ToLongDateString() + ", " + System.DateTime.Now.ToLongTimeString());

			// Start message : User name
			StartDiagnoseMessageUserName();

			// Start message : UAC
			StartDiagnoseMessageUAC();

			// Entries print in list order, each through Write, so they share the normal line
			// prefix.
			ArrayList oWMIList = new ArrayList();

			// 1) Information of OS
			oWMIList.Add(new cOSInfoWMI.Win32_OperatingSystem());

			// 2) Information of CPU
			oWMIList.Add(new cOSInfoWMI.Win32_Processor());

			// 3) Machine information
			oWMIList.Add(new cOSInfoWMI.Win32_ComputerSystem());

			// 5) Information of Network card
			oWMIList.Add(new cOSInfoWMI.Win32_NetworkAdapterConfiguration());

			// 6) Information of hard disk
			oWMIList.Add(new cOSInfoWMI.Win32_LogicalDisk());

			// 9) Information of video display card 
			oWMIList.Add(new cOSInfoWMI.Win32_VideoController());

			// 10) Information of sound card
			oWMIList.Add(new cOSInfoWMI.Win32_SoundDevice());

			foreach (cOSInfoWMI.IWin32 ele in oWMIList) {
				ele.Print(new cOSInfoWMI.IWin32.PrintDelegate(Write));
			}

			// Send to output log
			Flush();
		}

		/// <summary>
		/// Add summary information for report log
		/// </summary>
		/// <param name="sSummary">Using at strings to guarantee uniqueness</param>
		/// <returns></returns>
		private static string AddSummaryDetail( string sSummary )
		{
			// Only the date is added, no time of day.
			return @"[ZALTALIA Launcher] " + sSummary + @": " + DateTime.Now.ToLongDateString();
		}

		/// <summary>
		/// Make a value safe to place between double quotes of a command line
		/// </summary>
		/// <param name="sValue">Value</param>
		/// <returns></returns>
		private static string EscapeArgument( string sValue )
		{
			// Double quotes become single quotes so a value cannot close its quoted argument
			// early, e.g. say "hi" becomes say 'hi'; null passes through.
			return ( null == sValue ) ? sValue : sValue.Replace( @"""", @"'" );
		}

		/// <summary>
		/// Send report
		/// </summary>
		/// <param name="sSummary">Using at Report bugs. Brief introduction of report</param>
		/// <param name="sDescription">Using at Report bugs. Detailed introduction of report</param>
		private static void ReportError( string sSummary, string sDescription, string miniDumpFilePath = null )
		{
			// At most one error report per process; the flag stays false while URL or reporter is
			// unset, so a later error can still send once they are set.
			if( !bIsSentErrorReport ) {
				string	sAddSummary = AddSummaryDetail( sSummary );
				if( null != cPatcherSettings.m_sCrashReportURL && 0 < cPatcherSettings.m_sCrashReportURL.Length
					&& null != cPatcherSettings.m_sCrashReportReporter && 0 < cPatcherSettings.m_sCrashReportReporter.Length
					&& null != sAddSummary && 0 < sAddSummary.Length
					){
					string	sReportArgs = @" -url """ + cPatcherSettings.m_sCrashReportURL +
						@""" -type error -reporter """ + cPatcherSettings.m_sCrashReportReporter + @""" -summary """ + EscapeArgument( sAddSummary ) + @"""" +
						(((null != sDescription && 0 <sDescription.Length)) ? @" -description """ + EscapeArgument( sDescription ) + @"""" : "") +
                        @" -file ""launcher.log""";

					// A minidump goes as a second -file argument after launcher.log.
					if (!string.IsNullOrWhiteSpace(miniDumpFilePath)) {
						sReportArgs = sReportArgs + string.Format(@" -file ""{0}""", EscapeArgument( miniDumpFilePath ));
					}

					Report( @"REPORT BUG", sAddSummary, sDescription, sReportArgs );
					// Set even when the tool failed to start, since Report handles its own
					// exceptions.
					bIsSentErrorReport = true;
				}
			}
		}

		/// <summary>
		/// Send report
		/// </summary>
		/// <param name="sSummary">Using at Report bugs. Brief introduction of report</param>
		/// <param name="sDescription">Using at Report bugs. Detailed introduction of report</param>
		public static void ReportLog( string sSummary, string sDescription )
		{
			// Tracked apart from error reports, so one log report and one error report can each be
			// sent.
			if( !bIsSentLogReport ) {
				string	sAddSummary = AddSummaryDetail( sSummary );
				if( null != cPatcherSettings.m_sLogReportURL && 0 < cPatcherSettings.m_sLogReportURL.Length
					&& null != cPatcherSettings.m_sLogReportReporter && 0 < cPatcherSettings.m_sLogReportReporter.Length
					&& null != sAddSummary && 0 < sAddSummary.Length
					){
					// A null description yields an empty quoted argument, since EscapeArgument
					// returns null and string concatenation treats it as empty.
					string	sReportArgs = @" -url """ + cPatcherSettings.m_sLogReportURL +
						@""" -type log -reporter """ + cPatcherSettings.m_sLogReportReporter + @""" -summary """ + EscapeArgument( sAddSummary ) + @"""" +
						@" -description """ + EscapeArgument( sDescription ) + @"""" +
                        @" -file ""launcher.log"" -quiet";

					Report( @"REPORT LOG", sAddSummary, sDescription, sReportArgs );
					bIsSentLogReport = true;
				}
			}
		}

		/// <summary>
		/// Send report
		/// </summary>
		/// <param name="sSummary">Using at Report bugs. Brief introduction of report</param>
		/// <param name="sDescription">Using at Report bugs. Detailed introduction of report</param>
		/// <param name="sArgs">Using at Report bugs. Argument of option</param>
		private static void Report( string Title, string sSummary, string sDescription, string sArgs )
		{
			try{
				// The full command line is logged and flushed before the tool starts, so the
				// launcher.log it attaches already holds this entry.
				Write(string.Format("{0}:{1}:{2}:{3}", Title, sSummary, sDescription, sArgs));
				Flush();
				Process.Start( cGlobals.BUG_REPORT_FILE_NAME, sArgs );
			}catch( Exception e ){
				// A failed launch, such as a missing report tool, is only logged.
				Warning( Title + @": Stop processing: " + e.ToString() );
			}
		}
		#endregion
	}
}
