/*
 * Expands assembler directives in a list of source lines before assembly: conditional blocks,
 * defines, macros, file inclusion, and data directives that are rewritten as plain word lines.
 * process resets state and calls internel_process, which walks the list, recurses once per
 * .ifdef/.ifndef until the matching .endif, and inserts generated lines right after their
 * directive so the same loop scans them next. Consumed lines are not deleted during the walk but
 * flagged invalid, which keeps indices stable; process removes them at the end. The defines and
 * macros dictionaries, the include directory and both nesting counters are shared across the
 * recursion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using xcore_tools;
using xcore_tools.Data;

namespace hcore_assembler_library {
    internal class HcorePreprocessor : IPrint {
        /// <summary>
        /// Each pattern needs the directive name to start with a dot and be preceded by whitespace.
        /// An optional label must start at column zero and have at least two characters, so a
        /// one-letter label, or a directive at column zero without a label, matches none of them.
        /// This one matches a directive with no operands, such as .endif.
        /// </summary>
        private const string m_cmd = "^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\\s]+(?<cmd>\\.[A-Za-z][A-Za-z0-9_]*)[\\s]*(?<comment>;[^\\n]*)?$";
        /// <summary>
        /// One double-quoted operand of at least one character without quotes, e.g. .include
        /// "file.asm"; the text lands in the name group.
        /// </summary>
        private const string m_cmd_string = "^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\\s]+(?<cmd>\\.[A-Za-z][A-Za-z0-9_]*)[\\s]+\\\"(?<name>[^\\\"]+)\\\"[\\s]*(?<comment>;[^\\n]*)?$";
        /// <summary>
        /// One identifier of letters and digits, without underscores, e.g. .ifdef DEBUG.
        /// </summary>
        private const string m_cmd_ident = "^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\\s]+(?<cmd>\\.[A-Za-z][A-Za-z0-9_]*)[\\s]+(?<text>[A-Za-z][A-Za-z0-9]*)[\\s]*(?<comment>;[^\\n]*)?$";
        /// <summary>
        /// Identifier plus a number token, e.g. .def SIZE $20; the token is kept as text. Its first
        /// character may be a sign, $, % or digit, and the rest must be hex digits.
        /// </summary>
        private const string m_cmd_ident_integer = "^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\\s]+(?<cmd>\\.[A-Za-z][A-Za-z0-9_]*)[\\s]+(?<text>[A-Za-z][A-Za-z0-9]*)[\\s]+(?<integer>[\\-\\+$%0-9][A-Fa-f0-9]*)[\\s]*(?<comment>;[^\\n]*)?$";
        /// <summary>
        /// Identifier plus a parenthesised, comma-separated list, e.g. .macro name(a, b); the first
        /// item goes to data and each further item is a separate capture of dataN.
        /// </summary>
        private const string m_cmd_br_data_br = "^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\\s]+(?<cmd>\\.[A-Za-z][A-Za-z0-9_]*)[\\s]+(?<text>[A-Za-z][A-Za-z0-9]*)[\\s]*\\([\\s]*((?<data>[^,^\\s^;]+))[\\s]*([,](?<dataN>[^,^;]+)[\\s]*)*[\\s]*\\)[\\s]*(?<comment>;[^\\n]*)?$";
        /// <summary>
        /// Comma-separated list with no identifier, e.g. .data 1, 2, 3, captured the same way as
        /// above.
        /// </summary>
        private const string m_cmd_data = "^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\\s]+(?<cmd>\\.[A-Za-z][A-Za-z0-9_]*)[\\s]+((?<data>[^,^\\s^;]+))[\\s]*([,](?<dataN>[^,^;]+)[\\s]*)*[\\s]*(?<comment>;[^\\n]*)?$";

        private IPrint m_iprint;
        /// <summary>
        /// Recursion depth of internel_process; the unmatched-.endif check runs only when it is
        /// back at zero.
        /// </summary>
        private int nesting;
        /// <summary>
        /// Open .ifdef/.ifndef blocks: incremented for each one and decremented for each .endif. It
        /// must be zero when the outermost call ends, or an exception is thrown.
        /// </summary>
        private int ifdefNestingCount;
        /// <summary>
        /// Maps a name to its value text; a .def without a value maps to an empty string. process
        /// replaces the reference with the caller's dictionary, so new defines are added to the
        /// caller's instance.
        /// </summary>
        public Dictionary<string, string> defines = new Dictionary<string, string>();
        /// <summary>
        /// Cleared at the start of each process run.
        /// </summary>
        private Dictionary<string, PreprocessorMacro> macros = new Dictionary<string, PreprocessorMacro>();
        private Regex l1Cmd = new Regex(m_cmd, RegexOptions.Compiled);
        private Regex l1CmdString = new Regex(m_cmd_string, RegexOptions.Compiled);
        private Regex l1CmdIdent = new Regex(m_cmd_ident, RegexOptions.Compiled);
        private Regex l1CmdIdentInteger = new Regex(m_cmd_ident_integer, RegexOptions.Compiled);
        private Regex l1CmdNameBrDataBr = new Regex(m_cmd_br_data_br, RegexOptions.Compiled);
        private Regex l1CmdNameData = new Regex(m_cmd_data, RegexOptions.Compiled);
        /// <summary>
        /// Prefixed with Path.Combine to .incbin and .include names. Set by .incdir and not reset
        /// by process, so it carries over between runs on the same instance.
        /// </summary>
        private string m_incdir = "";

        public HcorePreprocessor(IPrint iprint) {
            m_iprint = iprint;
        }

        /// <summary>
        /// Mutates lines in place: expanded lines are inserted and every flagged line is removed.
        /// Throws on an unknown macro, a duplicate define, a missing .endmacro or unbalanced
        /// .ifdef/.endif.
        /// </summary>
        public void process(Dictionary<string, string> preDefines, List<Line> lines) {
            nesting = 0;
            ifdefNestingCount = 0;
            defines = preDefines;
            macros.Clear();
            dprint("Preprocess (");
            internel_process(0, lines, false);
            dprint(") found " + defines.Count + " identifier\n");
            // After RemoveAt, i is decremented so that the line which moved into slot i is checked
            // too.
            for (int i = 0; i < lines.Count; i++) {
                Line line = lines[i];
                if (!line.valid) {
                    lines.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// At the top level this runs to the end of the list; a nested call returns at the first
        /// .endif, which closes its block. markAsInvalid is true inside a false branch. Every
        /// visited line is then flagged, but .ifdef, .ifndef, .endif and .macro are still tracked
        /// so nesting stays paired. Defines, includes and macro calls take no effect, and lines
        /// generated by data directives are flagged in turn when the loop reaches them.
        /// </summary>
        private void internel_process(int start, List<Line> lines, bool markAsInvalid = false) {
            dprint(".");
            nesting++;
            for (int i = start; i < lines.Count; i++) {
                if (!lines[i].valid) {
                    continue;
                }
                if (markAsInvalid) {
                    lines[i].valid = false;
                }
                string value = lines[i].value;
                Match match;
                // Bare directives are checked first. Only .endif acts; any other bare directive is
                // left as it is. At the top level a stray .endif stops processing and leaves the
                // count at -1, so the final check throws.
                if ((match = l1Cmd.Match(value)).Success) {
                    string cmd = match.Groups["cmd"].Value;
                    if (cmd != ".endif") {
                        continue;
                    }
                    ifdefNestingCount--;
                    lines[i].valid = false;
                    break;
                }
                // The else-if order sets precedence: a .def with an identifier alone matches here,
                // and one followed by a number matches the next pattern.
                if ((match = l1CmdIdent.Match(value)).Success) {
                    string cmd = match.Groups["cmd"].Value;
                    string text = match.Groups["text"].Value;
                    switch (cmd) {
                        case ".macro": {
                            lines[i].valid = false;
                            // recordMacro returns the index of .endmacro; the loop increment then
                            // steps past it. A false branch consumes the body but records nothing.
                            i = recordMacro(lines, ref i, text, null, markAsInvalid);
                            break;
                        }
                        case ".execm": {
                            lines[i].valid = false;
                            // A call in a false branch is not expanded.
                            if (markAsInvalid) {
                                break;
                            }
                            if (!macros.ContainsKey(text)) {
                                throw new Exception("Error: Unknown macro named '" + text + "' at " + lines[i].printable());
                            }
                            string[] resolved = macros[text].resolve(null);
                            int offset = 1;
                            foreach (string resolvedLine in resolved) {
                                // Expanded lines go right after the call, so the loop scans them
                                // next and handles directives in the body, including nested
                                // .execm. The call's list index is passed to each Line.
                                lines.Insert(i + offset, new Line(resolvedLine + "\r\n", "resolved macro '" + text + "'", (uint)i));
                                offset++;
                            }
                            break;
                        }
                        case ".def": {
                            if (markAsInvalid) {
                                break;
                            }
                            // An existing name throws even if the new value would be the same.
                            if (defines.ContainsKey(text)) {
                                throw new Exception("Multiple definition of define named '" + text + "' at " + lines[i].printable());
                            }
                            defines.Add(text, "");
                            lines[i].valid = false;
                            break;
                        }
                        case ".undef": {
                            if (markAsInvalid) {
                                break;
                            }
                            // Removing a name that is not defined is not an error.
                            defines.Remove(text);
                            lines[i].valid = false;
                            break;
                        }
                        // A recursive call handles the block and returns after the matching
                        // .endif. Inside a false branch the block is false whatever the define, so
                        // nested blocks never revive lines. Afterwards this loop resumes at i + 1
                        // and passes over the block again; the directives handled there are
                        // already flagged and are skipped.
                        case ".ifdef": {
                            bool isDefined = defines.ContainsKey(text);
                            lines[i].valid = false;
                            if (isDefined && markAsInvalid) {
                                isDefined = false;
                            }
                            ifdefNestingCount++;
                            internel_process(i + 1, lines, !isDefined);
                            break;
                        }
                        // Mirrors .ifdef with the test inverted.
                        case ".ifndef": {
                            bool isNotDefined = !defines.ContainsKey(text);
                            lines[i].valid = false;
                            if (isNotDefined && markAsInvalid) {
                                isNotDefined = false;
                            }
                            ifdefNestingCount++;
                            internel_process(i + 1, lines, !isNotDefined);
                            break;
                        }
                    }
                } else if ((match = l1CmdIdentInteger.Match(value)).Success) {
                    string cmd = match.Groups["cmd"].Value;
                    string text = match.Groups["text"].Value;
                    // The value is stored as text and not parsed here. A number operand with any
                    // directive other than .def is left untouched.
                    string integer = match.Groups["integer"].Value;
                    if (cmd == ".def" && !markAsInvalid) {
                        if (defines.ContainsKey(text)) {
                            throw new Exception("Multiple definition of define named '" + text + "' at " + lines[i].printable());
                        }
                        defines.Add(text, integer);
                        lines[i].valid = false;
                    }
                } else if ((match = l1CmdString.Match(value)).Success) {
                    string label = match.Groups["label"].Value;
                    string cmd = match.Groups["cmd"].Value;
                    string name = match.Groups["name"].Value;
                    switch (cmd) {
                        case ".incdir": {
                            // Applies to every later .incbin and .include until it is set again;
                            // with no .incdir paths are relative to the working directory. A false
                            // branch neither changes it nor reads the files named below.
                            if (markAsInvalid) {
                                break;
                            }
                            m_incdir = name;
                            lines[i].valid = false;
                            break;
                        }
                        case ".incbin": {
                            if (markAsInvalid) {
                                break;
                            }
                            string path = Path.Combine(m_incdir, name);
                            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None)) {
                                // Rounds an odd byte count up so that the last byte still gets a
                                // word; its missing low byte reads as -1 and becomes zero. Bytes
                                // are combined big-endian, e.g. bytes 12 34 56 give length 4 and
                                // the words $1234 and $5600.
                                long length = (stream.Length & 1L) == 1L ? stream.Length + 1L : stream.Length;
                                long wordCount = length / 2L;
                                ushort[] words = new ushort[wordCount];
                                for (int k = 0; k < wordCount; k++) {
                                    int high = stream.ReadByte();
                                    int low = stream.ReadByte();
                                    if (low < 0) {
                                        low = 0;
                                    }
                                    words[k] = (ushort)(high << 8 | low);
                                }
                                // Each word becomes a word line after the directive, as .string
                                // does, with the label on the first.
                                lines[i].valid = false;
                                // An empty file yields no word lines, so its label disappears with
                                // the directive.
                                for (int k = 0; k < wordCount; k++) {
                                    string generated = string.Format("{0}\tword\t${1:X4}\t;generated by incbin\r\n", k == 0 ? label : "", words[k]);
                                    lines.Insert(i + 1 + k, new Line(generated, path, 0u));
                                }
                                stream.Close();
                            }
                            break;
                        }
                        case ".include": {
                            if (markAsInvalid) {
                                break;
                            }
                            string path = Path.Combine(m_incdir, name);
                            string[] fileLines = File.ReadAllLines(path);
                            int lineNumber = 1;
                            foreach (string fileLine in fileLines) {
                                // Included lines go after the directive and are scanned next, so
                                // nested .include and other directives in the file take effect.
                                // ReadAllLines strips line endings, so a newline is added back,
                                // and each line gets the file path and its 1-based number.
                                lines.Insert(i + lineNumber, new Line(fileLine + Environment.NewLine, path, (uint)lineNumber));
                                lineNumber++;
                            }
                            lines[i].valid = false;
                            break;
                        }
                        case ".string": {
                            lines[i].valid = false;
                            // One word per UTF-16 char with no terminator; "AB" gives $0041 and
                            // $0042.
                            string text = name;
                            for (int k = 0; k < text.Length; k++) {
                                string generated = string.Format("{0}\tword\t${1:X4}\t;generated by string\r\n", k == 0 ? label : "", (ushort)text[k]);
                                lines.Insert(i + 1 + k, new Line(generated, "", 0u));
                            }
                            break;
                        }
                        case ".stringz": {
                            lines[i].valid = false;
                            // Same as .string with a zero word appended.
                            string text = name + "\0";
                            for (int k = 0; k < text.Length; k++) {
                                string generated = string.Format("{0}\tword\t${1:X4}\t;generated by stringz\r\n", k == 0 ? label : "", (ushort)text[k]);
                                lines.Insert(i + 1 + k, new Line(generated, "", 0u));
                            }
                            break;
                        }
                        case ".stringb": {
                            lines[i].valid = false;
                            string text = name;
                            // Packs two chars per word, the first in the high byte, keeping only
                            // the low 8 bits of each; an odd length is padded with a zero byte.
                            // "ABC" gives $4142 and $4300.
                            if ((text.Length & 1) == 1) {
                                text = text + '\0';
                            }
                            for (int k = 0; k < text.Length; k += 2) {
                                string generated = string.Format("{0}\tword\t${1:X4}\t;generated by stringb\r\n", k == 0 ? label : "", (text[k] & 255) << 8 | (ushort)(text[k + 1] & 255));
                                // k steps by two, so k / 2 is the word's position after the
                                // directive.
                                lines.Insert(i + 1 + k / 2, new Line(generated, "", 0u));
                            }
                            break;
                        }
                        case ".stringbz": {
                            lines[i].valid = false;
                            string text = name + "\0";
                            // With the terminator already added, padding happens only for names of
                            // even length: "AB" gives $4142 and $0000, while "ABC" gives $4142 and
                            // $4300.
                            if ((text.Length & 1) == 1) {
                                text = text + '\0';
                            }
                            for (int k = 0; k < text.Length; k += 2) {
                                string generated = string.Format("{0}\tword\t${1:X4}\t;generated by stringbz\r\n", k == 0 ? label : "", (text[k] & 255) << 8 | (ushort)(text[k + 1] & 255));
                                lines.Insert(i + 1 + k / 2, new Line(generated, "", 0u));
                            }
                            break;
                        }
                    }
                } else if ((match = l1CmdNameBrDataBr.Match(value)).Success) {
                    string cmd = match.Groups["cmd"].Value;
                    string text = match.Groups["text"].Value;
                    string data = match.Groups["data"].Value;
                    CaptureCollection captures = match.Groups["dataN"].Captures;
                    // Holds data first, then each dataN capture in order.
                    string[] arguments = new string[captures.Count + 1];
                    arguments[0] = data;
                    int index = 1;
                    foreach (Capture capture in captures) {
                        arguments[index] = capture.Value;
                        index++;
                    }
                    switch (cmd) {
                        case ".macro": {
                            lines[i].valid = false;
                            // Same as the form without arguments, but the parameter names are
                            // stored with the macro.
                            i = recordMacro(lines, ref i, text, arguments, markAsInvalid);
                            break;
                        }
                        case ".execm": {
                            lines[i].valid = false;
                            // A call in a false branch is not expanded.
                            if (markAsInvalid) {
                                break;
                            }
                            if (!macros.ContainsKey(text)) {
                                throw new Exception("Error: Unknown macro named '" + text + "' at " + lines[i].printable());
                            }
                            // The expansion is inserted in the same way as for a call without
                            // arguments.
                            string[] resolved = macros[text].resolve(arguments);
                            int offset = 1;
                            foreach (string resolvedLine in resolved) {
                                lines.Insert(i + offset, new Line(resolvedLine + "\r\n", "resolved macro '" + text + "'", (uint)i));
                                offset++;
                            }
                            break;
                        }
                    }
                } else if ((match = l1CmdNameData.Match(value)).Success) {
                    string label = match.Groups["label"].Value;
                    string cmd = match.Groups["cmd"].Value;
                    string data = match.Groups["data"].Value;
                    string comment = match.Groups["comment"].Value;
                    CaptureCollection captures = match.Groups["dataN"].Captures;
                    List<string> values = new List<string>();
                    values.Add(data);
                    foreach (Capture capture in captures) {
                        values.Add(capture.Value);
                    }
                    switch (cmd) {
                        case ".data": {
                            lines[i].valid = false;
                            for (int k = 0; k < values.Count; k++) {
                                // Each value's text is copied unchanged as a word operand, and the
                                // directive's comment is repeated on every generated line.
                                string generated = string.Format("{0}\tword\t{1}\t;generated by .data {2}\r\n", k == 0 ? label : "", values[k], comment);
                                lines.Insert(i + 1 + k, new Line(generated, "", 0u));
                            }
                            break;
                        }
                        case ".datauc": {
                            lines[i].valid = false;
                            for (int k = 0; k < values.Count; k++) {
                                // Convert.ToUInt32 parses decimal text only and throws on other
                                // forms or on negative numbers. The result is cut to 16 bits, so
                                // 70000 becomes 4464.
                                uint number = Convert.ToUInt32(values[k]);
                                number &= 65535u;
                                string generated = string.Format("{0}\tword\t{1}\t;generated by .data {2}\r\n", k == 0 ? label : "", number, comment);
                                lines.Insert(i + 1 + k, new Line(generated, "", 0u));
                            }
                            break;
                        }
                        case ".space": {
                            lines[i].valid = false;
                            // Only the first operand is read as the count; further list items are
                            // ignored.
                            uint count = (uint)xcore_tools.Common.Tools.extractInteger(data);
                            for (int k = 0; k < count; k++) {
                                string generated = string.Format("\tword\t${0:X4}\t;generated by space\r\n", 0);
                                lines.Insert(i + 1 + k, new Line(generated, "", 0u));
                            }
                            break;
                        }
                    }
                }
            }
            nesting--;
            // Checked only when the outermost call finishes, so nested calls may return with
            // blocks still open. Example: one .ifdef without .endif leaves the count at 1 and
            // throws here.
            if (nesting == 0 && ifdefNestingCount != 0) {
                throw new Exception("Error in preprocessor .ifdef/.infdef has no .endif or otherwise (count = " + ifdefNestingCount + ")");
            }
        }

        /// <summary>
        /// Takes every line up to .endmacro into the body, marked invalid, and returns the index of
        /// .endmacro. Bare directives such as .endif are part of the body too. In a false branch
        /// (markAsInvalid) the macro is not recorded.
        /// </summary>
        private int recordMacro(List<Line> lines, ref int lineNumber, string macroName, string[] macroArguments, bool markAsInvalid = false) {
            string body = "";
            bool foundEnd = false;
            // lineNumber is advanced through the ref parameter; the caller also assigns the return
            // value, so both point at .endmacro.
            lineNumber = lineNumber + 1;
            while (lineNumber < lines.Count) {
                string value = lines[lineNumber].value;
                // Definitions do not nest: a .macro inside the body is stored as text, and the
                // first bare .endmacro ends the body.
                Match match = l1Cmd.Match(value);
                if (match.Success) {
                    string cmd = match.Groups["cmd"].Value;
                    if (cmd == ".endmacro") {
                        foundEnd = true;
                        lines[lineNumber].valid = false;
                        break;
                    }
                }
                // Body lines are copied whether or not they were already flagged.
                body += lines[lineNumber].value;
                body += "\n";
                lines[lineNumber].valid = false;
                lineNumber = lineNumber + 1;
            }
            // By this point every line after .macro has already been flagged invalid.
            if (!foundEnd) {
                throw new Exception("Error: Can´t find .endmacro for macro definition '" + macroName + "'");
            }
            if (!markAsInvalid) {
                // Dictionary.Add throws if a macro of that name already exists.
                macros.Add(macroName, new PreprocessorMacro(macroName, macroArguments, body));
            }
            return lineNumber;
        }

        /// <summary>
        /// Both IPrint members forward to the printer given to the constructor; dprint carries
        /// progress output, one dot per recursion level.
        /// </summary>
        public void print(string txt) {
            m_iprint.print(txt);
        }

        public void dprint(string txt) {
            m_iprint.dprint(txt);
        }
    }
}
