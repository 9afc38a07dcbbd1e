/*
 * Keeps the assembler's label table as two lists kept in step: Label records (name, address, type)
 * and their names, both in insertion order. insert adds to both lists only when the name is new,
 * so names stay unique and entry i of each list describes the same label. All lookups scan
 * linearly. A lookup by name checks the names list first, and a lookup by address and type returns
 * the first matching label in insertion order.
 */
using System.Collections.Generic;
using System;
namespace ucore_assembler_library
{
    [Serializable]
    class Label
    {
        public Label(string iname, uint iaddress, label_TypeEnum itype)
        {
            address = iaddress;
            type = itype;
            name = iname;
        }
        public Label()
        {
            address = 0;
            type = label_TypeEnum.UNKNOWN;
            name = "";
        }

        string m_name;
        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        uint m_address;
        public uint address
        {
            get { return m_address; }
            set { m_address = value; }
        }

        label_TypeEnum m_type;
        public label_TypeEnum type
        {
            get { return m_type; }
            set { m_type = value; }
        }
    }

    [Serializable]
    public class Labels
    {
        /// <summary>
        /// Label records in insertion order; a label's position here matches its name's position in
        /// m_labelNames.
        /// </summary>
        List<Label> m_labels = new List<Label>();
        /// <summary>
        /// Entry i names m_labels[i]; insert and clear always change both lists together, which
        /// keeps that pairing.
        /// </summary>
        List<string> m_labelNames = new List<string>();
        public Labels()
        {
        }
        /// <summary>
        /// insert into dictonary
        /// </summary>
        /// <param name="name">Name of label</param>
        /// <param name="address">Address of label</param>
        /// <returns>true if successfull inserted, false if already exists</returns>
        public bool insert(string name, uint address)
        {
            // Labels inserted without a type are stored as OPCODE, so a search by address must
            // pass OPCODE to find them.
            return insert(name, address, label_TypeEnum.OPCODE);
        }

        public bool insert(string name, uint address, label_TypeEnum type)
        {
            // The name comparison is exact and case-sensitive, so "Loop" and "loop" count as two
            // different labels.
            if (existsName(name))
            {
                return false;
            }

            Label l = new Label(name, address, type);
            m_labels.Add(l);
            m_labelNames.Add(name);
            return true;
        }

        public bool search(string name, out uint address, out label_TypeEnum type)
        {
            // The out values are set before any return, so a miss yields address 0 and type
            // UNKNOWN.
            address = 0;
            type = label_TypeEnum.UNKNOWN;
            if (!existsName(name))
                return false; // not found in string list, so not faster find in Label list

            foreach (Label l in m_labels)
            {
                if (l.name == name)
                {
                    address = l.address;
                    type = l.type;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Several labels may share an address, so the type narrows the match and the earliest
        /// inserted label wins; on a miss, name keeps the value passed in.
        /// </summary>
        public bool search(UInt32 address, label_TypeEnum type, ref string name)
        {
            foreach (Label l in m_labels)
            {
                if (l.address == address && l.type == type)
                {
                    name = l.name;
                    return true;
                }
            }
            return false;
        }

        public bool search(string name)
        {
            return existsName(name);
        }

        /// <summary>
        /// clear dictonary
        /// </summary>
        public void clear()
        {
            m_labelNames.Clear();
            m_labels.Clear();
        }

        public List<string> getLabels()
        {
            // Returns the internal list itself, so adding to or removing from it outside insert
            // and clear breaks its pairing with m_labels.
            return m_labelNames;
        }

        public int count()
        {
            return m_labels.Count;
        }

        private bool existsName(string name)
        {
            foreach (string s in m_labelNames)
            {
                if (s == name)
                    return true;
            }
            return false;
        }

    }
}
