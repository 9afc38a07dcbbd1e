/*
 * Drives the emulator's main window end to end from xUnit. A class fixture runs one EmulatorForm
 * on its own STA thread, and the tests reach its controls through form.Invoke and press toolstrip
 * buttons found by their text. Programs are assembled to RAW with the console-assembler tests'
 * helpers and loaded through the window. The tests then run, step or stop the ucore and poll
 * registers, memory, the external bus, the log or controls until a condition holds or a timeout
 * passes. The form is shared by all tests, so the constructor stops and resets it first, and some
 * tests undo settings they change.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using hcore_assembler_library;
using ucore_emulator;
using Xunit;

namespace xcore_tests
{
    /// <summary>One main window on its own UI thread, shared by the emulator tests.</summary>
    public class EmulatorFixture : IDisposable
    {
        /// <summary>
        /// Assigned on the UI thread. Readable by the tests once Shown has been signalled.
        /// </summary>
        public EmulatorForm form;

        public EmulatorFixture()
        {
            // Set by the form's Shown event, or by a failure to build or run the form, so the wait
            // below never hangs on an exception.
            var shown = new ManualResetEvent(false);
            Exception error = null;
            var ui = new Thread(() =>
            {
                try
                {
                    form = new EmulatorForm();
                    form.Shown += (s, e) => shown.Set();
                    Application.Run(form);
                }
                catch (Exception e)
                {
                    error = e;
                    shown.Set();
                }
            });
            // Windows Forms controls expect a single-threaded apartment, so the UI thread must be
            // STA before it starts.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Waits at most 60 seconds for the window to appear; an exception caught on the UI
            // thread is then reported by the Null check.
            Assert.True(shown.WaitOne(60000));
            Assert.Null(error);
        }

        public void Dispose()
        {
            // Runs Close on the UI thread. Closing the form passed to Application.Run ends that
            // call, so the UI thread finishes.
            form.Invoke((MethodInvoker)form.Close);
        }
    }

    public class EmulatorTests : IClassFixture<EmulatorFixture>
    {
        readonly EmulatorForm form;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test begins with a stopped, reset
        /// emulator, whatever the previous test left running.
        /// </summary>
        public EmulatorTests(EmulatorFixture fixture)
        {
            form = fixture.form;
            Stop();
            Click("reset");
        }

        /// <summary>
        /// Stops a running emulator and waits until neither the ucore nor the hcores clock; stop
        /// is tried again while a thread is caught in a state other than running.
        /// </summary>
        void Stop()
        {
            // The cycles of the ucore and the hcores, summed; Stop treats an unchanged sum over
            // 200 ms as stopped.
            Func<ulong> cycles = () => form.emulator.ucore.m_cycleCount + form.emulator.clkCountHCores;
            ulong before;
            int tries = 0;
            do
            {
                Click("stop");
                before = cycles();
                Thread.Sleep(200);
            } while (before != cycles() && ++tries < 50);
        }

        /// <summary>
        /// Invoke blocks until f has run on the UI thread and returns its result as object, which
        /// is cast back to T.
        /// </summary>
        T Ui<T>(Func<T> f) { return (T)form.Invoke(f); }

        void Click(string button)
        {
            // Uses the first ToolStrip among the form's direct controls and the item whose text
            // equals the name exactly; First throws if there is none.
            form.Invoke((MethodInvoker)(() => form.Controls.OfType<ToolStrip>().First().Items.Cast<ToolStripItem>().First(i => i.Text == button).PerformClick()));
        }

        /// <summary>
        /// Polls every 20 ms until the condition holds or ms milliseconds pass, 20 s by default.
        /// The condition is checked once more after the deadline, so a state reached during the
        /// last sleep is not missed.
        /// </summary>
        static bool Wait(Func<bool> condition, int ms = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
                if (condition())
                    return true;
            return condition();
        }

        /// <summary>
        /// Reads one 16-bit word of ucore main memory directly, from the test thread.
        /// </summary>
        ushort Mem(uint adr) { return form.emulator.ucore.bus.ucore1MainMemory.read(adr); }

        /// <summary>Assembles with ucore_assembler_console -sraw and loads the RAW through the main window.</summary>
        void Load(string source)
        {
            string dir = UcoreAssemblerConsoleTests.Dir();
            UcoreAssemblerConsoleTests.Assemble(dir, source, "-sraw -sdebug -stlength 64");
            // loadProgram must report success; the reset afterwards starts every loaded program
            // from the same state.
            Assert.True(Ui(() => form.loadProgram(Path.Combine(dir, "out.raw"))));
            Click("reset");
        }

        ucore_form DebugWindow()
        {
            Click("debug");
            // Takes the first open ucore_form, which the debug button opened, and refreshes its
            // views with update.
            var debug = Ui(() => Application.OpenForms.OfType<ucore_form>().First());
            debug.update();
            return debug;
        }

        /// <summary>
        /// A branch to itself followed by five nops, appended to the test programs so that the
        /// ucore keeps spinning once their code is done.
        /// </summary>
        const string Loop = "loop\tbr loop\n\tnop\n\tnop\n\tnop\n\tnop\n\tnop\n";

        [Fact]
        public void StartsWithItsWindowAndLog()
        {
            Assert.True(Ui(() => form.Visible));
            // The log string is read directly, and the first TextBox is polled until it shows the
            // same text.
            Assert.Contains("ucore reset\n", form.log);
            Assert.True(Wait(() => Ui(() => form.Controls.OfType<TextBox>().First().Text).Contains("ucore reset")));
        }

        [Fact]
        public void LoadedProgramRunsStepsAndResets()
        {
            // movei sets r1 to $34 and moveih then sets its high byte to $12, giving $1234; st
            // stores r1 at the address in r2, $40. The first word, $0134, is the encoded movei
            // r1,$34.
            Load("start\tmovei r1, $34\n\tnop\n\tmoveih r1, $12\n\tmovei r2, $40\n\tnop\n\tst r2, r1\n" + Loop);
            Assert.Equal(0x0134, Mem(0));
            Click("step");
            // Reset sets the cycle count to 1 (checked at the end), so one step brings it to 2.
            Assert.True(Wait(() => form.emulator.ucore.m_cycleCount == 2));
            Click("run");
            Assert.True(Wait(() => Mem(0x40) == 0x1234));
            Stop();
            Assert.Equal(0x1234, form.emulator.ucore.regs[1]);
            Assert.Equal(0x40, form.emulator.ucore.regs[2]);
            Click("reset");
            Assert.Equal(1UL, form.emulator.ucore.m_cycleCount);
        }

        [Fact]
        public void KeyPressReachesTheGuest()
        {
            // r2 is set to $40 before the loop, so waiting for it means setup is done before the
            // key arrives. Only the low nine bits of the stored word are checked.
            Load("start\tmovei r1, $30\n\tnop\n\tmoveih r1, $80\n\tmovei r2, $40\nwait\trqldi r1, 0\n\tnop\n\tnop\n\tld r3\n\tnop\n\tst r2, r3\n\tbr wait\n\tnop\n\tnop\n\tnop\n\tnop\n\tnop\n");
            Click("run");
            Assert.True(Wait(() => form.emulator.ucore.regs[2] == 0x40));
            // OnKeyDown is protected, so it is called through reflection on the UI thread, as a
            // real key press would be.
            form.Invoke((MethodInvoker)(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(Keys.A) })));
            Assert.True(Wait(() => (Mem(0x40) & 0x1FF) == 0x011C));
        }

        [Fact]
        public void TimerInterruptRunsItsHandler()
        {
            // The handler at .org 16 adds 1 to r5 and returns; main at .org 32 writes four words
            // through r1 into the control area and then enables interrupts with sei.
            Load("start\tbr main\n\tnop\n\tnop\n\tnop\n\tnop\n\tnop\n\t.org 16\nirq\taddi r5, 1\n\trti\n\tnop\n\tnop\n\tnop\n\tnop\n\tnop\n" +
                 "\t.org 32\nmain\tmovei r1, $08\n\tmovei r3, 1\n\tmoveih r1, $80\n\tmovei r4, 0\n\tst r1, r3\n" +
                 "\taddi r1, 2\n\tmovei r3, $40\n\tnop\n\tst r1, r3\n\taddi r1, 1\n\tnop\n\tst r1, r4\n" +
                 "\taddi r1, 1\n\tmovei r3, 5\n\tnop\n\tst r1, r3\n\tsei\n" + Loop);
            Click("run");
            // Needs both more than two interrupts counted and more than two runs of the handler.
            Assert.True(Wait(() => form.emulator.ucore.stage_execute.m_irqCount > 2 && form.emulator.ucore.regs[5] > 2));
            // reset leaves the control registers: mask the timer and stop it for the other tests
            Stop();
            form.emulator.ucore.bus.write(0x8008, 0);
            form.emulator.ucore.bus.write(0x800c, 2);
        }

        [Fact]
        public void ReleasedHcoreRunsFromSdram()
        {
            string file = Path.GetTempFileName();
            // r4 = $D0000055 in SDRAM, then a load into r4 whose address comes from r4 itself
            File.WriteAllText(file, "start nop\n move r1, 85\n move r3, 0\n move r5, $d\n lsl r5, last, 12\n nop\n nop\n nop\n move r4, $55\n moveh r4, last, r5\n nop\n nop\n nop\n ld r4, r4, r3\n nop\n nop\n nop\n nop\n" +
                " move r2, 88\nloop br loop\n nop\n nop\n nop\n nop\n nop\n");
            // The hcore source is parsed with no defines and assembled into words, which are
            // written straight onto the external bus.
            var assembler = new HCoreAssembler(new Log()) { sourceFile = file };
            assembler.parse(new Dictionary<string, string>(), false);
            // hcore 0: pc $DF100000 (config 0 and 1), then 0xFF releases the reset
            Load("start\tmovei r1, $3c\n\tnop\n\tmoveih r1, $80\n\tmovei r2, $10\n\tmovei r3, 0\n\tmoveih r2, $df\n" +
                 "\tst r1, r3\n\taddi r1, 1\n\tnop\n\tst r1, r3\n\taddi r1, 1\n\tnop\n\tst r1, r2\n\taddi r1, 1\n\tnop\n\tst r1, r3\n" +
                 "\tsubi r1, 3\n\tmovei r4, $ff\n\tnop\n\tst r1, r4\n\taddi r1, 2\n\tnop\n\tst r1, r3\n\taddi r1, 1\n\tnop\n\tst r1, r3\n" + Loop);
            var words = assembler.assembleAndGetData();
            // hcore 1 is released too and runs from its reset pc $D0100000: the same code there
            for (int i = 0; i < words.Count; i++)
            {
                // Each word goes two addresses further than the previous one, at both reset pcs.
                form.emulator.getExtBus().write(0xDF100000 + 2 * (uint)i, words[i]);
                form.emulator.getExtBus().write(0xD0100000 + 2 * (uint)i, words[i]);
            }

            Click("run");
            // r2 = 88 is set last, so once it holds, r1 and the load into r4 have run too.
            Assert.True(Wait(() => form.emulator.getHCore(0).getRegValue(2) == 88));
            Assert.Equal(85u, form.emulator.getHCore(0).getRegValue(1));
            uint loaded;
            // The expected value is read back from the bus, so the test does not rely on what that
            // SDRAM word holds.
            form.emulator.getExtBus().read(0xD0000055, out loaded);
            Assert.Equal(loaded, form.emulator.getHCore(0).getRegValue(4));
        }

        [Fact]
        public void HcoreReleasedBeforeRunFetchesFromItsPcNotD0000000()
        {
            string file = Path.GetTempFileName();
            // r7, as registers survive a reset and ReleasedHcoreRunsFromSdram leaves r2 = 88
            File.WriteAllText(file, "start move r7, 77\nloop br loop\n nop\n nop\n nop\n nop\n nop\n");
            var assembler = new HCoreAssembler(new Log()) { sourceFile = file };
            assembler.parse(new Dictionary<string, string>(), false);
            var words = assembler.assembleAndGetData();
            Load(Loop);
            // the reset pc $D0100000, or $DF100000 where ReleasedHcoreRunsFromSdram configured hcore 0
            for (int i = 0; i < words.Count; i++)
                foreach (uint pc in new[] { 0xD0100000u, 0xDF100000u })
                    form.emulator.getExtBus().write(pc + 2 * (uint)i, words[i]);
            form.emulator.getExtBus().write(0xD0000000, 0xB4000000u); // idle
            // 0 on the shared reset line ($FF) releases the hcores before their threads start
            form.emulator.ucore.bus.write(0x803c, 0xff);
            form.emulator.ucore.bus.write(0x803e, 0);
            form.emulator.ucore.bus.write(0x803f, 0);
            Click("run");
            // r7 = 77 can only come from the code written at the pcs above, not from the idle word
            // at $D0000000.
            Assert.True(Wait(() => form.emulator.getHCore(0).getRegValue(7) == 77));
        }

        [Fact]
        public void FrameReachesTheScreen()
        {
            // video reads SRAM from $F0000000, two RGB565 pixels a word
            form.emulator.getExtBus().write(0xF0000000, 0xF800001Fu);
            Click("step");
            // One step is enough to produce the frame; the poll waits until a bitmap exists and
            // its first pixel is red.
            Assert.True(Wait(() => Ui(() => form.screen != null && ((Bitmap)form.screen).GetPixel(0, 0).ToArgb() == unchecked((int)0xFFF80000))));
            Assert.Equal(unchecked((int)0xFF0000F8), Ui(() => ((Bitmap)form.screen).GetPixel(1, 0).ToArgb()));
            Assert.Equal(new Size(360, 225), Ui(() => form.screen.Size));
        }

        [Fact]
        public void DebugWindowUpdateFillsItsViews()
        {
            Load("start\tmovei r1, $34\n\tmovei r2, $40\n\tnop\n\tst r2, r1\n" + Loop);
            Click("run");
            Assert.True(Wait(() => Mem(0x40) == 0x34));
            Stop();
            var debug = DebugWindow();
            Func<string, string> text = name => Ui(() => debug.Controls.Find(name, true).First().Text);
            // Register boxes show four hex digits, so $34 appears as 0034.
            Assert.Equal("0034", text("maskedTextBoxR1"));
            Assert.Equal("0040", text("maskedTextBoxR2"));
            Assert.Equal("1440 x 900 at 16 Bit [5R 6G 5B] in 16 Bit word; drawed is 360 x 225", text("textBoxVideoSetup"));
            Assert.StartsWith("STIMER_", text("t1_state"));
            Assert.StartsWith("Ucore analyse is disabled", text("textBox_UcoreAnalyse"));
            var memory = Ui(() => (DataGridView)debug.Controls.Find("dataGridViewMemory", true).First());
            // Row 4 begins at address $40, so each row covers 16 words, and cell 1 is the word at
            // that address, which the program stored.
            Assert.Equal(1024, Ui(() => memory.RowCount));
            Assert.Equal("00000040", Ui(() => memory.Rows[4].Cells[0].FormattedValue));
            Assert.Equal("0034", Ui(() => memory.Rows[4].Cells[1].FormattedValue));
            Ui(() => ((NumericUpDown)debug.Controls.Find("numericUpDownMV64kOffset", true).First()).Value = 1);
            // Setting the 64k offset to 1 leaves the grid with no rows.
            Assert.Equal(0, Ui(() => memory.RowCount));
        }
    
        [Fact]
        public void ListingShowsDebugTextCountAndFollowsThePc()
        {
            var debug = DebugWindow();
            // Analysis is switched on before loading and running, so the run is counted; it is
            // switched off again before the views are read, and the count remains.
            Ui(() => ((CheckBox)debug.Controls.Find("checkBoxEnableUcoreOpcodeAnalyse", true).First()).Checked = true);
            Load("start\tmovei r1, $34\n" + Loop);
            Click("run");
            Assert.True(Wait(() => form.emulator.ucore.regs[1] == 0x34));
            Stop();
            Ui(() => ((CheckBox)debug.Controls.Find("checkBoxEnableUcoreOpcodeAnalyse", true).First()).Checked = false);
            debug.update();
            var listing = Ui(() => (DataGridView)debug.Controls.Find("dataGridViewUcoreAsm", true).First());
            // One row per word address; row 0 is the movei and row 1 the loop branch.
            Assert.Equal(16384, Ui(() => listing.RowCount));
            Assert.Equal(new object[] { "0000", "0134", "0000 0134 [start     ] movei     r1,$34 " }, Ui(() => new[] { 0, 1, 3 }.Select(c => listing.Rows[0].Cells[c].Value).ToArray()));
            // The loop row's count exceeds 1000, as the branch keeps running until stop.
            Assert.True(Ui(() => (uint)listing.Rows[1].Cells[2].Value) > 1000);
            Assert.Equal("0001 CFFC [loop      ] br        $FFC ", Ui(() => listing.Rows[1].Cells[3].Value));
            // The selected row follows the execute stage's pc after stopping.
            Assert.Equal((int)form.emulator.ucore.stage_execute.dataOut.debug_pc, Ui(() => listing.CurrentCell.RowIndex));
        }

        [Fact]
        public void FlashImageLoadsThroughTheExternalBus()
        {
            string file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[] { 0x12, 0x34, 0x56, 0x78 });
            Assert.True(Ui(() => form.loadFlash(file)));
            ushort first, second;
            form.emulator.getExtBus().read(0xE0000000, out first);
            form.emulator.getExtBus().read(0xE0000001, out second);
            // The file's bytes pair up high byte first: 12 34 becomes $1234 at $E0000000 and 56 78
            // becomes $5678 at the next address. Loading also leaves the flash write-protected.
            Assert.Equal(new[] { 0x1234, 0x5678 }, new int[] { first, second });
            Assert.True(form.emulator.getExtBus().flash.writeProtection);
        }

        [Fact]
        public void GuestReadsTheSdCardImage()
        {
            string image = Path.GetTempFileName();
            // Byte n of the image is n*7 mod 256, so block 1 covers bytes 512 to 1023.
            File.WriteAllBytes(image, Enumerable.Range(0, 1024).Select(i => (byte)(i * 7)).ToArray());
            form.Invoke((MethodInvoker)(() => form.loadSDCard(image)));
            // burst to SRAM $F0001000 (controller $A0000010..13), then CMD17 for block 1 ($A0000000..03)
            Load("start\tmovei r1, 0\n\tmovei r2, $10\n\tmovei r3, 0\n\tmoveih r1, $a0\n\tmovei r4, 2\n\tmovei r5, 0\n\tmovei r6, 0\n" +
                 "\tmoveih r5, $10\n\tmoveih r6, $f0\n\tmovei r7, 1\n\tesadr r1, r2\n\test r4, 0\n\test r5, 2\n\test r6, 3\n" +
                 "\tesadr r1, r3\n\tmovei r4, $11\n\tnop\n\tmoveih r4, $01\n\test r3, 2\n\test r7, 3\n\test r4, 0\n" + Loop);
            Click("run");
            Func<uint, int> sram = adr => { ushort v; form.emulator.getExtBus().read(adr, out v); return v; };
            // As 512*7 = 3584 = 14*256, byte 512+n equals byte n. The last word of block 1, bytes
            // 1022 and 1023, is therefore 242<<8 | 249, the same as bytes 510 and 511. Waiting for
            // it means the burst has finished.
            Assert.True(Wait(() => sram(0xF0001000 + 255) == ((511 * 7) & 0xff | ((510 * 7) & 0xff) << 8)));
            // Word i of the SRAM copy has byte 512+2i high and byte 513+2i low.
            Assert.Equal(Enumerable.Range(0, 256).Select(i => ((512 + 2 * i) * 7 & 0xff) << 8 | ((513 + 2 * i) * 7 & 0xff)), Enumerable.Range(0, 256).Select(i => sram(0xF0001000 + (uint)i)));
        }

        [Fact]
        public void ChangedHcoreCountRebuildsTheHcores()
        {
            var before = form.emulator.getHCore(0);
            // Choosing 4 in the toolstrip combo box builds new hcores: hcore 0 is a new object,
            // hcore 3 exists, and the ucore bus at $803C reads back 4.
            form.Invoke((MethodInvoker)(() => form.Controls.OfType<ToolStrip>().First().Items.OfType<ToolStripComboBox>().First().SelectedItem = 4));
            Assert.Equal(4u, form.emulator.hcoreCount);
            Assert.NotSame(before, form.emulator.getHCore(0));
            Assert.NotNull(form.emulator.getHCore(3));
            Assert.Equal(4, form.emulator.ucore.bus.read(0x803c));
            // Sets the count back to 2 for the other tests, which use hcores 0 and 1.
            form.Invoke((MethodInvoker)(() => form.Controls.OfType<ToolStrip>().First().Items.OfType<ToolStripComboBox>().First().SelectedItem = 2));
        }

        [Fact]
        public void BoardShowsLedsAndHexAndGivesTheSwitches()
        {
            var sw3 = Ui(() => form.Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<CheckBox>().First(c => c.Text == "SW3"));
            // The switch is set before running, so the polling loop reads it in; with SW3 on, the
            // word copied to $40 is 8.
            Ui(() => sw3.Checked = true);
            // Writes r2 ($0605) at $8000 and r3 ($063F) at $8002, then loops, reading from $8000
            // and storing the result at $40.
            Load("start\tmovei r1, 0\n\tmovei r2, $05\n\tmovei r3, $3f\n\tmoveih r1, $80\n\tmoveih r2, $06\n\tmoveih r3, $06\n\tmovei r4, $40\n" +
                 "\tst r1, r2\n\taddi r1, 2\n\tnop\n\tst r1, r3\n\tsubi r1, 2\n\tnop\n" +
                 "wait\trqldi r1, 0\n\tnop\n\tnop\n\tld r5\n\tnop\n\tst r4, r5\n\tbr wait\n\tnop\n\tnop\n\tnop\n\tnop\n\tnop\n");
            Click("run");
            Assert.True(Wait(() => Mem(0x40) == 0x0008));
            Stop();
            // Turned off again after stopping, so later tests do not see it set.
            Ui(() => sw3.Checked = false);
            Func<string, string> label = start => Ui(() => form.Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<Label>().First(l => l.Text.StartsWith(start)).Text);
            // The labels are polled because they change after the program has run; the hex label
            // shows r3's bytes 06 3F.
            Assert.True(Wait(() => label("red") == "red   000000000000000011\ngreen 000000101"));
            Assert.Equal("hex   00 00 00 00 00 00 06 3F", label("hex"));
        }

        [Fact]
        public void StopAfterGuestErrorAndMaskedLeds()
        {
            // Writes through the external bus to $B0000000, which the log reports as an illegal
            // write.
            Load("start\tmovei r1, 0\n\tmovei r2, 0\n\tmoveih r1, $b0\n\tnop\n\tesadr r1, r2\n\test r2, 0\n" + Loop);
            Click("run");
            Assert.True(Wait(() => form.log.Contains("at error 'ext_bus: illegal write")));
            Click("stop");
            Thread.Sleep(500);
            ulong hcores = form.emulator.clkCountHCores;
            var frame = Ui(() => form.screen);
            Thread.Sleep(500);
            // Neither the hcore clock count nor the screen bitmap changes over 500 ms after stop.
            Assert.Equal(hcores, form.emulator.clkCountHCores);
            Assert.Same(frame, Ui(() => form.screen));

            // Written from the test thread directly, with the emulator stopped; green LED 3 turns
            // on and none of the 18 red LEDs does.
            form.emulator.ucore.bus.write(0x8000, 0x8008);
            Assert.True(form.emulator.boardCtrl.get_gled(3));
            Assert.DoesNotContain(Enumerable.Range(0, 18), i => form.emulator.boardCtrl.get_rled((uint)i));
        }

        [Fact]
        public void GetssrReadsTheL2dRegisterThatSetssr4Selects()
        {
            // Writes $1234 to register 6 while register 5 holds 1, then $5678 while it holds 4;
            // register 4 is then set to 1, and reading register 6 must give $1234.
            Load("start\tmovei r1, 1\n\tmovei r2, $34\n\tnop\n\tmoveih r2, $12\n\tsetssr r1, 5\n\tnop\n\tsetssr r2, 6\n" +
                 "\tmovei r1, 4\n\tmovei r2, $78\n\tnop\n\tmoveih r2, $56\n\tsetssr r1, 5\n\tnop\n\tsetssr r2, 6\n" +
                 "\tmovei r1, 1\n\tnop\n\tsetssr r1, 4\n\tnop\n\tgetssr r3, 6\n" + Loop);
            Click("run");
            Assert.True(Wait(() => form.emulator.ucore.regs[3] == 0x1234));
        }
    
        [Fact]
        public void OverflowFlagsSignedMultiplyAndOddWordAccess()
        {
            Load("start\tmovei r1, $ff\n\tmovei r2, 1\n\tmoveih r1, $7f\n\tnop\n\tnop\n\tadd r3, r1, r2\n" + Loop);
            Click("run");
            // r1 = $7FFF plus r2 = 1 gives $8000, which crosses the signed range, so m_v must be
            // set.
            Assert.True(Wait(() => form.emulator.ucore.regs[3] == 0x8000));
            Stop();
            Assert.True(form.emulator.ucore.stage_execute.m_v);

            // $8000 - 1 overflows and sets t; mulsts then multiplies -2 by 3 as signed values
            Load("start\tmovei r7, 0\n\tmovei r1, 0\n\tmovei r2, 1\n\tmoveih r1, $80\n\tmovei r4, $fe\n\tmovei r5, 3\n\tmoveih r4, $ff\n\tnop\n\tnop\n" +
                 "\tsub r3, r1, r2\n\tnop\n\tmulsts r4, r5\n\tnop\n\tnop\n\tgmulhi r6\n\tnop\n\tnop\n\tmovei r7, $5a\n" + Loop);
            Click("run");
            Assert.True(Wait(() => form.emulator.ucore.regs[7] == 0x5a));
            Stop();
            // $8000 - 1 = $7FFF in r3; r4 = $FFFE (-2) times 3 gives -6, with low word $FFFA in r4
            // and high word $FFFF read into r6 by gmulhi.
            Assert.Equal(new[] { 0x7fff, 0xfffa, 0xffff }, new int[] { form.emulator.ucore.regs[3], form.emulator.ucore.regs[4], form.emulator.ucore.regs[6] });
            Assert.True(form.emulator.ucore.stage_execute.m_v);

            // a 32-bit word written at an odd address reads back there, in SDRAM and in SRAM
            foreach (uint adr in new[] { 0xD0000101u, 0xF0000101u })
            {
                uint value;
                form.emulator.getExtBus().write(adr, 0x12345678u);
                form.emulator.getExtBus().read(adr, out value);
                Assert.Equal(0x12345678u, value);
            }
        }

        [Fact]
        public void UnknownVideoModeEndsTheFrameAndResetIsRefusedWhileRunning()
        {
            // The log text is used as a regex pattern; the phrases counted have no special
            // characters.
            Func<string, int> count = text => System.Text.RegularExpressions.Regex.Matches(form.log, text).Count;
            Func<int> videoStops = () => count("Video stop at");
            int stops = videoStops();
            form.emulator.videoComponent.MEM_MODE = 5;
            Click("step");
            bool ended = Wait(() => videoStops() > stops, 5000);
            // The mode is restored before the assert, so a failure does not leave mode 5 for later
            // tests.
            form.emulator.videoComponent.MEM_MODE = 1;
            Assert.True(ended);

            // reset is refused while the ucore runs
            Load("start\tnop\n" + Loop);
            ulong cycles = form.emulator.ucore.m_cycleCount;
            Click("run");
            // The ucore is running once the count is more than 1000 cycles past its value at load.
            Assert.True(Wait(() => form.emulator.ucore.m_cycleCount > cycles + 1000));
            int refused = count("run/step is currently in progress");
            Click("reset");
            Assert.True(Wait(() => count("run/step is currently in progress") > refused));
            // Reset would set the count to 1, so a count still above this shows the reset was
            // refused; the ucore is left running for the next constructor to stop.
            Assert.True(form.emulator.ucore.m_cycleCount > cycles + 1000);
        }

        [Fact]
        public void DacFifoEntryGivesLeftAndRightChannels()
        {
            var audio = form.emulator.ucore.bus.ctrlMemory.audio;
            // left $1234 (0x8034/35), right $5678 (0x8036/37), command 1 enables (0x8038)
            form.emulator.ucore.bus.write(0x8034, 0x0012);
            form.emulator.ucore.bus.write(0x8035, 0x0034);
            form.emulator.ucore.bus.write(0x8036, 0x0056);
            form.emulator.ucore.bus.write(0x8037, 0x0078);
            form.emulator.ucore.bus.write(0x8038, 0x0101);
            // Steps the audio unit directly, at most 1200 times, until its FIFO is empty.
            for (int i = 0; i < 1200 && audio.fifoUseCount > 0; i++)
                audio.step();
            // audioOut's first index is the channel: 0 holds left ($1234), 1 holds right ($5678).
            Assert.Equal(new[] { 0x1234, 0x5678 }, new[] { audio.audioOut[0, 0], audio.audioOut[1, 0] });
        }
    }
}
