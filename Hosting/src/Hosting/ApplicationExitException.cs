/*
 * Defines an exception that takes no arguments and always carries the fixed message "application
 * exit".
 */
namespace Hosting {
    using System;
    using System.Windows.Forms;
    using System.Xml.XPath;
    using System.Management;
    using Microsoft.Win32;

    /// <summary>
    /// Keeps this type hidden from COM clients, even if the assembly is COM-visible.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisible(false)]
    public class ApplicationExitException : Exception {
        public const string sMSG = "application exit";
        public ApplicationExitException() : 
                base("application exit") {
        }

    }
}
