/*
 * Runs ucore_assembler_console.exe through GfxConvertConTests.Run in a fresh folder that holds
 * prog.asm, and checks its console report and the raw, MIF and debug files it writes. Assemble
 * always passes -s prog.asm -o out, so the outputs are out.raw, out.mif and out.debug in that
 * folder. Raw files hold 16-bit words with the high byte first, and unused words read FFFF.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ucore_assembler_library;
using Xunit;

namespace xcore_tests
{
    public class UcoreAssemblerConsoleTests
    {
        /// <summary>
        /// Eight words in all: three instructions, a branch to its own label and four nops, which
        /// assemble to FFFF as the asmhcore test shows.
        /// </summary>
        const string Program = "start\tmovei r1, 5\n\tmovei r2, 3\n\tadd r3, r1, r2\nloop\tbr loop\n\tnop\n\tnop\n\tnop\n\tnop\n";

        public static string Dir()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Assemble(string dir, string source, string args)
        {
            File.WriteAllText(Path.Combine(dir, "prog.asm"), source);
            // The working directory is dir, so prog.asm and relative include paths resolve there.
            return GfxConvertConTests.Run("ucore_assembler_console.exe", "-s prog.asm -o out " + args, dir);
        }

        [Fact]
        public void StoresMifRawAndDebug()
        {
            string dir = Dir();
            // -stlength 16 fixes the store at 16 words, so the 8 used words report 50%.
            string output = Assemble(dir, Program, "-smif -sraw -sdebug -stlength 16");
            Assert.Contains("Use 8 of 16 words (50%)", output);
            Assert.Equal("01050203 80CACFFC FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF FFFFFFFF".Replace(" ", ""),
                BitConverter.ToString(File.ReadAllBytes(Path.Combine(dir, "out.raw"))).Replace("-", ""));

            string mif = File.ReadAllText(Path.Combine(dir, "out.mif"));
            // MIF addresses are unsigned decimal, so the last of the 16 words is 00000015, and
            // each line carries the listing for its word.
            Assert.StartsWith("WIDTH=16;\nDEPTH=16;\nADDRESS_RADIX=UNS;\nDATA_RADIX=HEX;\nCONTENT BEGIN\n    00000000 : 0105;-- 0000 0105 [start     ] movei     r1,$05", mif);
            Assert.Contains("    00000003 : CFFC;-- 0003 CFFC [loop      ] br        $FFC", mif);
            Assert.EndsWith("    00000015 : FFFF;-- empty\nEND;\n", mif);

            using (var file = File.OpenRead(Path.Combine(dir, "out.debug")))
            {
                // out.debug is a BinaryFormatter-serialized DebugData that holds the opcodes and
                // the label table.
                var data = (DebugData)new BinaryFormatter().Deserialize(file);
                Assert.Equal(8, data.opcodes.Count);
                // The listing shows add's source registers as r2,r1, the reverse of the order in
                // the source line.
                Assert.Equal("0002 80CA [          ] add       r3,r2,r1 ", data.opcodes[2].trace(true));
                Assert.Equal(new[] { "loop", "start" }, data.labels.getLabels().OrderBy(l => l));
            }
        }

        [Fact]
        public void TraceLengthAndHazardLevels()
        {
            string dir = Dir();
            // -stnotfixed sizes the store to the used words, 8 of 8, so the MIF depth is 8.
            string output = Assemble(dir, Program, "-trace -smif -stnotfixed");
            Assert.Contains("Trace opcodes\n0000 0105 [start     ] movei     r1,$05 \n0001 0203", output);
            Assert.Contains("Use 8 of 8 words (100%)", output);
            Assert.Contains("DEPTH=8;", File.ReadAllText(Path.Combine(dir, "out.mif")));
            Assert.Contains("Warning: Reg/Reqload hazard! Register r2 has write/read hazard detected at Line 2 in File prog.asm", output);

            // a branch in the delay slots of a jump is reported from level 2 on
            const string slots = "\tjmpi r1, 8\n\tnop\n\tbr 4\n\tnop\n\tnop\n\tnop\n";
            Assert.DoesNotContain("branch in branch delay slot", Assemble(dir, slots, "-wlevel 1"));
            Assert.Contains("Warning: Instruction (+2) is branch in branch delay slot (this is very dangerous if irq is enabled) detected at Line 1", Assemble(dir, slots, "-wlevel 2"));
        }

        [Fact]
        public void PreprocessorDirectives()
        {
            string dir = Dir();
            Directory.CreateDirectory(Path.Combine(dir, "inc"));
            File.WriteAllText(Path.Combine(dir, "inc", "part.asm"), "\tmovei r4, 4\n");
            File.WriteAllBytes(Path.Combine(dir, "inc", "blob.bin"), new byte[] { 0xAB, 0xCD, 0xEF });
            string source =
                "\t.def ONE 1\n\t.def GONE\n\t.undef GONE\n" +
                "\t.ifdef GONE\n\tmovei r0, 9\n\t.endif\n" +
                "\t.ifndef GONE\n\tmovei r0, ONE\n\t.endif\n" +
                "\t.macro load (reg, val)\n\tmovei reg, val\n\t.endmacro\n" +
                "\t.execm load (r5, 7)\n" +
                "\t.incdir \"inc\"\n\t.include \"part.asm\"\n\t.incbin \"blob.bin\"\n" +
                "\t.string \"AB\"\n\t.stringz \"C\"\n\t.stringb \"DEF\"\n\t.stringbz \"GH\"\n" +
                "\t.data $1234, 5\n\t.datauc 65537\n\t.space 2\n" +
                "\t.org 30\n\tmovei r7, 1\n";
            Assemble(dir, source, "-sraw -stlength 32");
            var raw = File.ReadAllBytes(Path.Combine(dir, "out.raw"));
            var words = Enumerable.Range(0, 32).Select(i => raw[2 * i] << 8 | raw[2 * i + 1]).ToArray();
            // ONE is 1 and GONE is undefined, so the first word is 0001. The .incbin bytes give
            // ABCD EF00. .string and .stringz use one character per word, and .stringz adds 0000.
            // .stringb and .stringbz pack two characters per word. .datauc 65537 keeps its low 16
            // bits, 0001. Word 18 is the first unused FFFF.
            Assert.Equal(new[] { 0x0001, 0x0507, 0x0404, 0xABCD, 0xEF00, 0x0041, 0x0042, 0x0043, 0x0000, 0x4445, 0x4600, 0x4748, 0x0000, 0x1234, 0x0005, 0x0001, 0x0000, 0x0000, 0xFFFF },
                words.Take(19));
            Assert.Equal(0xFFFF, words[29]);
            // .org 30 leaves words 19 to 29 unused, so word 30 holds movei r7, 1.
            Assert.Equal(0x0701, words[30]);
        }

        [Fact]
        public void AsmhcoreEmbedsHcoreWords()
        {
            string dir = Dir();
            File.WriteAllText(Path.Combine(dir, "core.hasm"), "start add.ts r1, r2, $7f\n word $12345678\n");
            Assemble(dir, "\t.incdir \".\"\n\tnop\ncode\t.asmhcore \"core.hasm\"\n\tnop\n", "-sraw -sdebug -stlength 6");
            // Each 32-bit hcore word is stored as two 16-bit words, high half first, between the
            // two FFFF nops.
            Assert.Equal("FFFF0980417F12345678FFFF", BitConverter.ToString(File.ReadAllBytes(Path.Combine(dir, "out.raw"))).Replace("-", ""));
        }

        [Fact]
        public void LabelsOnDataMacroArgumentsAndRawLength()
        {
            string dir = Dir();
            File.WriteAllBytes(Path.Combine(dir, "four.bin"), new byte[] { 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0 });
            string source = "\t.incdir \".\"\n\t.macro ldb (rega, val)\n\tmovei rega,val\n\t.endmacro\n" +
                "\tmovei r1, buf\n\tmovei r2, blob\n\t.execm ldb (r3, 5)\nbuf\t.space 2\n\t.org 8\nblob\t.incbin \"four.bin\"\n";
            // buf follows three instructions, so movei r1, buf gives 0103. blob is at .org 8, so
            // movei r2, blob gives 0208. -stlength 10 keeps only the four incbin bytes that fit in
            // words 8 and 9.
            Assemble(dir, source, "-sraw -smif -stlength 10");
            Assert.Equal("01030208030500000000FFFFFFFFFFFF12345678",
                BitConverter.ToString(File.ReadAllBytes(Path.Combine(dir, "out.raw"))).Replace("-", ""));

            File.WriteAllText(Path.Combine(dir, "prog.asm"), Program);
            // -sraw without -o is refused even though a source is given.
            Assert.Contains("error: no destination file selected but mif or raw output enabled\n", GfxConvertConTests.Run("ucore_assembler_console.exe", "-s prog.asm -sraw", dir));
            Assert.Contains("(default 16384)", GfxConvertConTests.Run("ucore_assembler_console.exe", ""));
        }

        [Fact]
        public void ConditionalMacrosIncludesAndStoreChecks()
        {
            string dir = Dir();
            File.WriteAllText(Path.Combine(dir, "part.asm"), "\tmovei r4, 4\n");
            File.WriteAllBytes(Path.Combine(dir, "empty.bin"), new byte[0]);
            string source = "\t.def A\n\t.incdir \".\"\n" +
                "\t.ifdef A\n\t.macro m (v)\n\tmovei r1, v\n\t.endmacro\n\t.endif\n" +
                "\t.ifndef A\n\t.macro m (v)\n\tmovei r2, v\n\t.endmacro\n\t.incdir \"nowhere\"\n\t.include \"missing.asm\"\n\t.endif\n" +
                "\t.macro c (v)\n\t.ifdef A\n\tmovei r3, v\n\t.endif\n\t.endmacro\n" +
                "\t.execm m (1)\n\t.execm c (2)\n\t.include \"part.asm\"\n\t.incbin \"empty.bin\"\n\tssto far\n\t.org 40\nfar\tmovei r7, 1\n";
            // saved with a byte order mark, as editors do
            File.WriteAllText(Path.Combine(dir, "prog.asm"), source, new System.Text.UTF8Encoding(true));
            // The tool is run directly rather than through Assemble, which would rewrite prog.asm
            // without the byte order mark.
            GfxConvertConTests.Run("ucore_assembler_console.exe", "-s prog.asm -o out -sraw -stlength 42", dir);
            var raw = File.ReadAllBytes(Path.Combine(dir, "out.raw"));
            var words = Enumerable.Range(0, raw.Length / 2).Select(i => raw[2 * i] << 8 | raw[2 * i + 1]).ToArray();
            Assert.Equal(42, words.Length);
            // The empty .incbin adds no word, so the word after ssto is already an unused FFFF;
            // far lies at .org 40.
            Assert.Equal(new[] { 0x0101, 0x0302, 0x0404, 0xF1E8, 0xFFFF }, words.Take(5));
            Assert.Equal(0x0701, words[40]);
            // With -stlength 40, code that reaches word 40 no longer fits the MIF, and the tool
            // reports it.
            Assert.Contains("Listing is greater as mif address count", GfxConvertConTests.Run("ucore_assembler_console.exe", "-s prog.asm -o out -smif -stlength 40", dir));
        }

        [Theory]
        [InlineData("", "Usage: ucore_assembler_console -s sourceFile")]
        [InlineData("-o out", "error: no source file\n")]
        [InlineData("-s", "error: no source file after -s\n")]
        [InlineData("-s prog.asm -o", "error: no destination file after -o\n")]
        [InlineData("-s prog.asm -wlevel", "error: no level after -wlevel\n")]
        [InlineData("-s prog.asm -stlength", "error: no count after -mifacount\n")]
        [InlineData("-s prog.asm -stlength x", "error: -stlength number is ivalid\n")]
        [InlineData("-s missing.asm", "Load source\nerror: load file to assemble fail!\n")]
        public void UsageAndSwitchErrors(string args, string message)
        {
            // These runs use the temporary folder as their working directory, and each switch
            // error is printed before any file is loaded.
            Assert.StartsWith(message, GfxConvertConTests.Run("ucore_assembler_console.exe", args));
        }

        [Fact]
        public void SyntaxErrorNamesItsLine()
        {
            Assert.Contains("Error '", Assemble(Dir(), "\tnop\n\tmovei r1\n", "-sraw"));
            Assert.Contains("' at Line 2 in File prog.asm", Assemble(Dir(), "\tnop\n\tmovei r1\n", "-sraw"));
        }
    }
}
