/*
 * Works out which game client executable to launch and with what command line, and lets an XML
 * settings file override both. Each read of sExecutablePath, sBaseExecutablePath or Is64Bit reruns
 * DetectExecutablePaths. That call checks the disk under cGlobals.GetParentDir() and rewrites the
 * shared static fields, including the launch flag that sParameters reads.
 * LoadGameClientExecutePath registers Load as the handler for Settings elements and hands the
 * settings file to cGlobals.LoadXml. Save writes the same two override attributes back under
 * Launcher/Settings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Management;


namespace Hosting
{
    class cClientSettings : cSettings
    {
        /// <summary>
        /// Set from the OverrideExe attribute; empty means the detected path is used. It replaces
        /// only the path: Is64Bit and sBaseExecutablePath still come from detection.
        /// </summary>
        private static string m_sOverridenExecutablePath = "";

        /// <summary>
        /// Rewritten by every detection pass, so these hold the result of the last property read,
        /// not a value fixed at start-up.
        /// </summary>
        private static string m_sExecutablePath = "";
        private static string m_sBaseExecutablePath = "";
        private static string m_sOverriddenParams = "";
        /// <summary>
        /// Launch flag chosen by detection: empty, or the flag of an _EAC build. It is cleared at
        /// the start of every pass.
        /// </summary>
        private static string m_sParams = "";
        private static bool m_bIs64Bit = false;

        public static string sExecutablePath
        {
            get
            {
                // Detection runs on every read, so the path reflects the files present now and
                // costs several File.Exists calls.
                DetectExecutablePaths(out m_sExecutablePath, out m_sBaseExecutablePath, out m_bIs64Bit);
                if (0 >= m_sOverridenExecutablePath.Length)
                    return m_sExecutablePath;

                return m_sOverridenExecutablePath;
            }
        }

        public static string sBaseExecutablePath 
        {
            get
            {
                DetectExecutablePaths(out m_sExecutablePath, out m_sBaseExecutablePath, out m_bIs64Bit);
                return m_sBaseExecutablePath;
            }
        }

        /// <summary>
        /// The override replaces the detected parameters rather than adding to them. m_sParams is
        /// set or cleared only while the builds are being detected, so read an exe or bitness property
        /// before this one. 64-bit builds get a language extension, such as "-language=INT", while
        /// 32-bit builds get the numeric language id.
        /// </summary>
        public static string sParameters
        {
            get
            {
                string _Parameters = m_sParams;
                if (0 < m_sOverriddenParams.Length)
                    _Parameters = m_sOverriddenParams;

                // A space is added only when something comes before the language switch, so with
                // no parameters the result starts with -language=.
                if (0 < _Parameters.Length)
                    _Parameters += " ";

                if (Is64Bit == true)
                    return _Parameters + "-language=" + cPatcherSettings.Language.ToExtension();
                else
                { 
                    // 32-bit builds get the numeric id, written as decimal digits.
                    uint nLanguage = cPatcherSettings.Language.ToInt();
                    return _Parameters + "-language=" + nLanguage;
                }
            }
        }

        public static bool Is64Bit
        {
            get
            {
                DetectExecutablePaths(out m_sExecutablePath, out m_sBaseExecutablePath, out m_bIs64Bit);
                return m_bIs64Bit;
            }
        }

		internal static void Load(XmlReader reader)
		{
            // These attribute names match those Save writes, so a saved file loads back into the
            // same two fields.
            String sOverridenExecutablePath = reader.GetAttribute("OverrideExe");
            String sOverriddenParams = reader.GetAttribute("OverrideParams");

            // Get the build settings.
            SetAttributeValue(sOverridenExecutablePath, ref m_sOverridenExecutablePath);
            SetAttributeValue(sOverriddenParams, ref m_sOverriddenParams);
        }

        private static bool Save(string sFilename)
        {
            // Write the client settings file.
            try
            {
                var settings = new XmlWriterSettings();
                // With Indent on, NewLineOnAttributes puts each attribute on its own line.
                settings.NewLineOnAttributes = true;
                settings.Indent = true;

                using (var xmlWriter = XmlWriter.Create(sFilename, settings))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("Launcher");

                    xmlWriter.WriteStartElement("Settings");
                    xmlWriter.WriteAttributeString("OverrideExe", m_sOverridenExecutablePath);
                    xmlWriter.WriteAttributeString("OverrideParams", m_sOverriddenParams);
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndDocument();
                }
            }
            catch (Exception OutException)
            {
                // Any failure, such as an unwritable path, is logged as a warning and reported by
                // returning false instead of throwing.
                cLog.Warning("" + OutException);
                return (false);
            }

            return true;
        }

        static public void LoadGameClientExecutePath()
        {
            string sParentDir = cGlobals.GetParentDir();
            // The configured relative path uses backslashes. Swapping them for the platform
            // separator lets it resolve where the separator is '/'.
            String sSettingsFullname = sParentDir.ToString() + System.IO.Path.DirectorySeparatorChar.ToString() + cPatcherSettings.m_sClientSettings.Replace('\\', System.IO.Path.DirectorySeparatorChar);

            Dictionary<string, cGlobals.sFunctor>   InterfaceList = new Dictionary<string, cGlobals.sFunctor>(1);
            {
                // Load is registered under the element name Settings, the element Save writes
                // inside Launcher.
                InterfaceList["Settings"] = new cGlobals.sFunctor(Load);
            }
            cGlobals.LoadXml(sSettingsFullname, ref InterfaceList);
        }

        public static Boolean DetectExecutablePaths(out String sExecutablePath, out String sBaseExecutablePath, out Boolean bIs64Bit)
        {
            // Candidates are tried in a fixed order: the _BE, _EAC and plain builds under
            // Binaries/Win64, then the same three under Binaries, then the plain executable
            // directly in the parent directory. Returned paths are relative to
            // cGlobals.GetParentDir().
            sBaseExecutablePath = System.IO.Path.Combine("Binaries", "Win64", "STFU.exe");
            bIs64Bit = true;
            // Cleared first so that a flag from an earlier pass does not survive when a different
            // build is found.
            m_sParams = "";

            sExecutablePath = System.IO.Path.Combine("Binaries", "Win64", "STFU_BE.exe");
            if (System.IO.File.Exists(System.IO.Path.Combine(cGlobals.GetParentDir(), sExecutablePath)))
                return true;

            sExecutablePath = System.IO.Path.Combine("Binaries", "Win64", "STFU_EAC.exe");
            if (System.IO.File.Exists(System.IO.Path.Combine(cGlobals.GetParentDir(), sExecutablePath)))
            {
                m_sParams = "-EASYANTICHEAT";
                return true;
            }

            sExecutablePath = System.IO.Path.Combine("Binaries", "Win64", "STFU.exe");
            if (System.IO.File.Exists(System.IO.Path.Combine(cGlobals.GetParentDir(), sExecutablePath)))
                return true;

            // No 64-bit build exists, so the base path and bitness switch to the 32-bit layout
            // before the remaining checks.
            sBaseExecutablePath = System.IO.Path.Combine("Binaries", "STFU.exe");
            bIs64Bit = false;

            sExecutablePath = System.IO.Path.Combine("Binaries", "STFU_BE.exe");
            if (System.IO.File.Exists(System.IO.Path.Combine(cGlobals.GetParentDir(), sExecutablePath)))
                return true;

            sExecutablePath = System.IO.Path.Combine("Binaries", "STFU_EAC.exe");
            if (System.IO.File.Exists(System.IO.Path.Combine(cGlobals.GetParentDir(), sExecutablePath)))
            {
                m_sParams = "-EASYANTICHEAT";
                return true;
            }

            sExecutablePath = System.IO.Path.Combine("Binaries", "STFU.exe");
            if (System.IO.File.Exists(System.IO.Path.Combine(cGlobals.GetParentDir(), sExecutablePath)))
                return true;

            sExecutablePath = System.IO.Path.Combine("STFU.exe");
            if (System.IO.File.Exists(System.IO.Path.Combine(cGlobals.GetParentDir(), sExecutablePath)))
                return true;

            // On a miss the outs keep the last candidate, the 32-bit base path and bIs64Bit false.
            // The property getters do not read this return value, so they report those outs.
            return false;
        }
    }
}
