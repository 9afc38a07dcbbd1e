namespace ucore_emulator {
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Text;
	using System.Windows.Forms;
	using ucore_emulator.common;
	using ucore_emulator.core;
	using ucore_emulator.core.components.memory.ctrl;
	using ucore_emulator.core.components.video;
	using ucore_emulator.Load;
	using ucore_assembler_library;
	using xcore_tools;

	/// <summary>
	/// The main window: the screen of the video unit, the board, the log of what the emulator
	/// prints, and a toolbar to load a program, a flash image and an SD card image and to run the
	/// program. Keys pressed here go to the board's keyboard.
	/// </summary>
	public class EmulatorForm : Form, IPrint, IVideoEvent {
		private emulator m_emulator;
		private ScanCodeTranslator m_scanCodeTranslator = new ScanCodeTranslator();
		private StringBuilder m_log = new StringBuilder();
		private ToolStrip toolStrip;
		private PictureBox pictureBoxScreen;
		private TextBox textBoxLog;
		private bool m_framePending;
		private ToolStripComboBox comboBoxHCores;
		private Label labelLeds;
		private Label labelHex;
		private Label labelKeyboard;
		private CheckBox[] checkBoxSwitches = new CheckBox[19];
		private Timer timerBoard;

		public EmulatorForm() {
			InitializeComponent();
			m_emulator = new emulator(this, this, m_scanCodeTranslator);
			comboBoxHCores.SelectedItem = (int)m_emulator.hcoreCount;
			comboBoxHCores.SelectedIndexChanged += comboBoxHCores_SelectedIndexChanged;
			timerBoard.Start();
		}

		public emulator emulator { get { return m_emulator; } }

		public string log { get { lock (m_log) { return m_log.ToString(); } } }

		public Image screen { get { return pictureBoxScreen.Image; } }

		private void InitializeComponent() {
			toolStrip = new ToolStrip();
			toolStrip.Items.Add(new ToolStripButton("load program", Properties.Resources.ucore1Load, toolStripButtonLoad_Click));
			toolStrip.Items.Add(new ToolStripButton("run", Properties.Resources.runIcon, (s, e) => act(() => m_emulator.start(false))));
			toolStrip.Items.Add(new ToolStripButton("step", Properties.Resources.stepIcon, (s, e) => act(m_emulator.step)));
			toolStrip.Items.Add(new ToolStripButton("stop", Properties.Resources.stopIcon, (s, e) => act(m_emulator.stop)));
			toolStrip.Items.Add(new ToolStripButton("reset", Properties.Resources.resetIcon, (s, e) => act(m_emulator.reset)));
			toolStrip.Items.Add(new ToolStripButton("debug", Properties.Resources.ucore, (s, e) => m_emulator.showUcoreForm()));
			toolStrip.Items.Add(new ToolStripButton("load flash", Properties.Resources.flashLoad, (s, e) => openFile("RAW image (*.raw)|*.raw|all files|*.*", file => loadFlash(file))));
			toolStrip.Items.Add(new ToolStripButton("SD card", Properties.Resources.ucore1Assemble_LoadSDCard, (s, e) => openFile("SD card image (*.img)|*.img|all files|*.*", loadSDCard)));
			var sound = new ToolStripButton("sound") { CheckOnClick = true };
			sound.CheckedChanged += (s, e) => m_emulator.ucore.bus.ctrlMemory.audio.enableRealAudio = sound.Checked;
			toolStrip.Items.Add(sound);
			toolStrip.Items.Add(new ToolStripLabel("hcores"));
			comboBoxHCores = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
			for (int i = 1; i <= 16; i++) {
				comboBoxHCores.Items.Add(i);
			}
			toolStrip.Items.Add(comboBoxHCores);
			var board = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 300, FlowDirection = FlowDirection.TopDown };
			labelLeds = new Label { AutoSize = true, Font = new Font(FontFamily.GenericMonospace, 8) };
			labelHex = new Label { AutoSize = true, Font = labelLeds.Font };
			labelKeyboard = new Label { AutoSize = true };
			board.Controls.AddRange(new Control[] { labelLeds, labelHex, labelKeyboard, new Label { Text = "switches", AutoSize = true } });
			for (int i = 0; i < checkBoxSwitches.Length; i++) {
				int sw = i;
				checkBoxSwitches[i] = new CheckBox { Text = "SW" + i, AutoSize = true };
				checkBoxSwitches[i].CheckedChanged += (s, e) => m_emulator.boardCtrl.set_sw(sw, checkBoxSwitches[sw].Checked);
				board.Controls.Add(checkBoxSwitches[i]);
			}
			timerBoard = new Timer { Interval = 100 };
			timerBoard.Tick += (s, e) => boardUpdate();
			pictureBoxScreen = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.Black, SizeMode = PictureBoxSizeMode.Zoom };
			textBoxLog = new TextBox { Dock = DockStyle.Bottom, Height = 160, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
			Controls.Add(pictureBoxScreen);
			Controls.Add(board);
			Controls.Add(textBoxLog);
			Controls.Add(toolStrip);
			ClientSize = new Size(1000, 640);
			Text = "ucore emulator";
			KeyPreview = true;
			KeyDown += (s, e) => m_scanCodeTranslator.addKeys(m_scanCodeTranslator.translate(e.KeyCode, true));
			KeyUp += (s, e) => m_scanCodeTranslator.addKeys(m_scanCodeTranslator.translate(e.KeyCode, false));
			FormClosing += EmulatorForm_FormClosing;
			HandleCreated += (s, e) => textBoxLog.Text = log;
		}

		/// <summary>
		/// Emulator errors are printed to the log instead of leaving the click handler.
		/// </summary>
		private void act(Action action) {
			try {
				action();
			} catch (Exception ex) {
				print(ex.Message);
			}
		}

		private void toolStripButtonLoad_Click(object sender, EventArgs e) {
			openFile("RAW program (*.raw)|*.raw|all files|*.*", file => act(() => loadProgram(file)));
		}

		/// <summary>
		/// Rebuilds the hcores when the count really changes; that stops the emulator.
		/// </summary>
		private void comboBoxHCores_SelectedIndexChanged(object sender, EventArgs e) {
			uint count = (uint)(int)comboBoxHCores.SelectedItem;
			if (count != m_emulator.hcoreCount) {
				m_emulator.hcoreCount = count;
			}
		}

		private void openFile(string filter, Action<string> open) {
			using (var dialog = new OpenFileDialog { Filter = filter }) {
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					open(dialog.FileName);
				}
			}
			// under Mono the window gets no key presses after a dialog until it has the focus again
			Focus();
		}

		/// <summary>
		/// Loads a RAW program into ucore main memory; the assembler writes it big-endian. The
		/// assembler's debug data of the same name beside it, if there is one, gives the debug
		/// window's listing its text.
		/// </summary>
		public bool loadProgram(string fileName) {
			int length;
			string debugFile = Path.ChangeExtension(fileName, ".debug");
			m_emulator.listing = new Dictionary<uint, string>();
			if (File.Exists(debugFile)) {
				using (var stream = File.OpenRead(debugFile)) {
					var data = (DebugData)new BinaryFormatter().Deserialize(stream);
					foreach (IOpcode<ushort> opcode in data.opcodes) {
						m_emulator.listing[opcode.pc] = opcode.trace(true);
					}
				}
			}
			return new LoadRAW().load(this, fileName, m_emulator.ucore.bus.ucore1MainMemory, out length, true);
		}

		/// <summary>
		/// Loads a RAW image into the flash on the external bus, lifting its write protection for
		/// the load only.
		/// </summary>
		public bool loadFlash(string fileName) {
			int length;
			var flash = m_emulator.getExtBus().flash;
			flash.writeProtection = false;
			try {
				return new LoadRAW().load(this, fileName, m_emulator.getExtBus(), out length, 0xE0000000);
			} finally {
				flash.writeProtection = true;
			}
		}

		public void loadSDCard(string fileName) {
			m_emulator.getExtBus().sdCard.sdCard_emulation.setFile(fileName);
			print("SD card image " + fileName + "\n");
		}

		/// <summary>
		/// Shows the board's LEDs (1 = lit), hex digit segments and keyboard LEDs.
		/// </summary>
		private void boardUpdate() {
			var board = m_emulator.boardCtrl;
			var leds = new StringBuilder("red   ");
			for (uint i = board.rledCount; i-- > 0;) {
				leds.Append(board.get_rled(i) ? '1' : '0');
			}
			leds.Append("\ngreen ");
			for (uint i = board.gledCount; i-- > 0;) {
				leds.Append(board.get_gled(i) ? '1' : '0');
			}
			labelLeds.Text = leds.ToString();
			var hex = new StringBuilder("hex  ");
			for (uint i = board.hexCount; i-- > 0;) {
				uint segments = 0;
				for (int d = 0; d < 8; d++) {
					segments |= (board.get_hex(i, (uint)d) ? 1u : 0u) << d;
				}
				hex.AppendFormat(" {0:X2}", segments);
			}
			labelHex.Text = hex.ToString();
			labelKeyboard.Text = string.Format("keyboard NUM {0} CAPS {1} SCRL {2}",
				board.getKeyBoardStatus(BoardCtrl.keyBoardStatus.KS_NUM) ? 1 : 0,
				board.getKeyBoardStatus(BoardCtrl.keyBoardStatus.KS_CAPS) ? 1 : 0,
				board.getKeyBoardStatus(BoardCtrl.keyBoardStatus.KS_SCROLL) ? 1 : 0);
		}

		/// <summary>
		/// Stops the emulator's threads so that the process ends with the window.
		/// </summary>
		private void EmulatorForm_FormClosing(object sender, FormClosingEventArgs e) {
			act(m_emulator.stop);
			m_emulator.kill();
		}

		public void print(string txt) {
			lock (m_log) {
				m_log.Append(txt);
			}
			if (IsHandleCreated) {
				BeginInvoke((MethodInvoker)(() => textBoxLog.AppendText(txt.Replace("\n", Environment.NewLine))));
			}
		}

		public void dprint(string txt) {
		}

		/// <summary>
		/// Shows the frame the video unit has just drawn: visibleWidth() x visibleHeight() pixels
		/// of 0x00RRGGBB. Frames that come while the last one is not shown yet are dropped.
		/// </summary>
		public void verticalBlank() {
			int width = m_emulator.videoComponent.visibleWidth();
			int height = m_emulator.videoComponent.visibleHeight();
			if (width <= 0 || height <= 0 || !IsHandleCreated || m_framePending) {
				return;
			}
			m_framePending = true;
			var bitmap = new Bitmap(width, height, PixelFormat.Format32bppRgb);
			var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
			uint[] buffer = m_emulator.videoComponent.getScreenBuffer();
			for (int y = 0; y < height; y++) {
				Marshal.Copy((int[])(object)buffer, y * width, data.Scan0 + y * data.Stride, width);
			}
			bitmap.UnlockBits(data);
			BeginInvoke((MethodInvoker)(() => {
				var old = pictureBoxScreen.Image;
				pictureBoxScreen.Image = bitmap;
				if (old != null) {
					old.Dispose();
				}
				m_framePending = false;
			}));
		}
	}
}
