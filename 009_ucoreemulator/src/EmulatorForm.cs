namespace ucore_emulator {
	using System;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Windows.Forms;
	using ucore_emulator.common;
	using ucore_emulator.core;
	using ucore_emulator.core.components.video;
	using ucore_emulator.Load;
	using xcore_tools;

	/// <summary>
	/// The main window: the screen of the video unit, the log of what the emulator prints, and a
	/// toolbar to load a program and run it. Keys pressed here go to the board's keyboard.
	/// </summary>
	public class EmulatorForm : Form, IPrint, IVideoEvent {
		private emulator m_emulator;
		private ScanCodeTranslator m_scanCodeTranslator = new ScanCodeTranslator();
		private StringBuilder m_log = new StringBuilder();
		private ToolStrip toolStrip;
		private PictureBox pictureBoxScreen;
		private TextBox textBoxLog;
		private bool m_framePending;

		public EmulatorForm() {
			InitializeComponent();
			m_emulator = new emulator(this, this, m_scanCodeTranslator);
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
			pictureBoxScreen = new PictureBox { Dock = DockStyle.Fill, BackColor = Color.Black, SizeMode = PictureBoxSizeMode.Zoom };
			textBoxLog = new TextBox { Dock = DockStyle.Bottom, Height = 160, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
			Controls.Add(pictureBoxScreen);
			Controls.Add(textBoxLog);
			Controls.Add(toolStrip);
			ClientSize = new Size(800, 600);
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
			using (var dialog = new OpenFileDialog { Filter = "RAW program (*.raw)|*.raw|all files|*.*" }) {
				if (dialog.ShowDialog(this) == DialogResult.OK) {
					loadProgram(dialog.FileName);
				}
			}
		}

		/// <summary>
		/// Loads a RAW program into ucore main memory; the assembler writes it big-endian.
		/// </summary>
		public bool loadProgram(string fileName) {
			int length;
			return new LoadRAW().load(this, fileName, m_emulator.ucore.bus.ucore1MainMemory, out length, true);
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
