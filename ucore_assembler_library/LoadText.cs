/*
 * Reads a source file as UTF-8 text and turns it into Line records, one per newline-separated
 * line, each tagged with the file name and a line number starting at 1. If the file cannot be
 * opened or read, the method returns false and leaves the caller's list as it was; otherwise the
 * list is cleared and refilled.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using xcore_tools;
using xcore_tools.Common;

namespace ucore_assembler_library
{
    namespace IO
    {
        class LoadText
        {
            IPrint m_iprint;

            public LoadText(IPrint iprint)
            {
                m_iprint = iprint;
            }

            public bool readFile(string fileName, ref List<xcore_tools.Data.Line> data)
            {
                m_iprint.dprint("readFile (" + fileName + ")\n");
                string fileContent;

                try
                {
                    // FileShare.None makes the open fail while another handle holds the file open,
                    // which ends in the false result.
                    using (FileStream file = System.IO.File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        byte[] fileContentBytes = new byte[file.Length];
                        file.Read(fileContentBytes, 0, fileContentBytes.Length);
                        // GetString keeps a leading byte order mark, so it is trimmed off; any
                        // error opening or reading the file makes this method return false.
                        UTF8Encoding encoding = new UTF8Encoding(true);
                        fileContent = encoding.GetString(fileContentBytes).TrimStart('\uFEFF');
                        file.Close();
                    }

                }
                catch (Exception)
                {
                    return false;
                }

                // Splitting on '\n' alone leaves a '\r' at the end of each line of a CRLF file,
                // and a final newline adds an empty last line.
                string[] fileLineSeperated = fileContent.Split(new Char[] { '\n' });

                data.Clear();
                for (uint i = 0; i < fileLineSeperated.Length; i++)
                {
                    data.Add(new xcore_tools.Data.Line(fileLineSeperated[i], fileName, (uint)(i + 1)));
                }

                return true;
            }
        }

    }
}
