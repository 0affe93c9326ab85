/*
 * Opens and closes a console window for the process through kernel32 calls, with m_IsActiveConsole
 * making repeated StartConsole or EndConsole calls do nothing. StartConsole allocates the console,
 * registers a control handler that logs and flushes on console events, and hooks Ctrl+C so that it
 * exits the process with code 1. EndConsole can wait for a key, then removes both hooks and frees
 * the console. Errors in either path are logged as warnings and not rethrown.
 */
using System;
using System.Runtime.InteropServices;

namespace Hosting
{
    [ComVisible(false)]
    public class cWin32Dll
    {

        private static bool m_IsActiveConsole = false;
        // Kept in a static field so the delegate is not collected while the console still points
        // to it.
        private static HandlerRoutine m_Handler = new HandlerRoutine(ConsoleCtrlCheck);

        /// <summary>
        /// The values follow the Win32 console control codes 0, 1, 2, 5 and 6, so LOGOFF must be
        /// set explicitly to skip the gap.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT,
            CTRL_CLOSE_EVENT,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT
        }

        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        [DllImport("KERNEL32.dll")]
        static extern bool AllocConsole();
        [DllImport("KERNEL32.dll")]
        static extern bool FreeConsole();
        [DllImport("kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        private static bool ConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            cLog.Write("Console: END >");
            cLog.Flush();

            // Returning true marks the event as handled, so later handlers in the chain are not
            // called for it.
            return true;
        }

        public static void StartConsole()
        {
            try
            {
                if (!m_IsActiveConsole)
                {
                    AllocConsole();
                    SetConsoleCtrlHandler(m_Handler, true);
                    m_IsActiveConsole = true;

                    Console.CancelKeyPress += new ConsoleCancelEventHandler(Console_CancelKeyPress);
                    cLog.Write("Console: START <");
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }

        static void Console_CancelKeyPress(object sender, ConsoleCancelEventArgs e) {
            Console.WriteLine("\nThe operation has been interrupted.");
            Console.WriteLine("  Key pressed: {0} ", e.SpecialKey);

            System.Environment.Exit(1);
        }      

        public static void EndConsole()
        {
            EndConsole(true);
        }

        /// <summary>
        /// A true bIsPause, which the parameterless overload passes, blocks on Console.ReadKey so
        /// the output stays readable until a key is pressed.
        /// </summary>
        public static void EndConsole(bool bIsPause)
        {
            try
            {
                if (m_IsActiveConsole)
                {                    
                    if (bIsPause)
                    {
                        Console.WriteLine("Press Any Key.....");
                        Console.ReadKey();
                    }
                    SetConsoleCtrlHandler(m_Handler, false);
                    // Removing with a new delegate instance still works, because delegate removal
                    // matches on target and method rather than on the instance.
                    Console.CancelKeyPress -= new ConsoleCancelEventHandler(Console_CancelKeyPress);
                    FreeConsole();
                    m_IsActiveConsole = false;
                }
            }
            catch (Exception ex)
            {
                cLog.Warning(ex.ToString());
            }
        }

        public static bool IsActiveConsole { get { return m_IsActiveConsole; } }
    }
}
