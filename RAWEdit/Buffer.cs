using System;
using System.Collections.Generic;
using System.Linq;

namespace RAWEdit
{
    public class BufferEntry
    {
        private string m_name;
        private byte[] m_data;

        public BufferEntry()
        {
            m_name = "";
            m_data = new byte[0];
        }

        public BufferEntry(string iname, byte[] idata)
        {
            m_name = iname;
            // The array is kept as given, so later writes by the caller show through data.
            m_data = idata;
        }

        /**
         * Gets the name of the buffer entry (normally the block name).
         */
        public string name
        {
            get
            {
                return m_name;
            }
        }

        /**
         * Gets the byte buffer data.
         */
        public byte[] data
        {
            get
            {
                return m_data;
            }
        }
    }

    public class Buffer
    {
        private Dictionary<string, BufferEntry> m_bufferEntrys = new Dictionary<string, BufferEntry>();

        /**
         * Gets the list of constituent buffer entries.
         */
        public List<BufferEntry> entrys
        {
            get
            {
                // A fresh list is built on each call, so changing it leaves the buffer untouched;
                // its order is not guaranteed to match the order of adding.
                List<BufferEntry> list = new List<BufferEntry>();
                foreach (KeyValuePair<string, BufferEntry> pair in m_bufferEntrys)
                {
                    list.Add(pair.Value);
                }
                return list;
            }
        }

        /**
         * Adds an entry to the buffer.
         * Parameters:
         *   be = the buffer entry to be added.
         */
        public void add(BufferEntry be)
        {
            // Names must be unique: a second entry with the same name throws ArgumentException,
            // and a null name throws ArgumentNullException.
            m_bufferEntrys.Add(be.name, be);
        }

        /**
         * Removes a buffer entry from the buffer by its name.
         * Parameters:
         *   name = name of buffer entry to remove.
         */
        public void remove(string name)
        {
            // An unknown name is ignored; a null name throws.
            m_bufferEntrys.Remove(name);
        }

        /**
         * Removes a buffer entry from the buffer by its name
         * from the entry.
         * Parameters:
         *   be = buffer entry to remove.
         */
        public void remove(BufferEntry be)
        {
            // Removes whatever entry holds this name, even if it is a different object.
            remove(be.name);
        }

        /**
         * Removes all buffer entries from the buffer.
         */
        public void clear()
        {
            m_bufferEntrys.Clear();
        }
    }
}
