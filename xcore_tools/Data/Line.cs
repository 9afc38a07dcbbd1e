/*
 * Holds one input line with its source file name and line number. The line is either text or,
 * through the ushort[] constructor, binary word data with empty text. printable formats the
 * position for messages, and every constructor marks the line valid.
 */
using System;
using xcore_tools;

namespace xcore_tools.Data {
    [Serializable]
    public class Line {
        /// <summary>
        /// Set only through the binary constructor or the bData setter, and null otherwise.
        /// </summary>
        private ushort[] m_bData;
        private bool m_binary;
        private string m_value;
        private string m_filename;
        private UInt32 m_line;

        public Line(string ivalue, string ifilename, UInt32 iline) {
            this.value = ivalue;
            this.filename = ifilename;
            this.line = iline;
            m_binary = false;
            this.valid = true;
        }
        public Line(string ifilename, UInt32 iline, ushort[] bData) {
            this.value = "";
            this.filename = ifilename;
            this.line = iline;
            m_binary = true;
            this.bData = bData;
            this.valid = true;
        }
        public Line() {
            this.value = "";
            this.filename = "";
            m_line = 0;
            m_binary = false;
            this.valid = true;
        }
        /// <summary>
        /// Copies only the text, file name and line number, so binary stays false and bData stays
        /// null in the copy.
        /// </summary>
        public Line(Line source) {
            this.value = source.value;
            this.filename = source.filename;
            this.line = source.line;
            this.valid = true;
        }
        public string printable() {
            return String.Format("Line {0} Filename '{1}'", this.line, this.filename);
        }

        public string value {
            get { return m_value; }
            set { m_value = value; }
        }

        public string filename {
            // A null file name reads as "unknown". The parameterless constructor stores "", which
            // is returned as is.
            get {
                if (m_filename != null) {
                    return m_filename;
                } else {
                    return "unknown";
                }
            }

            set { m_filename = value; }
        }

        public UInt32 line {
            get { return m_line; }
            set { m_line = value; }
        }

        public bool binary {
            get { return m_binary; }
            set { m_binary = value; }
        }

        public ushort[] bData {
            get { return m_bData; }
            set { m_bData = value; }
        }

        public bool valid {
            get; set;
        }
    }
}
