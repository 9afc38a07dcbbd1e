namespace ucore_emulator {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using ucore_emulator.core;
	using xcore_tools;

	/// <summary>
	/// The debug window's controls, one tab page for each view.
	/// </summary>
	partial class ucore_form {
		private System.ComponentModel.IContainer components = null;
		private emulator m_emulator;
		private IPrint m_iprint;

		public ucore_form(emulator iemulator, IPrint iprint) {
			m_emulator = iemulator;
			m_iprint = iprint;
			InitializeComponent();
		}

		/// <summary>
		/// Refreshes every view on the UI thread; does nothing while the window has no handle.
		/// </summary>
		public void update() {
			if (!IsHandleCreated || IsDisposed) {
				return;
			}
			try {
				InvokeIfRequired(this, (MethodInvoker)(() => {
					ucoreViewUpdate();
					boardViewUpdate();
					videoViewUpdate();
					sdCardViewUpdate();
					statisticViewUpdate();
					memoryViewUpdate();
					pictureBoxDACLeft.Invalidate();
					pictureBoxDACRight.Invalidate();
				}));
			} catch (ObjectDisposedException) {
			} catch (InvalidOperationException) {
			}
		}

		/// <summary>
		/// Shows the 64K-word page numericUpDownMV64kOffset selects of the memory chosen in
		/// comboBoxMemoryType, 16 words a row.
		/// </summary>
		private void memoryViewUpdate() {
			long words = Math.Min(0x10000L, Math.Max(0L, memoryViewSize() - (long)numericUpDownMV64kOffset.Value * 0x10000));
			dataGridViewMemory.RowCount = (int)((words + 15) / 16);
			dataGridViewMemory.Invalidate();
		}

		private long memoryViewSize() {
			switch (comboBoxMemoryType.SelectedIndex) {
				case 1: return m_emulator.ucore.ext_bus.sram.size;
				case 2: return m_emulator.ucore.ext_bus.sdram.size;
				case 3: return m_emulator.ucore.ext_bus.flash.size;
				default: return m_emulator.ucore.bus.ucore1MainMemory.size;
			}
		}

		private ushort memoryViewRead(uint adr) {
			ushort value;
			switch (comboBoxMemoryType.SelectedIndex) {
				case 1: m_emulator.ucore.ext_bus.sram.read(adr, out value); return value;
				case 2: m_emulator.ucore.ext_bus.sdram.read(adr, out value); return value;
				case 3: m_emulator.ucore.ext_bus.flash.read(adr, out value); return value;
				default: return m_emulator.ucore.bus.ucore1MainMemory.read(adr);
			}
		}

		private void dataGridViewMemory_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
			uint adr = (uint)numericUpDownMV64kOffset.Value * 0x10000 + (uint)e.RowIndex * 16;
			e.Value = e.ColumnIndex == 0 ? string.Format("{0:X8}", adr) : string.Format("{0:X4}", memoryViewRead(adr + (uint)e.ColumnIndex - 1));
		}

		/// <summary>
		/// One row per ucore main memory word: address, word, how often it was executed (while
		/// the opcode analysis is on) and the assembler's text from the program's debug data.
		/// </summary>
		private void dataGridViewUcoreAsm_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e) {
			uint adr = (uint)e.RowIndex;
			string text;
			switch (e.ColumnIndex) {
				case 0: e.Value = string.Format("{0:X4}", adr); break;
				case 1: e.Value = string.Format("{0:X4}", m_emulator.ucore.bus.ucore1MainMemory.read(adr)); break;
				case 2: e.Value = m_emulator.ucore.analystic.getLineUsage(adr); break;
				default: e.Value = m_emulator.listing.TryGetValue(adr, out text) ? text : ""; break;
			}
		}

		private static FlowLayoutPanel page(TabControl tabs, string title) {
			var tab = new TabPage(title);
			var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
			tab.Controls.Add(panel);
			tabs.TabPages.Add(tab);
			return panel;
		}

		/// <summary>
		/// Adds a control with its name as its label, each in a box of its own so that radio
		/// buttons do not clear each other.
		/// </summary>
		private T field<T>(FlowLayoutPanel panel, string name, T control) where T : Control {
			control.Name = name;
			var box = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.TopDown };
			box.Controls.Add(new Label { Text = name, AutoSize = true });
			box.Controls.Add(control);
			panel.Controls.Add(box);
			return control;
		}

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			var tabs = new TabControl { Dock = DockStyle.Fill };
			var toolStrip = new ToolStrip();
			toolStripButton_internal_run = new ToolStripButton("run", Properties.Resources.runIcon, toolStripButton_internal_run_Click);
			toolStripButton_internal_step = new ToolStripButton("step", Properties.Resources.stepIcon, toolStripButton_internal_step_Click);
			toolStripButton_internal_stop = new ToolStripButton("stop", Properties.Resources.stopIcon, toolStripButton_internal_stop_Click);
			toolStripButton_internal_reset = new ToolStripButton("reset", Properties.Resources.resetIcon, toolStripButton_internal_reset_Click);
			toolStrip.Items.AddRange(new ToolStripItem[] { toolStripButton_internal_run, toolStripButton_internal_step, toolStripButton_internal_stop, toolStripButton_internal_reset });
			var pageUcore = page(tabs, "ucore");
			maskedTextBoxEspage = field(pageUcore, "maskedTextBoxEspage", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxIRQVector = field(pageUcore, "maskedTextBoxIRQVector", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxPC = field(pageUcore, "maskedTextBoxPC", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxPCStored = field(pageUcore, "maskedTextBoxPCStored", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxR0 = field(pageUcore, "maskedTextBoxR0", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxR1 = field(pageUcore, "maskedTextBoxR1", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxR2 = field(pageUcore, "maskedTextBoxR2", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxR3 = field(pageUcore, "maskedTextBoxR3", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxR4 = field(pageUcore, "maskedTextBoxR4", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxR5 = field(pageUcore, "maskedTextBoxR5", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxR6 = field(pageUcore, "maskedTextBoxR6", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxR7 = field(pageUcore, "maskedTextBoxR7", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxSP = field(pageUcore, "maskedTextBoxSP", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_cycles = field(pageUcore, "maskedTextBox_cycles", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_exl2d_du = field(pageUcore, "maskedTextBox_exl2d_du", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_exl2d_dv = field(pageUcore, "maskedTextBox_exl2d_dv", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_exl2d_sadr = field(pageUcore, "maskedTextBox_exl2d_sadr", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_exl2d_u = field(pageUcore, "maskedTextBox_exl2d_u", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_exl2d_v = field(pageUcore, "maskedTextBox_exl2d_v", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_exl2d_xmask = field(pageUcore, "maskedTextBox_exl2d_xmask", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_exl2d_xwidth = field(pageUcore, "maskedTextBox_exl2d_xwidth", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_exl2d_ymask = field(pageUcore, "maskedTextBox_exl2d_ymask", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_irqCount = field(pageUcore, "maskedTextBox_irqCount", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_udivBitCounter = field(pageUcore, "maskedTextBox_udivBitCounter", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_udivDivident = field(pageUcore, "maskedTextBox_udivDivident", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_udivDivisor = field(pageUcore, "maskedTextBox_udivDivisor", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_udivQoutient = field(pageUcore, "maskedTextBox_udivQoutient", new MaskedTextBox() { ReadOnly = true });
			maskedTextBox_udivRemainder = field(pageUcore, "maskedTextBox_udivRemainder", new MaskedTextBox() { ReadOnly = true });
			radioButtonI = field(pageUcore, "radioButtonI", new RadioButton() { AutoCheck = false });
			radioButtonT = field(pageUcore, "radioButtonT", new RadioButton() { AutoCheck = false });
			radioButtonTStored = field(pageUcore, "radioButtonTStored", new RadioButton() { AutoCheck = false });
			textBox_memRequestQueue = field(pageUcore, "textBox_memRequestQueue", new TextBox() { ReadOnly = true });
			var pagePipeline = page(tabs, "pipeline");
			textBox_RRIRQ = field(pagePipeline, "textBox_RRIRQ", new TextBox() { ReadOnly = true });
			textBox_decodeImm = field(pagePipeline, "textBox_decodeImm", new TextBox() { ReadOnly = true });
			textBox_decodeImmUse = field(pagePipeline, "textBox_decodeImmUse", new TextBox() { ReadOnly = true });
			textBox_decodeOpcode = field(pagePipeline, "textBox_decodeOpcode", new TextBox() { ReadOnly = true });
			textBox_decodeRegA = field(pagePipeline, "textBox_decodeRegA", new TextBox() { ReadOnly = true });
			textBox_decodeRegB = field(pagePipeline, "textBox_decodeRegB", new TextBox() { ReadOnly = true });
			textBox_decodeRegC = field(pagePipeline, "textBox_decodeRegC", new TextBox() { ReadOnly = true });
			textBox_decodeRegCWe = field(pagePipeline, "textBox_decodeRegCWe", new TextBox() { ReadOnly = true });
			textBox_executeMAddress = field(pagePipeline, "textBox_executeMAddress", new TextBox() { ReadOnly = true });
			textBox_executeMData = field(pagePipeline, "textBox_executeMData", new TextBox() { ReadOnly = true });
			textBox_executeMemWe = field(pagePipeline, "textBox_executeMemWe", new TextBox() { ReadOnly = true });
			textBox_executeOpcode = field(pagePipeline, "textBox_executeOpcode", new TextBox() { ReadOnly = true });
			textBox_executePc = field(pagePipeline, "textBox_executePc", new TextBox() { ReadOnly = true });
			textBox_executeRegC = field(pagePipeline, "textBox_executeRegC", new TextBox() { ReadOnly = true });
			textBox_executeRegCWe = field(pagePipeline, "textBox_executeRegCWe", new TextBox() { ReadOnly = true });
			textBox_executeRegDataC = field(pagePipeline, "textBox_executeRegDataC", new TextBox() { ReadOnly = true });
			textBox_fetchData = field(pagePipeline, "textBox_fetchData", new TextBox() { ReadOnly = true });
			textBox_memPrepareLoad = field(pagePipeline, "textBox_memPrepareLoad", new TextBox() { ReadOnly = true });
			textBox_memReadData = field(pagePipeline, "textBox_memReadData", new TextBox() { ReadOnly = true });
			textBox_prpareFetchAddress = field(pagePipeline, "textBox_prpareFetchAddress", new TextBox() { ReadOnly = true });
			textBox_rrMemQ = field(pagePipeline, "textBox_rrMemQ", new TextBox() { ReadOnly = true });
			textBox_rrOpcode = field(pagePipeline, "textBox_rrOpcode", new TextBox() { ReadOnly = true });
			textBox_rrRA = field(pagePipeline, "textBox_rrRA", new TextBox() { ReadOnly = true });
			textBox_rrRB = field(pagePipeline, "textBox_rrRB", new TextBox() { ReadOnly = true });
			textBox_rrRCWE = field(pagePipeline, "textBox_rrRCWE", new TextBox() { ReadOnly = true });
			textBox_rrRIC = field(pagePipeline, "textBox_rrRIC", new TextBox() { ReadOnly = true });
			var pageBoard = page(tabs, "timers/IRQ");
			irqCurrent = field(pageBoard, "irqCurrent", new TextBox() { ReadOnly = true });
			irqMemory = field(pageBoard, "irqMemory", new TextBox() { ReadOnly = true });
			irqMsk = field(pageBoard, "irqMsk", new TextBox() { ReadOnly = true });
			t1_autoreload = field(pageBoard, "t1_autoreload", new CheckBox() { AutoCheck = false });
			t1_loadValue = field(pageBoard, "t1_loadValue", new TextBox() { ReadOnly = true });
			t1_start = field(pageBoard, "t1_start", new CheckBox() { AutoCheck = false });
			t1_state = field(pageBoard, "t1_state", new TextBox() { ReadOnly = true });
			t1_stop = field(pageBoard, "t1_stop", new CheckBox() { AutoCheck = false });
			t1_value = field(pageBoard, "t1_value", new TextBox() { ReadOnly = true });
			t2_autoreload = field(pageBoard, "t2_autoreload", new CheckBox() { AutoCheck = false });
			t2_loadValue = field(pageBoard, "t2_loadValue", new TextBox() { ReadOnly = true });
			t2_start = field(pageBoard, "t2_start", new CheckBox() { AutoCheck = false });
			t2_state = field(pageBoard, "t2_state", new TextBox() { ReadOnly = true });
			t2_stop = field(pageBoard, "t2_stop", new CheckBox() { AutoCheck = false });
			t2_value = field(pageBoard, "t2_value", new TextBox() { ReadOnly = true });
			var pageVideo = page(tabs, "video");
			maskedTextBoxHCOUNT = field(pageVideo, "maskedTextBoxHCOUNT", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxHLOADSTART = field(pageVideo, "maskedTextBoxHLOADSTART", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxHLOADSTOP = field(pageVideo, "maskedTextBoxHLOADSTOP", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxHMEMSTART = field(pageVideo, "maskedTextBoxHMEMSTART", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxHSTART = field(pageVideo, "maskedTextBoxHSTART", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxHSTOP = field(pageVideo, "maskedTextBoxHSTOP", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxHTOTAL = field(pageVideo, "maskedTextBoxHTOTAL", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxLCGAIN = field(pageVideo, "maskedTextBoxLCGAIN", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxLCSTART = field(pageVideo, "maskedTextBoxLCSTART", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxMEMLINEOFFSET = field(pageVideo, "maskedTextBoxMEMLINEOFFSET", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxMEMMODE = field(pageVideo, "maskedTextBoxMEMMODE", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxMEMSTARTADR = field(pageVideo, "maskedTextBoxMEMSTARTADR", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxVCOUNT = field(pageVideo, "maskedTextBoxVCOUNT", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxVLOADNEXT = field(pageVideo, "maskedTextBoxVLOADNEXT", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxVLOADSTART = field(pageVideo, "maskedTextBoxVLOADSTART", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxVLOADSTOP = field(pageVideo, "maskedTextBoxVLOADSTOP", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxVSTART = field(pageVideo, "maskedTextBoxVSTART", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxVSTOP = field(pageVideo, "maskedTextBoxVSTOP", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxVSYNC = field(pageVideo, "maskedTextBoxVSYNC", new MaskedTextBox() { ReadOnly = true });
			maskedTextBoxVTOTAL = field(pageVideo, "maskedTextBoxVTOTAL", new MaskedTextBox() { ReadOnly = true });
			textBoxVideoSetup = field(pageVideo, "textBoxVideoSetup", new TextBox() { ReadOnly = true });
			var pageSDCard = page(tabs, "SD card");
			sd_burstaddress_textBox = field(pageSDCard, "sd_burstaddress_textBox", new TextBox() { ReadOnly = true });
			sd_clk_fall_textBox = field(pageSDCard, "sd_clk_fall_textBox", new TextBox() { ReadOnly = true });
			sd_clk_msk_textBox = field(pageSDCard, "sd_clk_msk_textBox", new TextBox() { ReadOnly = true });
			sd_clk_read_textBox = field(pageSDCard, "sd_clk_read_textBox", new TextBox() { ReadOnly = true });
			sd_clk_rise_textBox = field(pageSDCard, "sd_clk_rise_textBox", new TextBox() { ReadOnly = true });
			sd_clk_write_textBox = field(pageSDCard, "sd_clk_write_textBox", new TextBox() { ReadOnly = true });
			sd_readFifo_usage_textBox = field(pageSDCard, "sd_readFifo_usage_textBox", new TextBox() { ReadOnly = true });
			sd_receive_cmd_textBox = field(pageSDCard, "sd_receive_cmd_textBox", new TextBox() { ReadOnly = true });
			sd_send_cmd_textBox = field(pageSDCard, "sd_send_cmd_textBox", new TextBox() { ReadOnly = true });
			foreach (var masked in new[] { maskedTextBoxEspage, maskedTextBoxHCOUNT, maskedTextBoxHLOADSTART, maskedTextBoxHLOADSTOP, maskedTextBoxHMEMSTART, maskedTextBoxHSTART, maskedTextBoxHSTOP, maskedTextBoxHTOTAL, maskedTextBoxIRQVector, maskedTextBoxLCGAIN, maskedTextBoxLCSTART, maskedTextBoxMEMLINEOFFSET, maskedTextBoxMEMMODE, maskedTextBoxMEMSTARTADR, maskedTextBoxPC, maskedTextBoxPCStored, maskedTextBoxR0, maskedTextBoxR1, maskedTextBoxR2, maskedTextBoxR3, maskedTextBoxR4, maskedTextBoxR5, maskedTextBoxR6, maskedTextBoxR7, maskedTextBoxSP, maskedTextBoxVCOUNT, maskedTextBoxVLOADNEXT, maskedTextBoxVLOADSTART, maskedTextBoxVLOADSTOP, maskedTextBoxVSTART, maskedTextBoxVSTOP, maskedTextBoxVSYNC, maskedTextBoxVTOTAL, maskedTextBox_cycles, maskedTextBox_exl2d_du, maskedTextBox_exl2d_dv, maskedTextBox_exl2d_sadr, maskedTextBox_exl2d_u, maskedTextBox_exl2d_v, maskedTextBox_exl2d_xmask, maskedTextBox_exl2d_xwidth, maskedTextBox_exl2d_ymask, maskedTextBox_irqCount, maskedTextBox_udivBitCounter, maskedTextBox_udivDivident, maskedTextBox_udivDivisor, maskedTextBox_udivQoutient, maskedTextBox_udivRemainder }) {
				masked.KeyPress += maskedTextBox_KeyPress;
			}
			textBoxVideoSetup.Width = sd_send_cmd_textBox.Width = sd_receive_cmd_textBox.Width = 600;

			var pageListing = page(tabs, "listing");
			dataGridViewUcoreAsm = field(pageListing, "dataGridViewUcoreAsm", new DataGridView { VirtualMode = true, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, Size = new Size(760, 480) });
			dataGridViewUcoreAsm.Columns.Add("address", "address");
			dataGridViewUcoreAsm.Columns.Add("word", "word");
			dataGridViewUcoreAsm.Columns.Add("count", "count");
			dataGridViewUcoreAsm.Columns.Add("source", "source");
			dataGridViewUcoreAsm.Columns[3].Width = 400;
			dataGridViewUcoreAsm.RowCount = m_emulator.ucore.bus.ucore1MainMemory.size;
			dataGridViewUcoreAsm.CellValueNeeded += dataGridViewUcoreAsm_CellValueNeeded;
			dataGridViewUcoreAsm.DoubleClick += dataGridViewUcoreAsm_DoubleClick;

			var pageStatistic = page(tabs, "statistics");
			checkBoxEnableUcoreOpcodeAnalyse = field(pageStatistic, "checkBoxEnableUcoreOpcodeAnalyse", new CheckBox());
			checkBoxEnableUcoreBranchAnalyse = field(pageStatistic, "checkBoxEnableUcoreBranchAnalyse", new CheckBox());
			checkBoxEnableUcoreOpcodeAnalyse.CheckedChanged += checkBoxEnableUcoreAnalyse_CheckedChanged;
			checkBoxEnableUcoreBranchAnalyse.CheckedChanged += checkBoxEnableUcoreAnalyse_CheckedChanged;
			buttonClearStats = field(pageStatistic, "buttonClearStats", new Button { Text = "clear" });
			buttonClearStats.Click += buttonClearStats_Click;
			textBox_UcoreAnalyse = field(pageStatistic, "textBox_UcoreAnalyse", new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Size = new Size(600, 400) });

			var pageDac = page(tabs, "DAC");
			pictureBoxDACLeft = field(pageDac, "pictureBoxDACLeft", new PictureBox { BackColor = Color.Black, Size = new Size(512, 200) });
			pictureBoxDACRight = field(pageDac, "pictureBoxDACRight", new PictureBox { BackColor = Color.Black, Size = new Size(512, 200) });
			pictureBoxDACLeft.Paint += pictureBoxDACLeft_Paint;
			pictureBoxDACRight.Paint += pictureBoxDacRight_Paint;
			numericUpDown_DacOutputSampleDepth = field(pageDac, "numericUpDown_DacOutputSampleDepth", new NumericUpDown { Minimum = 3, Maximum = 16 });
			numericUpDown_DacOutputSampleDepth.Value = m_emulator.ucore.bus.ctrlMemory.audio.audioMask;
			numericUpDown_DacOutputSampleDepth.ValueChanged += numericUpDown_DacOutputSampleDepth_ValueChanged;
			buttonClearDacFifo = field(pageDac, "buttonClearDacFifo", new Button { Text = "clear FIFO" });
			buttonClearDacFifo.Click += buttonClearDacFifo_Click;

			var pageMemory = page(tabs, "memory");
			comboBoxMemoryType = field(pageMemory, "comboBoxMemoryType", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
			comboBoxMemoryType.Items.AddRange(new object[] { "ucore main memory", "SRAM", "SDRAM", "flash" });
			comboBoxMemoryType.SelectedIndex = 0;
			comboBoxMemoryType.SelectedIndexChanged += comboBoxMemoryType_SelectedIndexChanged;
			numericUpDownMV64kOffset = field(pageMemory, "numericUpDownMV64kOffset", new NumericUpDown { Maximum = 1023 });
			numericUpDownMV64kOffset.ValueChanged += numericUpDownMV64kOffset_ValueChanged;
			dataGridViewMemory = field(pageMemory, "dataGridViewMemory", new DataGridView { VirtualMode = true, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, Size = new Size(900, 480) });
			dataGridViewMemory.Columns.Add("address", "address");
			for (int i = 0; i < 16; i++) {
				dataGridViewMemory.Columns.Add("w" + i, string.Format("+{0:X}", i));
			}
			dataGridViewMemory.CellValueNeeded += dataGridViewMemory_CellValueNeeded;

			Controls.Add(tabs);
			Controls.Add(toolStrip);
			ClientSize = new Size(1024, 640);
			Text = "ucore";
			FormClosing += ucore_form_FormClosing;
		}

		private TextBox irqCurrent;
		private TextBox irqMemory;
		private TextBox irqMsk;
		private MaskedTextBox maskedTextBoxEspage;
		private MaskedTextBox maskedTextBoxHCOUNT;
		private MaskedTextBox maskedTextBoxHLOADSTART;
		private MaskedTextBox maskedTextBoxHLOADSTOP;
		private MaskedTextBox maskedTextBoxHMEMSTART;
		private MaskedTextBox maskedTextBoxHSTART;
		private MaskedTextBox maskedTextBoxHSTOP;
		private MaskedTextBox maskedTextBoxHTOTAL;
		private MaskedTextBox maskedTextBoxIRQVector;
		private MaskedTextBox maskedTextBoxLCGAIN;
		private MaskedTextBox maskedTextBoxLCSTART;
		private MaskedTextBox maskedTextBoxMEMLINEOFFSET;
		private MaskedTextBox maskedTextBoxMEMMODE;
		private MaskedTextBox maskedTextBoxMEMSTARTADR;
		private MaskedTextBox maskedTextBoxPC;
		private MaskedTextBox maskedTextBoxPCStored;
		private MaskedTextBox maskedTextBoxR0;
		private MaskedTextBox maskedTextBoxR1;
		private MaskedTextBox maskedTextBoxR2;
		private MaskedTextBox maskedTextBoxR3;
		private MaskedTextBox maskedTextBoxR4;
		private MaskedTextBox maskedTextBoxR5;
		private MaskedTextBox maskedTextBoxR6;
		private MaskedTextBox maskedTextBoxR7;
		private MaskedTextBox maskedTextBoxSP;
		private MaskedTextBox maskedTextBoxVCOUNT;
		private MaskedTextBox maskedTextBoxVLOADNEXT;
		private MaskedTextBox maskedTextBoxVLOADSTART;
		private MaskedTextBox maskedTextBoxVLOADSTOP;
		private MaskedTextBox maskedTextBoxVSTART;
		private MaskedTextBox maskedTextBoxVSTOP;
		private MaskedTextBox maskedTextBoxVSYNC;
		private MaskedTextBox maskedTextBoxVTOTAL;
		private MaskedTextBox maskedTextBox_cycles;
		private MaskedTextBox maskedTextBox_exl2d_du;
		private MaskedTextBox maskedTextBox_exl2d_dv;
		private MaskedTextBox maskedTextBox_exl2d_sadr;
		private MaskedTextBox maskedTextBox_exl2d_u;
		private MaskedTextBox maskedTextBox_exl2d_v;
		private MaskedTextBox maskedTextBox_exl2d_xmask;
		private MaskedTextBox maskedTextBox_exl2d_xwidth;
		private MaskedTextBox maskedTextBox_exl2d_ymask;
		private MaskedTextBox maskedTextBox_irqCount;
		private MaskedTextBox maskedTextBox_udivBitCounter;
		private MaskedTextBox maskedTextBox_udivDivident;
		private MaskedTextBox maskedTextBox_udivDivisor;
		private MaskedTextBox maskedTextBox_udivQoutient;
		private MaskedTextBox maskedTextBox_udivRemainder;
		private RadioButton radioButtonI;
		private RadioButton radioButtonT;
		private RadioButton radioButtonTStored;
		private TextBox sd_burstaddress_textBox;
		private TextBox sd_clk_fall_textBox;
		private TextBox sd_clk_msk_textBox;
		private TextBox sd_clk_read_textBox;
		private TextBox sd_clk_rise_textBox;
		private TextBox sd_clk_write_textBox;
		private TextBox sd_readFifo_usage_textBox;
		private TextBox sd_receive_cmd_textBox;
		private TextBox sd_send_cmd_textBox;
		private CheckBox t1_autoreload;
		private TextBox t1_loadValue;
		private CheckBox t1_start;
		private TextBox t1_state;
		private CheckBox t1_stop;
		private TextBox t1_value;
		private CheckBox t2_autoreload;
		private TextBox t2_loadValue;
		private CheckBox t2_start;
		private TextBox t2_state;
		private CheckBox t2_stop;
		private TextBox t2_value;
		private TextBox textBoxVideoSetup;
		private TextBox textBox_RRIRQ;
		private TextBox textBox_decodeImm;
		private TextBox textBox_decodeImmUse;
		private TextBox textBox_decodeOpcode;
		private TextBox textBox_decodeRegA;
		private TextBox textBox_decodeRegB;
		private TextBox textBox_decodeRegC;
		private TextBox textBox_decodeRegCWe;
		private TextBox textBox_executeMAddress;
		private TextBox textBox_executeMData;
		private TextBox textBox_executeMemWe;
		private TextBox textBox_executeOpcode;
		private TextBox textBox_executePc;
		private TextBox textBox_executeRegC;
		private TextBox textBox_executeRegCWe;
		private TextBox textBox_executeRegDataC;
		private TextBox textBox_fetchData;
		private TextBox textBox_memPrepareLoad;
		private TextBox textBox_memReadData;
		private TextBox textBox_memRequestQueue;
		private TextBox textBox_prpareFetchAddress;
		private TextBox textBox_rrMemQ;
		private TextBox textBox_rrOpcode;
		private TextBox textBox_rrRA;
		private TextBox textBox_rrRB;
		private TextBox textBox_rrRCWE;
		private TextBox textBox_rrRIC;
		private DataGridView dataGridViewUcoreAsm;
		private DataGridView dataGridViewMemory;
		private CheckBox checkBoxEnableUcoreOpcodeAnalyse;
		private CheckBox checkBoxEnableUcoreBranchAnalyse;
		private Button buttonClearStats;
		private Button buttonClearDacFifo;
		private TextBox textBox_UcoreAnalyse;
		private PictureBox pictureBoxDACLeft;
		private PictureBox pictureBoxDACRight;
		private NumericUpDown numericUpDown_DacOutputSampleDepth;
		private NumericUpDown numericUpDownMV64kOffset;
		private ComboBox comboBoxMemoryType;
		private ToolStripButton toolStripButton_internal_run;
		private ToolStripButton toolStripButton_internal_step;
		private ToolStripButton toolStripButton_internal_stop;
		private ToolStripButton toolStripButton_internal_reset;
	}
}
