using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Diagnostics;// Win32API call

namespace Hosting
{
	/// <summary>
	/// Message box whose button labels come from cLocalizationTable, set through a CBT hook on the
	/// calling thread that exists only while Show runs.
	/// </summary>
	internal class cMessageBoxEx
	{
		// Button type
		public enum etID_BUTTON_TYPE
		{
			/// <summary>
			/// Each value equals its MessageBoxButtons value so Show can cast it directly.
			/// </summary>
			OK						= (int)MessageBoxButtons.OK,					// the message box will show one button: OK
			OKCancel				= (int)MessageBoxButtons.OKCancel,			// the message box will show 2 buttons: OK, Cancel
			AbortRetryIgnore		= (int)MessageBoxButtons.AbortRetryIgnore,	// the message box will show 3 buttons: Abort, Retry, Ignore
			YesNoCancel				= (int)MessageBoxButtons.YesNoCancel,		// the message box will show 3 buttons: Yes, No, Cancel
			/// <summary>
			/// Uses YesNo, so the two buttons carry the Yes and No control ids, 6 and 7.
			/// </summary>
			REBOOT_Now_Later		= (int)MessageBoxButtons.YesNo,		// the message box will show 2 buttons: Now - Later
			RetryCancel				= (int)MessageBoxButtons.RetryCancel,		// the message box will show 2 buttons: Retry , Cancel
		}

		// Send id-button
		public enum etID_BUTTON
		{
			/// <summary>
			/// Values are the standard message box button control ids, which equal the DialogResult
			/// values.
			/// </summary>
			OK						= (int)DialogResult.OK,
			CANCEL					= (int)DialogResult.Cancel,
			ABORT					= (int)DialogResult.Abort,
			RETRY					= (int)DialogResult.Retry,
			IGNORE					= (int)DialogResult.Ignore,
			/// <summary>
			/// Ignore is 5, so this is 6, the Yes id, and REBOOT_LATER is 7, the No id; a Yes or No
			/// result therefore casts to these two.
			/// </summary>
			REBOOT_NOW				= ((int)DialogResult.Ignore + 1) ,
			REBOOT_LATER			= ((int)DialogResult.Ignore + 2) ,
		}

		/// <summary>
		/// WindowsHook処理処理を実装したカスタムメソッドのデリゲート：
		/// WH_MSGFILTER, WH_CBT などで使用される
		/// </summary>
		private delegate int HookProc( int nCode, IntPtr wParam, IntPtr lParam );

		// 静的メンバー : 
		// 
		// HookProc メソッドの参照
		private static HookProc m_dlgHookProc;

		// 定数(WindowsProceduresHookObject) : 
		/// <summary>
		/// Installs a hook procedure that is called for CBT (Computer
		/// Based Training) events, such as window creating and
		/// destroying, and window activating and deactivating,
		/// window moving and resizing. or by some other application.
		/// It is useful for getting information about creatoin and activate.
		/// </summary>
		private const long	WH_CBT			= 5;

		// Parameter of set WH_CBT 
		private const long	HCBT_ACTIVATE	= 5;

		/// <summary>
		/// Handle of the hook installed by the Show call in progress; one shared field, so only one
		/// hook is tracked at a time.
		/// </summary>
		private static int	m_hHook			= 0;

