/*
 * Holds the skin's image paths, progress text fonts and button images as static settings, and
 * moves button positions between memory and the GUI element of a language's localization file. A
 * static nested class owns one image set per button kind, indexed by the button enum. Load builds
 * the file path and passes it to cGlobals.LoadXml along with the reader overload, which stores
 * each position as LocationExternalXml. Save acts only when the file is missing: it has
 * cLocalization write the file first, then appends a GUI element built from each button's
 * SuitableLocation. Exceptions in either direction are logged as warnings and never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using Hosting;
using System.Xml.XPath;

namespace Hosting
{
    internal class cUISettings
        : cSettings
    {
        #region static_resources

        public static bool m_bSynchronous = false;

        /// <summary>
        /// These paths are relative strings with backslash separators, and nothing here resolves
        /// them against a base folder.
        /// </summary>
        public static string m_sWindow = @"skin\background.jpg";
        public static string m_sStartButtonError = @"skin\startbutton_error.gif";
        public static string m_sUpdatingImage = @"skin\startbutton_updating.gif";
        public static string m_sDisableRepairButton = @"skin\repairbutton_disabled.gif";
        public static string m_sDisableRegionButton = @"skin\regionbutton_disabled.gif";

        /// <summary>
        /// The values double as indexes into the button table: they count up from 0, and MAX comes
        /// last and equals the number of real buttons (8), so it sizes the array.
        /// </summary>
        public enum etButtons : int
        {
            CloseWindow = 0
            ,MinimiszeWindow
            ,Start
            ,OptionCollapse
            ,OptionExpanded
            ,Language
            ,Repair
            ,Region
            ,MAX
        };

        public static class cStaticResource
        {
            static cStaticResource()
            {
                // The array initializer below runs before this constructor body, so m_Buttons
                // already holds MAX null slots here. All eight slots are filled, in a different
                // order from the enum, and each gets three paths passed as default, on and over.
                m_Buttons[(int)etButtons.CloseWindow]
                    = new cButtons(@"skin\closewindow_default.gif"
                        , @"skin\closewindow_on.gif"
                        , @"skin\closewindow_over.gif");

                m_Buttons[(int)etButtons.MinimiszeWindow]
                    = new cButtons(@"skin\minimisewindow_default.gif"
                        , @"skin\minimisewindow_on.gif"
                        , @"skin\minimisewindow_over.gif");

                m_Buttons[(int)etButtons.OptionCollapse]
                    = new cButtons(@"skin\optionsbutton_default.gif"
                        , @"skin\optionsbutton_on.gif"
                        , @"skin\optionsbutton_over.gif");

                m_Buttons[(int)etButtons.OptionExpanded]
                    = new cButtons(@"skin\optionsopenbutton_default.gif"
                        , @"skin\optionsopenbutton_on.gif"
                        , @"skin\optionsopenbutton_over.gif");

                m_Buttons[(int)etButtons.Language]
                    = new cButtons(@"skin\languagebutton_default.gif"
                        , @"skin\languagebutton_on.gif"
                        , @"skin\languagebutton_over.gif");

                m_Buttons[(int)etButtons.Region]
                    = new cButtons(@"skin\regionbutton_default.gif"
                        , @"skin\regionbutton_on.gif"
                        , @"skin\regionbutton_over.gif");

                m_Buttons[(int)etButtons.Repair]
                    = new cButtons(@"skin\repairbutton_default.gif"
                        , @"skin\repairbutton_on.gif"
                        , @"skin\repairbutton_over.gif");

                m_Buttons[(int)etButtons.Start]
                    = new cButtons(@"skin\startbutton_default.gif"
                        , @"skin\startbutton_on.gif"
                        , @"skin\startbutton_over.gif");
            }

            /// <summary>
            /// This array is sized by MAX, so any cast value outside 0..MAX-1 throws
            /// IndexOutOfRangeException in GetButton.
            /// </summary>
            private static cButtons[] m_Buttons = new cButtons[(int)etButtons.MAX];

            /// <summary>
            /// Looks up the button's image set and asks it for the bitmap of one event.
            /// </summary>
            public static Bitmap GetButton(etButtons _bt, cButtons.etEvent _ev)
            {
                return GetButton(_bt).GetBitmap(_ev);
            }

            public static cButtons GetButton(etButtons _bt)
            {
                return m_Buttons[(int)_bt];
            }



        };
        #endregion

        #region updating_font


        /// <summary>
        /// Font settings for the status, ETA and percentage texts, each given as family name, size,
        /// bold and italic flags and colour. All three start identical.
        /// </summary>
        public static string m_sStatusFont = "Microsoft Sans Serif";
        public static float m_nStatusFontSize = 6.5f;
        public static bool m_bStatusFontBold = false;
        public static bool m_bStatusFontItalic = false;
        public static Color m_cStatusColor = Color.White;

        public static string m_sETAFont = "Microsoft Sans Serif";
        public static float m_nETAFontSize = 6.5f;
        public static bool m_bETAFontBold = false;
        public static bool m_bETAFontItalic = false;
        public static Color m_cETAColor = Color.White;

        public static string m_sPercentageFont = "Microsoft Sans Serif";
        public static float m_nPercentageFontSize = 6.5f;
        public static bool m_bPercentageFontBold = false;
        public static bool m_bPercentageFontItalic = false;
        public static Color m_cPercentageColor = Color.White;

        /// <summary>
        /// Each of the two progress bars has a background image and a fill image.
        /// </summary>
        public static string m_sCurrentProgressEmpty = @"skin\updatebar1_background.gif";
        public static string m_sCurrentProgressFull = @"skin\updatebar1_fill.gif";

        public static string m_sOverallProgressEmpty = @"skin\updatebar2_background.gif";
        public static string m_sOverallProgressFull = @"skin\updatebar2_fill.gif";

        #endregion

        #region Read_Xml

        /// <summary>
        /// Element name of the button layout in the localization file. Load uses it as the key for
        /// its reader handler, and Save uses it as the element it replaces.
        /// </summary>
        private const string m_strXmlSubTitle = "GUI";

        /// <summary>
        /// Builds APPLICATION_DIRECTORY, then the meta folder, the language and the file name. For
        /// example, folder "lang" and language "en" give ...\lang\en\ followed by the name
        /// cLocalization returns. The one-entry map ties the GUI name to the reader overload below.
        /// </summary>
        public static void Load(string sMetaRootLanguageFolder, string sLanguage)
        {
            try
            {
                String sLocalizationFile = cLocalization.GetLocalizationFileName(sLanguage);
                String sLocalizationFileN = cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar +
                        sMetaRootLanguageFolder + Path.DirectorySeparatorChar +
                        sLanguage + Path.DirectorySeparatorChar +
                        sLocalizationFile;

                Dictionary<String, cGlobals.sFunctor> Xmlsub
                    = new Dictionary<String, cGlobals.sFunctor>(1);

                Xmlsub[m_strXmlSubTitle]
                    = new cGlobals.sFunctor(new cGlobals.InterfaceXmlDelegate(Load));

                cGlobals.LoadXml(sLocalizationFileN, ref Xmlsub);
            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed, so callers cannot tell whether the layout
                // was read.
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Reads five button positions from attributes of the current element. The close, minimise
        /// and expanded-options buttons get no position from the file.
        /// </summary>
        private static void Load(XmlReader reader)
        {
            try
            {
                int val_x = 0;
                int val_y = 0;

                // Each pair is reset to 0 rather than starting from the previous button's numbers.
                // Whether 0 remains for an absent attribute depends on SetAttributeValue.
                val_x = val_y = 0;
                SetAttributeValue(reader.GetAttribute("OptionsButtonX"), ref val_x);
                SetAttributeValue(reader.GetAttribute("OptionsButtonY"), ref val_y);
                // Only OptionCollapse receives the options position; OptionExpanded is left as it
                // was.
                cStaticResource.GetButton(etButtons.OptionCollapse).LocationExternalXml = new Point(val_x, val_y);

                val_x = val_y = 0;
                SetAttributeValue(reader.GetAttribute("LanguageButtonX"), ref val_x);
                SetAttributeValue(reader.GetAttribute("LanguageButtonY"), ref val_y);
                cStaticResource.GetButton(etButtons.Language).LocationExternalXml = new Point(val_x, val_y);

                val_x = val_y = 0;
                SetAttributeValue(reader.GetAttribute("RegionButtonX"), ref val_x);
                SetAttributeValue(reader.GetAttribute("RegionButtonY"), ref val_y);
                cStaticResource.GetButton(etButtons.Region).LocationExternalXml = new Point(val_x, val_y);

                val_x = val_y = 0;
                SetAttributeValue(reader.GetAttribute("RepairButtonX"), ref val_x);
                SetAttributeValue(reader.GetAttribute("RepairButtonY"), ref val_y);
                cStaticResource.GetButton(etButtons.Repair).LocationExternalXml = new Point(val_x, val_y);

                val_x = val_y = 0;
                SetAttributeValue(reader.GetAttribute("StartButtonX"), ref val_x);
                SetAttributeValue(reader.GetAttribute("StartButtonY"), ref val_y);
                cStaticResource.GetButton(etButtons.Start).LocationExternalXml = new Point(val_x, val_y);
            }
            catch (Exception e)
            {
                // A failure part way through leaves the buttons already set with their new
                // positions and the rest unchanged.
                cLog.Warning(e.ToString());
            }
        }
        #endregion

        #region Save_Xml

        /// <summary>
        /// Writes only when the localization file is absent: the file is first written from the
        /// current table, then the GUI element is added to it. An existing file is logged and left
        /// as it is.
        /// </summary>
        public static void Save(String sMetaRootLanguageFolder, String sLanguage)
        {
            try
            {
                String sLocalizationFile = cLocalization.GetLocalizationFileName(sLanguage);
                // Unlike in Load, the path first stops at the language folder, so the folder can
                // be created before the file name is appended.
                String sLocalizationFileN = cGlobals.APPLICATION_DIRECTORY + Path.DirectorySeparatorChar +
                        sMetaRootLanguageFolder + Path.DirectorySeparatorChar +
                        sLanguage;

                if (!Directory.Exists(sLocalizationFileN))
                {
                    Directory.CreateDirectory(sLocalizationFileN);
                }

                sLocalizationFileN = sLocalizationFileN + Path.DirectorySeparatorChar +
                    sLocalizationFile;

                if (!File.Exists(sLocalizationFileN))
                {
                    // The overload begins by loading the file, so it is written first.
                    cLocalization.FileSave(sMetaRootLanguageFolder, sLanguage);
                    // The Boolean result is not checked here, so a failed write shows only as a
                    // logged warning.
                    Save(sLocalizationFileN);
                }
                else
                {
                    cLog.Warning("Skipping to write " + sLocalizationFileN);
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
            }
        }

        /// <summary>
        /// Rewrites the whole file: loads it into a DOM, swaps in a fresh GUI element and saves it
        /// back to the same path. Returns false when the document has no root element or any step
        /// throws, and true otherwise.
        /// </summary>
        private static Boolean Save(string sFilename)
        {
            try
            {
                XmlWriterSettings oSetting = new XmlWriterSettings();
                // Output is indented, with each attribute on its own line, in UTF-8.
                oSetting.Indent = true;
                oSetting.NewLineOnAttributes = true;
                oSetting.Encoding = Encoding.UTF8;

                XmlDocument oDoc = new XmlDocument();
                oDoc.Load(sFilename);

                if (oDoc.DocumentElement == null)
                    return false;

                XmlNodeList lstNode = oDoc.DocumentElement.ChildNodes;

                // A bare name finds the first child element named GUI. Removing it keeps repeated
                // saves from stacking GUI elements.
                XmlNode nodeRoot = oDoc.DocumentElement.SelectSingleNode(m_strXmlSubTitle);

                if (nodeRoot != null)
                {
                    oDoc.DocumentElement.RemoveChild(nodeRoot);
                }

                XmlElement oPrefAction = oDoc.CreateElement(m_strXmlSubTitle);

                // Positions come from SuitableLocation, not from LocationExternalXml, which is
                // what Load fills. Attribute order differs from Load's reading order, which
                // GetAttribute does not depend on.
                oPrefAction.SetAttribute("StartButtonX", cStaticResource.GetButton(etButtons.Start).SuitableLocation.X.ToString());
                oPrefAction.SetAttribute("StartButtonY", cStaticResource.GetButton(etButtons.Start).SuitableLocation.Y.ToString());

                oPrefAction.SetAttribute("OptionsButtonX", cStaticResource.GetButton(etButtons.OptionCollapse).SuitableLocation.X.ToString());
                oPrefAction.SetAttribute("OptionsButtonY", cStaticResource.GetButton(etButtons.OptionCollapse).SuitableLocation.Y.ToString());

                oPrefAction.SetAttribute("LanguageButtonX", cStaticResource.GetButton(etButtons.Language).SuitableLocation.X.ToString());
                oPrefAction.SetAttribute("LanguageButtonY", cStaticResource.GetButton(etButtons.Language).SuitableLocation.Y.ToString());

                oPrefAction.SetAttribute("RegionButtonX", cStaticResource.GetButton(etButtons.Region).SuitableLocation.X.ToString());
                oPrefAction.SetAttribute("RegionButtonY", cStaticResource.GetButton(etButtons.Region).SuitableLocation.Y.ToString());

                oPrefAction.SetAttribute("RepairButtonX", cStaticResource.GetButton(etButtons.Repair).SuitableLocation.X.ToString());
                oPrefAction.SetAttribute("RepairButtonY", cStaticResource.GetButton(etButtons.Repair).SuitableLocation.Y.ToString());

                // The new element goes after all existing children, so it ends up last under the
                // root.
                oDoc.DocumentElement.AppendChild(oPrefAction);

                // The using block disposes the writer, which flushes and closes the file before
                // true is returned.
                using (XmlWriter writer = XmlWriter.Create(sFilename, oSetting))
                {
                    oDoc.Save(writer);
                }
            }
            catch (Exception e)
            {
                cLog.Warning(e.ToString());
                return false;
            }
            return true;
        }

        #endregion
    }
}
