/*
 * Feeds assembly text through HCoreAssembler and checks the 32-bit words it returns, the trace and
 * warning text sent to its IPrint log, and the exceptions it throws. assemble writes the source to
 * a temporary file, parses it with an empty define dictionary and optional tracing, and then
 * assembles it. Log collects what the assembler prints. One test also decodes words directly with
 * HOpcode.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using hcore_assembler_library;
using xcore_tools;
using Xunit;

namespace xcore_tests
{
    /// <summary>
    /// IPrint sink that keeps print output and discards dprint output; each append holds a lock so
    /// concurrent print calls don't interleave.
    /// </summary>
    public class Log : IPrint
    {
        public StringBuilder text = new StringBuilder();
        public void print(string txt) { lock (text) text.Append(txt); }
        public void dprint(string txt) { }
    }

    public class HCoreAssemblerTests
    {
        static List<uint> assemble(string source, Log log, bool trace = false)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, source);
            // The source reaches the assembler only through sourceFile, so it is set before parse.
            var assembler = new HCoreAssembler(log) { sourceFile = file };
            assembler.parse(new Dictionary<string, string>(), trace);
            return assembler.assembleAndGetData();
        }

        [Fact]
        public void AssemblesEveryOperandForm()
        {
            // One line per operand form: $ hex, % binary and decimal immediates, labels, condition
            // suffixes, both comment styles, an org and a data word; the last expected word,
            // 0x1234, is word 4660.
            var words = assemble(
                "start add.ts r1, r2, $7f ; comment\n" +
                "loop\n" +
                " move.tc hold, %1011\n" +
                " ld r5, last, u3 /* block */\n" +
                "  br.ne loop\n" +
                " jmp >>>tab\n" +
                " st t1, r2, -2\n" +
                " idle\n" +
                " org $df100020\n" +
                "tab word 4660\n", new Log());
            Assert.Equal(new uint[] { 0x0980417F, 0x02E0000B, 0xC0414980, 0x2BFFFFF2, 0x24E000DF, 0x5420417E, 0xB4E00000, 0x00001234 }, words);
        }

        [Fact]
        public void TraceListsAddressWordAndSource()
        {
            var log = new Log();
            assemble("start add.ts r1, r2, $7f\n org $df100010\n br start\n", log, true);
            // With no org the code starts at DF100000, and the br at DF100010 back to start
            // assembles to 28FFFFE6.
            Assert.Contains("HCore Trace Long Style\nDF100000:0980417F => add.ts          r1,r2,$07F\nDF100010:28FFFFE6 => br ", log.text.ToString());
        }

        [Fact]
        public void HazardWarningsNameTheWritingLine()
        {
            var log = new Log();
            string file = Path.GetTempFileName();
            assemble(" nop\n add r1, r2, r3\n add r4, r5, r1\n ld r6, r7, r8\n add r9, r6, r6\n nop\n nop\n nop\n nop\n", log);
            string text = log.text.ToString();
            Assert.Contains("RAW Hazard +1 Cycle RA read r1 write r1 at Line 2 in File ", text);
            Assert.Contains("Register Lock Hazard (WAL Wait and Lock) +1 Cycle RA read r6 write r6 at Line 4", text);
            // The expected RB text has two spaces before +1, which matches the message exactly.
            Assert.Contains("Register Lock Hazard (WAL Wait and Lock)  +1 Cycle RB read r6 write r6 at Line 4", text);
        }

        [Fact]
        public void PreprocessorDirectivesExpandBeforeParsing()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "inc.hasm"), " word $11\n word $22\n");
            File.WriteAllBytes(Path.Combine(dir, "bin.dat"), new byte[] { 0x12, 0x34, 0x56 });
            var words = assemble(
                " .def FAST\n" +
                " .ifdef FAST\n word 1\n .endif\n" +
                " .ifndef FAST\n word 2\n .endif\n" +
                " .macro twice (a)\n word a\n word a\n .endmacro\n" +
                " .execm twice ($33)\n" +
                " .incdir \"" + dir + "\"\n" +
                " .include \"inc.hasm\"\n" +
                " .incbin \"bin.dat\"\n" +
                "txt .string \"AB\"\n" +
                " .data $44, 5\n" +
                " .space 2\n" +
                " word txt\n", new Log());
            // The three .incbin bytes pack two per word, high byte first, with a zero fill (1234,
            // 5600). .string puts one character per word. txt is the eighth word, so its address
            // DF10000E is 14 past the DF100000 start, at two per word.
            Assert.Equal(new uint[] { 1, 0x33, 0x33, 0x11, 0x22, 0x1234, 0x5600, 0x41, 0x42, 0x44, 5, 0, 0, 0xDF10000E }, words);
        }

        [Fact]
        public void FalseBranchesMacroBodiesAndDecodedPaths()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "inc.hasm"), " word $11\n");
            // The missing files inside the false .ifndef block are never opened, so no error is
            // raised. The .ifdef inside the twice body is evaluated when the macro expands, so
            // 0x44 appears twice.
            var words = assemble(
                " .def FAST\n .incdir \"" + dir + "\"\n" +
                " .ifdef FAST\n .macro m (a)\n word a\n .endmacro\n .endif\n" +
                " .ifndef FAST\n .macro m (a)\n word 9\n .endmacro\n .incdir \"nowhere\"\n .include \"missing.hasm\"\n .incbin \"missing.bin\"\n .endif\n" +
                " .macro twice (a)\n .ifdef FAST\n word a\n .endif\n word a\n .endmacro\n" +
                " .execm m ($33)\n .execm twice ($44)\n" +
                " .include \"inc.hasm\"\n", new Log());
            Assert.Equal(new uint[] { 0x33, 0x44, 0x44, 0x11 }, words);

            // ldc, gssr, a conditional st and uexec decode to the paths of the opcode table
            var op = new hcore_assembler_library.Opcode.HOpcode();
            // decode loads a raw word, and the path name and the in-order flag then describe it.
            var paths = new[] { 0xC6000000u, 0xC3000000u, 0x5420417Eu, 0x5C000000u }.Select(w => { op.decode(w); return op.getExecutionPathAsString() + " " + op.isInOrder(); });
            Assert.Equal(new[] { "memory False", "in order True", "memory False", "uctrl False" }, paths);
        }

        [Fact]
        public void SyntaxErrorNamesItsLine()
        {
            var error = Assert.Throws<System.Exception>(() => assemble(" nop\n add r1 r2\n nop\n", new Log()));
            // The 32-character prefix is the same text that the StartsWith checks below compare.
            Assert.Equal("SyntaxError at Line 2 Filename '", error.Message.Substring(0, 32));
            Assert.StartsWith("SyntaxError at Line 2 Filename '", Assert.Throws<System.Exception>(() => assemble(" nop\n add r1, r2\n nop\n", new Log())).Message);
            Assert.StartsWith("SyntaxError at Line 2 Filename '", Assert.Throws<System.Exception>(() => assemble(" nop\n add r1, r2 ; note\n", new Log())).Message);
            // The '#' character already fails in the lexer, before any syntax check.
            Assert.StartsWith("LexicalError at Line 1", Assert.Throws<System.Exception>(() => assemble(" add r1, r2, #3\n", new Log())).Message);
        }
    }
}
