/*
 * Tracks progress as a value against a maximum and reports it as a whole-number percent. Reset and
 * setting Maximum clear the value and the 100-percent flag; Update clamps to the maximum, and
 * UpdateAccumulated adds to the current value through Update.
 */
using System;
using System.Runtime.InteropServices;

namespace Hosting
{
    [ComVisible(false)]
    public class cProgress
    {
        public cProgress()
        {
            Reset();
        }

        public void Reset()
        {
            m_nValue = 0;
            m_nMaximum = 0;
            m_bIs100PercentButNoValue = false;
        }

        public long Value { get { return m_nValue; } }

        public long Maximum
        {
            get { return m_nMaximum; }
            set { m_nMaximum = value; m_nValue = 0; m_bIs100PercentButNoValue = false; }
        }

        public int Percent()
        {
            if (m_bIs100PercentButNoValue) return 100;
            if (m_nMaximum == 0) return 0;

            // Integer division truncates, so value 333 of maximum 1000 gives 33.
            return (int)((m_nValue * 100) / m_nMaximum);
        }

        public void Update(long nProgress)
        {
            if (nProgress > m_nMaximum)
                nProgress = m_nMaximum;

            m_nValue = nProgress;
        }

        public void UpdatePercent(int nPercent)
        {
            // With no positive maximum a value cannot show completion, so the flag makes Percent
            // report 100.
            if (100 == nPercent && 0 >= m_nMaximum)
            {
                m_bIs100PercentButNoValue = true;
                return;
            }

            // For example, maximum 200 at 50 percent sets value 100; this path bypasses Update's
            // clamp.
            m_nValue = (m_nMaximum * nPercent) / 100;
        }

        public void UpdateAccumulated(long nProgress)
        {
            Update(m_nValue + nProgress);
        }

        // Value of Progress
        private long m_nValue;

        // Maximum value
        private long m_nMaximum;

        public bool m_bIs100PercentButNoValue;
    };
}
