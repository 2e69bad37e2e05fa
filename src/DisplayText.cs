/*
 * Pairs a text string with an unsigned 32-bit value; the constructor sets both and the properties
 * read or replace them with no checks, so null strings pass through.
 */
using System;

namespace AppUpdate
{
    class DisplayText
    {
        private string m_str;
        private UInt32 m_val;

        public DisplayText( string a_str, UInt32 a_val )
        {
            m_str = a_str;
            m_val = a_val;
        }

        public string Str
        {
            get
            {
                return m_str;
            }
            set
            {
                m_str = value;
            }
        }

        public UInt32 Val
        {
            get
            {
                return m_val;
            }
            set
            {
                m_val = value;
            }
        }
    }
}