        /// <summary>
        /// SetWindowsHookEx needs the native thread id, not the managed one.
        /// </summary>
        [DllImport("KERNEL32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int CallNextHookEx(
			int idHook, int nCode,
			IntPtr wParam, IntPtr lParam );
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool UnhookWindowsHookEx(
			int idHook );
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int SetWindowsHookEx(
			int idHook,HookProc lpfn,IntPtr hInstance,int threadId );
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool SetDlgItemText(
			IntPtr hWnd, int nIDDlgItem, string lpString ); 
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool GetDlgItemText(
			IntPtr hWnd, int nIDDlgItem, ref string lpString, int nMaxCount ); 

		/// <summary>
		/// (WindowsProceduresHookObject) : WinAPI implementation procedure
		/// </summary>
		/// <param name="nCode"></param>
		/// <param name="wParam"></param>
		/// <param name="lParam"></param>
		/// <returns></returns>
		private static int DialogHookProc( int nCode, IntPtr wParam, IntPtr lParam )
		{
			// A negative code must be passed on without processing.
			if ( nCode < 0 ) { return CallNextHookEx( m_hHook, nCode, wParam, lParam ); }

			// 対象ウィンドウのアクティベーションが拡張される
			if ( nCode == HCBT_ACTIVATE )
			{
				// For HCBT_ACTIVATE, wParam is the window being activated; ids the box lacks just
				// fail, so every label can be set on any box.
				SetDlgItemText( wParam, (int)etID_BUTTON.OK, cLocalizationTable.OK );
				SetDlgItemText( wParam, (int)etID_BUTTON.CANCEL, cLocalizationTable.Cancel );
				SetDlgItemText( wParam, (int)etID_BUTTON.ABORT, cLocalizationTable.Abort );
				SetDlgItemText( wParam, (int)etID_BUTTON.RETRY, cLocalizationTable.Retry );
				SetDlgItemText( wParam, (int)etID_BUTTON.IGNORE, cLocalizationTable.Ignore );
				SetDlgItemText( wParam, (int)etID_BUTTON.REBOOT_NOW, cLocalizationTable.RebootNow );
				SetDlgItemText( wParam, (int)etID_BUTTON.REBOOT_LATER, cLocalizationTable.RebootLater );
			}
			return CallNextHookEx( m_hHook, nCode, wParam, lParam );
		}

		/// <summary>
		/// (WindowsProceduresHookObject) : WinAPI implementation procedure[ OnlyOneMessageBox ]
		/// </summary>
		/// <param name="nCode"></param>
		/// <param name="wParam"></param>
		/// <param name="lParam"></param>
		/// <returns></returns>
		private static int DialogHookProcOnlyOneMessageBox( int nCode, IntPtr wParam, IntPtr lParam )
		{
			if ( nCode < 0 ) { return CallNextHookEx( m_hHook, nCode, wParam, lParam ); }

			// 対象ウィンドウのアクティベーションが拡張される
			if ( nCode == HCBT_ACTIVATE )
			{
				// Relabels OK plus the Yes and No ids used by REBOOT_Now_Later.
				SetDlgItemText( wParam, (int)etID_BUTTON.OK, cLocalizationTable.OK );
				SetDlgItemText( wParam, (int)etID_BUTTON.REBOOT_NOW, cLocalizationTable.RebootNow );
				SetDlgItemText( wParam, (int)etID_BUTTON.REBOOT_LATER, cLocalizationTable.RebootLater );
			}

			return CallNextHookEx( m_hHook, nCode, wParam, lParam );
		}

		/// <summary>
		/// Display message box
		/// Chang separate form by UI theme
		/// </summary>
		/// <param name="strMsg">Message</param>
		/// <param name="eButtonType">Button Type</param>
		/// <param name="eIcon">Icon</param>
		/// <param name="eDefaultButton">Default button</param>
		/// <returns>Send id-button</returns>
		public static etID_BUTTON Show( string strMsg, etID_BUTTON_TYPE eButtonType, MessageBoxIcon eIcon, MessageBoxDefaultButton eDefaultButton )
		{
			DialogResult	eResult					= DialogResult.None;

			try
			{
				switch( eButtonType ){
				case etID_BUTTON_TYPE.OK:
					// Kept in a static field so the delegate is not collected while the native
					// hook still points to it.
					m_dlgHookProc = new HookProc( DialogHookProcOnlyOneMessageBox );
					break;

				default:
					m_dlgHookProc = new HookProc( DialogHookProc );
					break;
				};

				// Hooked on the current thread before MessageBox.Show, because the box is created
				// and activated inside that call.
				m_hHook = SetWindowsHookEx
							(
								(int)WH_CBT,
								m_dlgHookProc,
								(IntPtr)0,
								(int)GetCurrentThreadId()
							);

				// Confirm message
				eResult = MessageBox.Show( strMsg , @"ZALTALIA Launcher", (MessageBoxButtons)eButtonType, eIcon, eDefaultButton );

				cLog.Warning( cLocalization.ExchangeWords( strMsg, false ) );

				// Yes on the reboot prompt starts a restart after 10 seconds.
				if( etID_BUTTON_TYPE.REBOOT_Now_Later == eButtonType && DialogResult.Yes == eResult ){
					Process.Start( @"Shutdown", @"-r -t 10" );
				}
			}catch( Exception e ){ 
				cLog.Warning( e.ToString() );
			}
			finally
			{
				// Released even when showing the box throws.
				UnhookWindowsHookEx( m_hHook );
			}

			cLog.Write( @"User Selected Button as [" + eResult.ToString() + @"] " );

			// Stays None (0), which matches no etID_BUTTON member, if an exception came before the
			// box returned.
			return (etID_BUTTON)eResult;
		}

		/// <summary>
		/// Overload : Show
		/// Call other version. Point of difference : DefaultButton Value not transferred)
		/// </summary>
		/// <param name="strMsg"></param>
		/// <param name="eButtonType"></param>
		/// <param name="eIcon"></param>
		/// <returns></returns>
		public static etID_BUTTON Show( string strMsg, etID_BUTTON_TYPE eButtonType, MessageBoxIcon eIcon )
		{
			// Defaults to the first button.
			return Show( strMsg, eButtonType, eIcon, MessageBoxDefaultButton.Button1 );
		}
	}
}
