/*
 * Holds file metadata read as strings from the attributes of the current XML element, plus a
 * patching subtype that adds a success flag and a stage. The reader constructor fills six fields
 * and defaults missing sizes and checksums to "0". WriteXmlElements writes only four of them back,
 * as attributes, so DownloadSize and MD5 do not round-trip. The patching copy constructor copies
 * all six fields, while the flag and the stage keep their defaults of false and NONE.
 */
using System;
using System.Xml;

namespace Hosting
{
    internal class cXmlElement
    {
        public string m_sFilename;
        public string m_sTimestamp;
        public string m_sSize;
        public string m_sCRC;

        public string m_sDownloadSize;
        public string m_sMD5;

        public cXmlElement () { }

        /// <summary>
        /// Reads one attribute of the reader's current node; if it is missing or empty, the
        /// fallback is used, which is "" unless given. If the read throws, the output stays "" and
        /// a warning is logged.
        /// </summary>
        void XmlReader (ref XmlReader reader, out string sOut, string sAttribute, string sInitialValue = "")
        {
            sOut = "";
            try
            {
                sOut = reader.GetAttribute (sAttribute);
                if (sOut == null || "" == sOut) { sOut = sInitialValue; } // wenn der Wert nun doch leer ist wird Initialwert eingesetzt
            }
            catch (Exception exc)
            {
                cLog.Warning (exc.ToString ());
            }
        }

        /// <summary>
        /// The reader must be positioned on the element that holds these attributes, because only
        /// that node's attributes are read.
        /// </summary>
        public cXmlElement (XmlReader reader)
        {
            XmlReader (ref reader, out m_sFilename , "Filename");
            XmlReader (ref reader, out m_sTimestamp, "Timestamp");
            XmlReader (ref reader, out m_sSize     , "Size", "0");
            XmlReader (ref reader, out m_sCRC      , "CRC" , "0");

            XmlReader (ref reader, out m_sDownloadSize, "DownloadSize", "0");
            XmlReader (ref reader, out m_sMD5         , "MD5"         , "0");
        }

        /// <summary>
        /// The writer must have an open start element, since this writes attributes rather than
        /// elements.
        /// </summary>
        public void WriteXmlElements(ref XmlWriter writer)
        {
            writer.WriteAttributeString ("Filename"  , m_sFilename);
            writer.WriteAttributeString ("Timestamp" , m_sTimestamp);
            writer.WriteAttributeString ("Size"      , m_sSize);
            writer.WriteAttributeString ("CRC"       , m_sCRC);
        }
    }

    internal class cXmlElementPatching : cXmlElement
    {
        public enum etStatusPatching
        {
            NONE            = 0,
            StatusDownload  = 1,
            StatusUnzip     = 2,
            StatusCheck     = 3,
            StatusApply     = 4,
        }

        /// <summary>
        /// Set by cPatchingHashFiles.Set and counted by its CountSuccess and Get filters.
        /// </summary>
        public bool m_bIsSuccess;
        public etStatusPatching m_eStatus;
        
        public cXmlElementPatching ()
        {
            m_bIsSuccess       = false;
            m_eStatus          = etStatusPatching.NONE;
        }

        /// <summary>
        /// Only the metadata is taken over, so any flag or stage on the source is not carried
        /// across.
        /// </summary>
        public cXmlElementPatching (cXmlElement xmlElement)
        {
            m_sFilename           = xmlElement.m_sFilename;
            m_sTimestamp          = xmlElement.m_sTimestamp;
            m_sSize               = xmlElement.m_sSize;
            m_sCRC                = xmlElement.m_sCRC;

            m_sDownloadSize       = xmlElement.m_sDownloadSize;
            m_sMD5                = xmlElement.m_sMD5;
        }

    }


}
