/*
 * Expands assembler directives in place over a list of source lines before assembly. process
 * resets the defines and macros, walks the list through internel_process, then deletes every line
 * marked invalid. Directives are marked invalid as they are handled, and whatever they produce
 * (macro bodies, included files, generated word lines) is inserted right after them, so the same
 * walk reaches and expands it next. .ifdef and .ifndef blocks are walked by a recursive call that
 * ends at .endif, with a flag that hides the block's lines when the condition fails.
 * PreprocessorMacro holds a recorded body and turns it into lines for each .execm call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using xcore_tools.Common;
using xcore_tools;
using hcore_assembler_library;

namespace ucore_assembler_library
{
    public class PreprocessorMacro
    {
        /// <summary>
        /// Static, so it is shared by every macro and every Preprocessor and is not reset by
        /// process; '@' values keep rising across runs within the same running program.
        /// </summary>
        private static ulong m_loopCounter = 0;

        public string name;
        /// <summary>
        /// Argument names from the definition, or null for a macro defined without brackets;
        /// resolve trims each name before comparing.
        /// </summary>
        public string[] args
        {
            get;
            set;
        }
        public string text
        {
            get;
            set;
        }

        public PreprocessorMacro(string iname, string[] iargs, string itext)
        {
            name = iname;
            args = iargs;
            text = itext;
        }

        /// <summary>
        /// Whole identifiers that name an argument are replaced in one pass, so a name inside
        /// another name or inside an inserted value stays as it is. '@' becomes a counter that
        /// rises on each expansion, giving every expansion unique label text.
        /// </summary>
        public string[] resolve(string[] iargs)
        {
            string textr = text;
            if (args != null)
            {
                // Checked only when the definition has arguments; a macro defined without
                // arguments skips substitution entirely.
                if (iargs.Length != args.Length)
                {
                    throw new Exception("Error at preprocessor macro resolving, argument count is not equal to definition at macro name '" + name + "'");
                }

                // For example, with arguments (src, dst), body "mov src,dst" and call values (r1,
                // r2), the body becomes "mov r1,r2", while "srcx" stays whole because only
                // complete identifiers are compared.
                textr = Regex.Replace(textr, "[A-Za-z_][A-Za-z0-9_]*", m =>
                {
                    int i = Array.FindIndex(args, a => a.Trim() == m.Value);
                    return i < 0 ? m.Value : iargs[i];
                });
            }
            textr = textr.Replace("@", "" + m_loopCounter);
            // The counter advances on every expansion, even when the body has no '@'; with the
            // counter at 7, "loop@" becomes "loop7".
            m_loopCounter++;

            // The recorded body ends with a newline, so the last element is an empty string and an
            // empty line follows every expansion.
            return textr.Split(new Char[] { '\n' });
        }
    }

    class Preprocessor : IPrint
    {
        /// <summary>
        /// Define names mapped to their value text, which is empty for a .def without a value. The
        /// map stays readable after process and is passed to the hcore assembler.
        /// </summary>
        public Dictionary<string, string> defines = new Dictionary<string, string>();
        /// <summary>
        /// Macros by name, recorded by .macro and looked up by .execm, so a macro must be defined
        /// above its first call.
        /// </summary>
        Dictionary<string, PreprocessorMacro> macros = new Dictionary<string, PreprocessorMacro>();

        // no capture groups
        private const string m_cmd = @"^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\s]+(?<cmd>\.[A-Za-z][A-Za-z0-9_]*)[\s]*(?<comment>;[^\n]*)?$";
        /// <summary>
        /// Every pattern needs whitespace before the dot command. A directive at column 0 without a
        /// label therefore matches none and passes through unchanged. A label, when present, must
        /// start the line and have at least two characters.
        /// </summary>
        Regex l1Cmd = new Regex(m_cmd, RegexOptions.Compiled);

        // one capture group: string
        private const string m_cmd_string = "^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\\s]+(?<cmd>\\.[A-Za-z][A-Za-z0-9_]*)[\\s]+\\\"(?<name>[^\\\"]+)\\\"[\\s]*(?<comment>;[^\\n]*)?$";
        Regex l1CmdString = new Regex(m_cmd_string, RegexOptions.Compiled);

        // one capture group: text
        private const string m_cmd_ident = @"^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\s]+(?<cmd>\.[A-Za-z][A-Za-z0-9_]*)[\s]+(?<text>[A-Za-z][A-Za-z0-9]*)[\s]*(?<comment>;[^\n]*)?$";
        Regex l1CmdIdent = new Regex(m_cmd_ident, RegexOptions.Compiled);

        // two capture group: text, integer
        private const string m_cmd_ident_integer = @"^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\s]+(?<cmd>\.[A-Za-z][A-Za-z0-9_]*)[\s]+(?<text>[A-Za-z][A-Za-z0-9]*)[\s]+(?<integer>[\-\+$%0-9][A-Fa-f0-9]*)[\s]*(?<comment>;[^\n]*)?$";
        Regex l1CmdIdentInteger = new Regex(m_cmd_ident_integer, RegexOptions.Compiled);

        // one capture group: text, data, dataN
        private const string m_cmd_br_data_br = @"^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\s]+(?<cmd>\.[A-Za-z][A-Za-z0-9_]*)[\s]+(?<text>[A-Za-z][A-Za-z0-9]*)[\s]*\([\s]*((?<data>[^,^\s^;]+))[\s]*([,](?<dataN>[^,^;]+)[\s]*)*[\s]*\)[\s]*(?<comment>;[^\n]*)?$";
        Regex l1CmdNameBrDataBr = new Regex(m_cmd_br_data_br, RegexOptions.Compiled);

        // one capture group: data, dataN
        private const string m_cmd_data = @"^(?<label>[A-Za-z][A-Za-z0-9_]+)?[\s]+(?<cmd>\.[A-Za-z][A-Za-z0-9_]*)[\s]+((?<data>[^,^\s^;]+))[\s]*([,](?<dataN>[^,^;]+)[\s]*)*[\s]*(?<comment>;[^\n]*)?$";
        Regex l1CmdNameData = new Regex(m_cmd_data, RegexOptions.Compiled);

        IPrint m_iprint;
        /// <summary>
        /// Passed to the hcore assembler's parse for each .asmhcore directive.
        /// </summary>
        public bool hcoreTrace
        {
            get;
            set;
        }

        /// <summary>
        /// Base folder for .include, .incbin and .asmhcore. It is set by .incdir, and process does
        /// not reset it, so it carries over into later runs.
        /// </summary>
        string m_incdir = "";
        /// <summary>
        /// Recursion depth of internel_process; the unbalanced-block check runs only when the
        /// outermost call returns.
        /// </summary>
        int nesting;
        /// <summary>
        /// Count of open .ifdef/.ifndef blocks, raised before each recursive call and lowered at
        /// each .endif.
        /// </summary>
        int ifdefNestingCount;

        public Preprocessor(IPrint iprint)
        {
            hcoreTrace = false;
            m_iprint = iprint;
        }

        public void process(List<xcore_tools.Data.Line> lines)
        {
            nesting = 0;
            ifdefNestingCount = 0;
            // Clearing here means each run starts fresh, so defines and macros from an earlier
            // list are not visible.
            defines.Clear();
            macros.Clear();
            dprint("Preprocess (");

            internel_process(0, lines);

            dprint(") found " + defines.Count + " identifier\n");

            // Invalid lines are removed only after the whole walk, because the walk relies on list
            // indexes while inserting lines. For example, a .def line followed by a .string "ab"
            // line leaves just the two generated word lines.
            for (int i = 0; i < lines.Count; i++)
            {
                xcore_tools.Data.Line l = lines[i];
                if (l.valid == false)
                {
                    lines.RemoveAt(i);
                    i--;
                    continue;
                }
            }

        }

        /// <summary>
        /// start is the index to begin at. markAsInvalid is true inside a block whose condition
        /// failed; every visited line is then hidden, while block and macro directives are still
        /// tracked so the matching .endif and .endmacro are found.
        /// </summary>
        private void internel_process(int start, List<xcore_tools.Data.Line> lines, bool markAsInvalid = false)
        {
            dprint(".");
            nesting++;

            for (int lineNumber = start; lineNumber < lines.Count; lineNumber++)
            {
                // Skips lines already handled, such as directives processed inside a nested block
                // before this level walks over them again.
                if (lines[lineNumber].valid == false)
                {
                    continue;
                }

                if (markAsInvalid)
                {
                    // In a false block each line is marked before it is parsed, including lines
                    // that expansions insert after it, so nothing from the block survives the
                    // final removal.
                    lines[lineNumber].valid = false;
                }

                string line = lines[lineNumber].value;
                Match match;

                // The patterns are tried in this order and only the first match is handled. A line
                // caught by an earlier pattern whose switch has no case for its command is left
                // unchanged, even if a later pattern has a case for it.
                if ((match = l1Cmd.Match(line)).Success)
                {
                    string cmdLabel = match.Groups["label"].Value;
                    string cmdCommand = match.Groups["cmd"].Value;
                    if (cmdCommand == ".endif")
                    {
                        // The .endif ends this recursion level, and the calling loop then resumes
                        // right after its .ifdef and walks the block again, finding the directives
                        // handled here already invalid. A stray .endif at the outer level drives
                        // the count negative, and the check at the end turns that into an
                        // exception.
                        ifdefNestingCount--;
                        lines[lineNumber].valid = false;
                        break;
                    }
                }
                else if ((match = l1CmdIdent.Match(line)).Success)
                {
                    string cmdLabel = match.Groups["label"].Value;
                    string cmdCommand = match.Groups["cmd"].Value;
                    string cmdValue = match.Groups["text"].Value;
                    switch (cmdCommand)
                    {
                        case ".macro":
                            {
                                lines[lineNumber].valid = false;
                                string[] mArgs = null;

                                // recordMacro consumes the body through .endmacro and returns that
                                // index, so the loop continues after the definition. Inside a false
                                // block the body is consumed but the macro is not recorded.
                                lineNumber = recordMacro(lines, ref lineNumber, cmdValue, mArgs, markAsInvalid);
                            }
                            break;
                        case ".execm":
                            {
                                lines[lineNumber].valid = false;
                                // A call in a false block is not expanded.
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                if (!macros.ContainsKey(cmdValue))
                                {
                                    throw new Exception("Error: Unknown macro named '" + cmdValue + "' at " + lines[lineNumber].printable());
                                }
                                PreprocessorMacro m = macros[cmdValue];
                                string[] mArgs = null;

                                string[] resolvedMacro = m.resolve(mArgs);
                                // Expanded lines go directly after the call, so the loop reaches
                                // them next and handles any directives inside them, nested calls
                                // included. Each new line takes the call's list index as its line
                                // number, not a source line number.
                                int added = 1;

                                foreach (string newMline in resolvedMacro)
                                {
                                    lines.Insert(lineNumber + added, new xcore_tools.Data.Line(newMline, "resolved macro '" + cmdValue + "'", (uint)lineNumber));
                                    added++;
                                }
                            }
                            break;
                        case ".def":
                            {
                                // Inside a false block the define is neither recorded nor checked
                                // for duplicates.
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                // Redefining a name throws unless an .undef removed it first.
                                if (defines.ContainsKey(cmdValue))
                                {
                                    throw new Exception("Multiple definition of define named '" + cmdValue + "' at " + lines[lineNumber].printable());
                                }
                                // A define without a value stores empty text; .ifdef and .ifndef
                                // only test whether the name exists.
                                defines.Add(cmdValue, "");
                                lines[lineNumber].valid = false;
                            }
                            break;
                        case ".undef":
                            {
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                // Removing a name that is not defined does nothing.
                                defines.Remove(cmdValue);
                                lines[lineNumber].valid = false;
                            }
                            break;
                        case ".ifdef":
                            {
                                bool cmdIsDefined;

                                // When the name is missing, the recursive call below gets
                                // markAsInvalid = true and hides the block up to its .endif.
                                cmdIsDefined = defines.ContainsKey(cmdValue);
                                lines[lineNumber].valid = false;
                                if (cmdIsDefined)
                                {
                                    if (markAsInvalid)
                                    { // the line is already removed by an other ifdefm so go one step above, mark this part as invald
                                        cmdIsDefined = false;
                                    }
                                }


                                // Raised before the block is walked so that the .endif closing it
                                // brings the count back; the walk starts on the line after this
                                // directive.
                                ifdefNestingCount++;
                                internel_process(lineNumber + 1, lines, !cmdIsDefined);

                            }
                            break;
                        case ".ifndef":
                            {
                                bool cmdIsDefined;

                                // The test is inverted here: the variable is true when the name is
                                // not defined, and in that case the block is kept.
                                cmdIsDefined = !defines.ContainsKey(cmdValue);
                                lines[lineNumber].valid = false;
                                if (cmdIsDefined)
                                {
                                    if (markAsInvalid)
                                    { // the line is already removed by an other ifdefm so go one step above, mark this part as invald
                                        cmdIsDefined = false;
                                    }
                                }
                                ifdefNestingCount++;
                                internel_process(lineNumber + 1, lines, !cmdIsDefined);
                            }
                            break;
                    }
                }
                else if ((match = l1CmdIdentInteger.Match(line)).Success)
                {
                    string cmdLabel = match.Groups["label"].Value;
                    string cmdCommand = match.Groups["cmd"].Value;
                    string cmdValue = match.Groups["text"].Value;
                    string cmdInteger = match.Groups["integer"].Value;
                    switch (cmdCommand)
                    {
                        case ".def":
                            {
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                if (defines.ContainsKey(cmdValue))
                                {
                                    throw new Exception("Multiple definition of define named '" + cmdValue + "' at " + lines[lineNumber].printable());
                                }
                                // The value text is stored as written, for example ".def SIZE $20"
                                // maps SIZE to "$20".
                                defines.Add(cmdValue, cmdInteger);
                                lines[lineNumber].valid = false;
                            }
                            break;
                    }
                }
                else if ((match = l1CmdString.Match(line)).Success)
                {
                    string cmdLabel = match.Groups["label"].Value;
                    string cmdCommand = match.Groups["cmd"].Value;
                    string cmdValue = match.Groups["name"].Value;
                    switch (cmdCommand)
                    {
                        case ".incdir":
                            {
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                // Later path-based directives combine their file name with this
                                // folder, in this run and later ones; the setting is not limited
                                // to the current file.
                                m_incdir = cmdValue;
                                lines[lineNumber].valid = false;
                            }
                            break;
                        case ".incbin":
                            {
                                // A file named in a false block is not read.
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                string f = Path.Combine(m_incdir, cmdValue);
                                using (FileStream fin = File.Open(f, FileMode.Open, FileAccess.Read, FileShare.None))
                                {
                                    long sizeBytes = fin.Length;
                                    // For example, a 3-byte file 12 34 56 gives sizeBytes 4 and
                                    // the words 0x1234 and 0x5600: bytes pair up high byte first,
                                    // and a missing last byte counts as zero.
                                    sizeBytes = ((sizeBytes & 1) == 1) ? sizeBytes + 1 : sizeBytes;
                                    long sizeShort = sizeBytes / 2;
                                    ushort[] fileContent = new ushort[sizeShort];
                                    for (int i = 0; i < sizeShort; i++)
                                    {
                                        int v1 = fin.ReadByte();
                                        int v2 = fin.ReadByte();
                                        // ReadByte returns -1 at the end of the file, which
                                        // happens here only for the second byte of an odd-sized
                                        // file.
                                        if (v2 < 0)
                                        {
                                            v2 = 0;
                                        }
                                        fileContent[i] = (ushort)((v1 << 8) | v2);
                                    }
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line("", 0, fileContent);
                                    // The directive line keeps only its label, which names the first
                                    // word of the binary line inserted right after it.
                                    lines[lineNumber].value = cmdLabel;
                                    lines.Insert(lineNumber + 1, l);
                                    fin.Close();
                                }
                            }
                            break;
                        case ".include":
                            {
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                string fileInclude = Path.Combine(m_incdir, cmdValue);
                                // Included lines are inserted after the directive and walked next,
                                // so directives in them, nested includes too, are processed. Paths
                                // stay relative to the include folder, not to the including file,
                                // and each new line is numbered 1, 2, and so on by its position in
                                // the included file.
                                string[] includedLines = File.ReadAllLines(fileInclude);
                                int added = 1;
                                foreach (string newLine in includedLines)
                                {
                                    lines.Insert(lineNumber + added, new xcore_tools.Data.Line(newLine, fileInclude, (uint)added));
                                    added++;
                                }
                                lines[lineNumber].valid = false;

                            }
                            break;
                        case ".asmhcore":
                            {
                                lines[lineNumber].valid = false;
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                string fileInclude = Path.Combine(m_incdir, cmdValue);

                                // Passing this as the printer routes the hcore assembler's output
                                // through this preprocessor's print and dprint. It parses with the
                                // current defines, so .def lines above this directive affect its
                                // result.
                                HCoreAssembler hcoreAssembler = new HCoreAssembler(this);
                                hcoreAssembler.sourceFile = fileInclude;
                                hcoreAssembler.parse(defines, hcoreTrace);
                                List<uint> ret = hcoreAssembler.assembleAndGetData();
                                for (int i = 0; i < ret.Count; i++)
                                {
                                    uint v = ret[i];
                                    // Each 32-bit result becomes one .data line of two 16-bit
                                    // words, high half first; for example, 0x12345678 gives ".data
                                    // $1234,$5678". The first line takes the label, and the .data
                                    // case expands these lines into word lines when the loop
                                    // reaches them.
                                    string sl = string.Format("{0}\t.data\t${1:X4},${2:X4}\t;generated by hcore assembler '" + fileInclude + "'", i == 0 ? cmdLabel : "", (ushort)(v >> 16), (ushort)(v & 0xffff));
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line(sl, "", 0);
                                    lines.Insert(lineNumber + 1 + i, l);
                                }


                            }
                            break;
                        case ".string":
                            {
                                lines[lineNumber].valid = false;
                                string text = cmdValue;
                                for (int i = 0; i < text.Length; i++)
                                {
                                    // One word per character from its 16-bit code, so "Hi" gives
                                    // $0048 and $0069. The name group needs at least one
                                    // character, so an empty quoted string does not match this
                                    // pattern.
                                    string sl = string.Format("{0}\tword\t${1:X4}\t;generated by string", i == 0 ? cmdLabel : "", (ushort)text[i]);
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line(sl, "", 0);
                                    lines.Insert(lineNumber + 1 + i, l);
                                }
                            }
                            break;
                        case ".stringz":
                            {
                                lines[lineNumber].valid = false;
                                // The added zero character becomes a terminating $0000 word after
                                // the text.
                                string text = cmdValue + "\0";
                                for (int i = 0; i < text.Length; i++)
                                {
                                    string sl = string.Format("{0}\tword\t${1:X4}\t;generated by stringz", i == 0 ? cmdLabel : "", (ushort)text[i]);
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line(sl, "", 0);
                                    lines.Insert(lineNumber + 1 + i, l);
                                }
                            }
                            break;
                        case ".stringb":
                            {
                                lines[lineNumber].valid = false;
                                string text = cmdValue;
                                // Two characters are packed per word, the first in the high byte,
                                // keeping only the low 8 bits of each. For example, "abc" is
                                // padded to four characters and gives $6162 and $6300.
                                if ((text.Length & 1) == 1)
                                {
                                    text += '\0'; // extend by zero char if string is not word aligned.
                                }

                                for (int i = 0; i < text.Length; i += 2)
                                {
                                    string sl = string.Format("{0}\tword\t${1:X4}\t;generated by stringb", i == 0 ? cmdLabel : "",
                                        ((text[i] & 0xff) << 8) | text[i + 1] & 0xff);
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line(sl, "", 0);
                                    // i / 2 is the word index, so the packed words follow the
                                    // directive in order.
                                    lines.Insert(lineNumber + 1 + i / 2, l);
                                }
                            }
                            break;
                        case ".stringbz":
                            {
                                lines[lineNumber].valid = false;
                                // The terminator is added before padding. "ab" becomes four
                                // characters and gives $6162,$0000, while "abc" needs no pad and
                                // gives $6162,$6300 with the terminator in the low byte.
                                string text = cmdValue + "\0";
                                if ((text.Length & 1) == 1)
                                {
                                    text += '\0'; // extend by zero char if string is not word aligned.
                                }

                                for (int i = 0; i < text.Length; i += 2)
                                {
                                    string sl = string.Format("{0}\tword\t${1:X4}\t;generated by stringbz", i == 0 ? cmdLabel : "",
                                        ((text[i] & 0xff) << 8) | text[i + 1] & 0xff);
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line(sl, "", 0);
                                    lines.Insert(lineNumber + 1 + i / 2, l);
                                }
                            }
                            break;

                    }
                }
                else if ((match = l1CmdNameBrDataBr.Match(line)).Success)
                {
                    string cmdLabel = match.Groups["label"].Value;
                    string cmdCommand = match.Groups["cmd"].Value;
                    string cmdValueName = match.Groups["text"].Value;
                    string cmdValueData = match.Groups["data"].Value;
                    string cmdValueComment = match.Groups["comment"].Value;
                    // This branch matches the name(arg, ...) form. The first argument cannot
                    // contain whitespace, later ones are trimmed, and their order gives the
                    // positions resolve uses.
                    CaptureCollection cmdValueDataN = match.Groups["dataN"].Captures;
                    string[] mArgs = new string[cmdValueDataN.Count + 1];
                    mArgs[0] = cmdValueData;
                    int i = 1;
                    foreach (Capture capture in cmdValueDataN)
                    {
                        mArgs[i] = capture.Value.Trim();
                        i++;
                    }

                    switch (cmdCommand)
                    {
                        case ".macro":
                            {
                                lines[lineNumber].valid = false;
                                // The bracketed list becomes the macro's argument names.
                                lineNumber = recordMacro(lines, ref lineNumber, cmdValueName, mArgs, markAsInvalid);
                            }
                            break;
                        case ".execm":
                            {
                                lines[lineNumber].valid = false;
                                // A call in a false block is not expanded.
                                if (markAsInvalid)
                                {
                                    continue;
                                }
                                if (!macros.ContainsKey(cmdValueName))
                                {
                                    throw new Exception("Error: Unknown macro named '" + cmdValueName + "' at " + lines[lineNumber].printable());
                                }
                                PreprocessorMacro m = macros[cmdValueName];

                                // resolve throws if the call passes a different number of values
                                // than the definition names.
                                string[] resolvedMacro = m.resolve(mArgs);
                                int added = 1;

                                foreach (string newMline in resolvedMacro)
                                {
                                    lines.Insert(lineNumber + added, new xcore_tools.Data.Line(newMline, "resolved macro '" + cmdValueName + "'", (uint)lineNumber));
                                    added++;
                                }

                            }
                            break;
                    }

                }
                else if ((match = l1CmdNameData.Match(line)).Success)
                {
                    string cmdLabel = match.Groups["label"].Value;
                    string cmdCommand = match.Groups["cmd"].Value;
                    string cmdValueData = match.Groups["data"].Value;
                    string cmdValueComment = match.Groups["comment"].Value;
                    CaptureCollection cmdValueDataN = match.Groups["dataN"].Captures;
                    // Items after the first keep any surrounding spaces the pattern captured and
                    // are copied into the word lines as written.
                    List<string> mArgs = new List<string>();
                    mArgs.Add(cmdValueData);
                    foreach (Capture capture in cmdValueDataN)
                    {
                        mArgs.Add(capture.Value);
                    }


                    switch (cmdCommand)
                    {
                        case ".data":
                            {
                                lines[lineNumber].valid = false;
                                for (int i = 0; i < mArgs.Count; i++)
                                {
                                    string value = mArgs[i];
                                    // Each item becomes its own word line, in order, with the
                                    // label on the first and the source comment appended to each;
                                    // for example, "buf .data 1,2" gives a "buf" line with word 1,
                                    // then a line with word 2.
                                    string sl = string.Format("{0}\tword\t{1}\t;generated by .data {2}", i == 0 ? cmdLabel : "", value, cmdValueComment);
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line(sl, "", 0);
                                    lines.Insert(lineNumber + 1 + i, l);
                                }
                            }
                            break;
                        case ".datauc":
                            {
                                lines[lineNumber].valid = false;
                                for (int i = 0; i < mArgs.Count; i++)
                                {
                                    // Convert.ToUInt32 reads plain decimal text only, so "$10"
                                    // throws. The result is cut to 16 bits and written in decimal;
                                    // for example, 70000 becomes 4464.
                                    uint value = Convert.ToUInt32(mArgs[i]) & 0xffff;
                                    string sl = string.Format("{0}\tword\t{1}\t;generated by .data {2}", i == 0 ? cmdLabel : "", value, cmdValueComment);
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line(sl, "", 0);
                                    lines.Insert(lineNumber + 1 + i, l);
                                }
                            }
                            break;
                        case ".space":
                            {

                                lines[lineNumber].valid = false;
                                // Only the first item is used as the count of zero words. A count
                                // of 0 inserts nothing, so a label on the line is dropped with it.
                                uint size = (uint)Tools.extractInteger(cmdValueData);
                                for (int i = 0; i < size; i++)
                                {
                                    uint value = 0;
                                    string sl = string.Format("{0}\tword\t${1:X4}\t;generated by space", i == 0 ? cmdLabel : "", value);
                                    xcore_tools.Data.Line l = new xcore_tools.Data.Line(sl, "", 0);
                                    lines.Insert(lineNumber + 1 + i, l);
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // nothing to do.
                }
            }
            nesting--;

            // Only the outermost call checks, because inner levels return while their enclosing
            // blocks are still open. A missing .endif leaves the count above zero, since that
            // recursion runs to the end of the list.
            if (nesting == 0)
            {
                if (ifdefNestingCount != 0)
                {
                    throw new Exception("Error in preprocessor .ifdef/.infdef has no .endif or otherwise (count = " + ifdefNestingCount + ")");
                }
            }
        }
        /// <returns>new lineNumber</returns>
        private int recordMacro(List<xcore_tools.Data.Line> lines, ref int lineNumber, string macroName, string[] macroArguments, bool markAsInvalid = false)
        {
            // Collects the raw body lines verbatim, bare directives such as .endif included, each
            // followed by a newline, until .endmacro.
            // Every consumed line is marked invalid so no pass assembles it directly.
            string macroContent = "";
            bool endFound = false;
            // Scanning starts on the line after the .macro directive.
            lineNumber++;
            while (lineNumber < lines.Count)
            {
                string line = lines[lineNumber].value;
                Match match;

                if ((match = l1Cmd.Match(line)).Success)
                {
                    string cmdCommand = match.Groups["cmd"].Value;
                    // Only a bare .endmacro line ends the body; a .macro inside the body is stored
                    // as text and is closed by this same first .endmacro.
                    if (cmdCommand == ".endmacro")
                    {
                        endFound = true;
                        lines[lineNumber].valid = false;
                        break;
                    }
                }
                macroContent += lines[lineNumber].value;
                macroContent += "\n";
                lines[lineNumber].valid = false;
                lineNumber++;
            }
            if (!endFound)
            {
                throw new Exception("Error: Can´t find .endmacro for macro definition '" + macroName + "'");
            }
            if (!markAsInvalid)
            {
                // Dictionary.Add throws when a macro of the same name is already recorded.
                macros.Add(macroName, new PreprocessorMacro(macroName, macroArguments, macroContent));
            }
            // Returns the index of the .endmacro line; the caller's loop step then moves past it.
            return lineNumber;
        }

        /// <summary>
        /// print text
        /// </summary>
        /// <param name="txt"></param>
        public void print(string txt)
        {
            // print and dprint implement IPrint by forwarding to m_iprint, which lets this object
            // be handed to the hcore assembler as its printer.
            m_iprint.print(txt);
        }
        public void dprint(string txt)
        {
            m_iprint.dprint(txt);
        }

    }

}
