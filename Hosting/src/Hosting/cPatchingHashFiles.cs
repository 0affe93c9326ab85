/*
 * Keeps patching entries in a table keyed by name and reports how many have succeeded or failed.
 * Add stores an entry, and both Set overloads then change the stored object in place, so an entry
 * must be added before it can be set. The Get overloads filter by the success flag. Setting an
 * unknown name throws when the status is omitted, but is only logged when a status is given.
 */
using System;
using System.Collections;

namespace Hosting
{
    internal class cPatchingHashFiles
    {
        public int Count
        {
            get { return m_PatchingHashFiles.Count; }
        }

        /// <summary>
        /// Walks every entry on each read, so the cost grows with the table size.
        /// </summary>
        public int CountSuccess
        {
            get
            {
                int i = 0;
                foreach(DictionaryEntry entry in m_PatchingHashFiles)
                {
                    if(((cXmlElementPatching)entry.Value).m_bIsSuccess) { ++i; }
                }
                return i;
            }
        }

        public int CountFailed
        {
            // Recounts successes on every read; for example, 5 entries with 3 successful give 2.
            get { return Count-CountSuccess; }
        }

        public void Add(string sName, cXmlElementPatching xe)
        {
            // The indexer assignment replaces an existing entry with the same name instead of
            // throwing the way Hashtable.Add would.
            m_PatchingHashFiles[sName] = xe;
        }

        public void Clear()
        {
            m_PatchingHashFiles.Clear();
        }

        public cXmlElementPatching Get(string sName, bool bIsSuccess)
        {
            // The Hashtable indexer yields null for a missing key, so an unknown name and a flag
            // mismatch both return null.
            cXmlElementPatching xmlElementPatching = (cXmlElementPatching)m_PatchingHashFiles[sName];
            if (xmlElementPatching == null) { return null; }
            if (xmlElementPatching.m_bIsSuccess == bIsSuccess) { return xmlElementPatching; }
            return null;
        }

        public Hashtable Get(bool bIsSuccess)
        {
            // The new table holds references to the same objects, so changes made through it also
            // change the stored entries.
            Hashtable PatchingHashFilesOut = new Hashtable();
            foreach(DictionaryEntry entry in m_PatchingHashFiles)
            {
                if (bIsSuccess == ((cXmlElementPatching)entry.Value).m_bIsSuccess)
                {
                    PatchingHashFilesOut.Add(entry.Key, entry.Value);
                }
            }
            return PatchingHashFilesOut;
        }

        public void Set(string sName, bool bIsSuccess, cXmlElementPatching.etStatusPatching _eStatus)
        {
            // An unknown name yields null, and the status assignment then throws; the exception is
            // only logged, so the call changes nothing.
            try
            {
                cXmlElementPatching xmlElementPatching = (cXmlElementPatching)m_PatchingHashFiles[sName];
                xmlElementPatching.m_eStatus = _eStatus;
                Set(sName, bIsSuccess);
            }
            catch (System.Exception exc)
            {
                cLog.Warning (exc.ToString ());
            }
        }

        public void Set(string sName, bool bIsSuccess)
        {
            // There is no guard here, so an unknown name throws a NullReferenceException to the
            // caller.
            cXmlElementPatching xmlElementPatching = (cXmlElementPatching)m_PatchingHashFiles[sName];
            xmlElementPatching.m_bIsSuccess = bIsSuccess;
        }

        private Hashtable m_PatchingHashFiles = new Hashtable();
    }
}
