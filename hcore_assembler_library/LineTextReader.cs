/*
 * Loads a whole text file into memory as Line records and then serves it one character at a time
 * through TextReader.Read, so a parser can consume the text while currentLine still tells which
 * source line it is on. Read advances through the list with m_line as the line index and m_counter
 * as the character index within that line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using xcore_tools;
using xcore_tools.Data;

namespace hcore_assembler_library
{
    public class LineTextReader : System.IO.TextReader, IPrint
    {
        public List<Line> lines { get; set; }
        int m_counter;
        int m_line;
        IPrint m_iprint;

        public LineTextReader(string fileName, IPrint iprint)
        {
            lines = new List<Line>();
            uint lineCounter = 1;
            m_iprint = iprint;
            StreamReader file = new StreamReader(fileName);
            string line;
            while ((line = file.ReadLine()) != null)
            {
                // ReadLine strips line terminators, so one is appended to keep lines apart in the
                // character stream; line numbers start at 1.
                lines.Add(new Line(line + Environment.NewLine, fileName, lineCounter));
                lineCounter++;
            }
            file.Close();
            m_counter = 0;
            m_line = 0;
        }
        public Line currentLine
        {
            get
            {
                // Past the end a placeholder line is returned instead of throwing, numbered with
                // the zero-based m_line.
                if (m_line >= lines.Count)
                    return new Line("EOF", "EOF", (uint)m_line);

                return lines[m_line];
            }
        }

        public override int Read()
        {
            // -1 is the TextReader end-of-stream value.
            if (m_line >= lines.Count)
                return -1;

            Line currentLine = lines[m_line];

            // At the end of a line, reset to its first character, move to the next line and retry,
            // which also reaches the -1 case after the last line.
            if (m_counter >= currentLine.value.Length)
            {
                m_counter = 0;
                m_line++;
                return Read();
            }
            return currentLine.value[m_counter++];
        }

        public void print(string txt)
        {
            m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            m_iprint.dprint(txt);
        }

    }
}
