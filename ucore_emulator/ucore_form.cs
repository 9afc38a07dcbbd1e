/*
 * Shows the live state of a processor emulator in a WinForms debug window and forwards the
 * window's controls to it. The update methods read fields from the shared m_emulator object (core
 * registers, pipeline stage latches, the IRQ and timer block, video timing, SD card controller,
 * statistics) and write them into text boxes, check boxes and radio buttons as hex or decimal
 * strings. The tool-strip handlers send reset, run, step and stop to the emulator and print any
 * exception message instead of letting it escape the event. The paint handlers draw the audio
 * output buffer as a waveform. The analyse check boxes set bit flags on ucore.enableStatistic, and
 * statisticViewUpdate reads those flags back to decide which report sections to build.
 */
namespace ucore_emulator {
	using System;
	using System.Collections.Generic;
	using System.Text;
	using System.Windows.Forms;
	using System.Drawing;
	using ucore_emulator.core;
	using xcore_tools;
	using Ionic.Zip;
	using System.Collections.Concurrent;
	using ucore_emulator.core.components;
	using ucore_emulator.core.components.stages;
	using ucore_emulator.core.components.extMemory;
	using memory = ucore_emulator.core.components.memory;
	using NAudio.Dsp;
	using SDCard = ucore_emulator.core.components.extMemory.SDCard;

	public partial class ucore_form : Form, IPrint {

		/// <summary>
		/// Shows the SD card clock compare registers as hex padded to at least three digits and the
		/// burst address as eight hex digits. It then describes the last command sent to the card
		/// emulation and the last response received.
		/// </summary>
		private void sdCardViewUpdate() {
			ucore_emulator.core.components.extMemory.sdCard_ctrl sdCard = m_emulator.ucore.ext_bus.sdCard;
			sd_clk_msk_textBox.Text = string.Format("{0:X3}", sdCard.sdClk.prg_clk_msk);
			sd_clk_fall_textBox.Text = string.Format("{0:X3}", sdCard.sdClk.prg_clk_edge_cmp_down);
			sd_clk_rise_textBox.Text = string.Format("{0:X3}", sdCard.sdClk.prg_clk_edge_cmp_up);
			sd_clk_read_textBox.Text = string.Format("{0:X3}", sdCard.sdClk.prg_clk_read_edge_cmp);
			sd_clk_write_textBox.Text = string.Format("{0:X3}", sdCard.sdClk.prg_clk_write_edge_cmp);
			sd_burstaddress_textBox.Text = string.Format("{0:X8}", sdCard.burstAddress);

			SDCard.SDCommand sendCmd = sdCard.sdCard_emulation.lastSendCmd;
			// The command number is padded to two digits, so 8 prints as CMD08. The resive136 flag
			// picks the response length text, either 136Bit or 48Bit.
			sd_send_cmd_textBox.Text = string.Format("SDCard CMD receive CMD{0:00} Parameter {1:X8} next receive is {2}",
				sendCmd.cmd, sendCmd.param, sendCmd.resive136 ? "136Bit" : "48Bit");
			SDCard.SDCommandResponse response = sdCard.sdCard_emulation.receiveCmd;
			// The eight response argument words are joined without separators in index order 0 to
			// 7, so arg needs at least eight entries. The received and expected CRC7 values sit
			// side by side so they can be compared.
			sd_receive_cmd_textBox.Text = string.Format("SDCard CMD result CMD{0:00} Parameter {1:X4}{2:X4}{3:X4}{4:X4}{5:X4}{6:X4}{7:X4}{8:X4} crc {9} excrc {10}",
				response.cmd, response.arg[0], response.arg[1], response.arg[2], response.arg[3], response.arg[4], response.arg[5], response.arg[6], response.arg[7],
				response.crc7, response.crc7expected);
			sd_readFifo_usage_textBox.Text = string.Format("{0}", sdCard.sdCard_emulation.dataInReadQueueDataCount());
		}

		/// <summary>
		/// Builds the analysis text from the enableStatistic flags. Zero means disabled. Bit value
		/// 2 adds the branch delay line and bit value 1 adds the opcode table, and both can be set
		/// at once.
		/// </summary>
		private void statisticViewUpdate() {
			String analyse = "";
			if (m_emulator.ucore.enableStatistic == 0) {
				analyse = "Ucore analyse is disabled\n";
			} else {
				analyse = "Ucore analyse is enabled\n";
				UCoreAnalaystic analystic = m_emulator.ucore.analystic;
				if ((m_emulator.ucore.enableStatistic & 0x2) != 0) {
					// The lowest interrupt frequency is the core frequency divided by the longest
					// branch delay in cycles. For example, 50,000,000 divided by 100 gives
					// 500,000, printed as 0.5000MHz. The average delay is computed in double, so
					// with zero branches it prints as NaN or infinity instead of throwing.
					double maxFreq = m_emulator.ucore.frequency / analystic.maxBranchDelay;
					analyse += string.Format("Branch difference min {0} max {1} apr {2} cycles (min irq frequency {3:F4}MHz) \n",
						analystic.minBranchDelay, analystic.maxBranchDelay, (double)analystic.aprBranchDelay / analystic.branchCount, maxFreq / 1e6);
				}
				if ((m_emulator.ucore.enableStatistic & 0x1) != 0) {
					analyse += "\nOpcode usage:\n";
					// The usage entries are copied into a lookup table while their counts are
					// summed. The output then walks every enum value in declaration-value order,
					// so opcodes that were never executed still appear with 0 times.
					var usage = analystic.safeOpcodeUsage;
					long allOpcodeCount = 0;
					var sorted = new SortedDictionary<opcode_t, long>();
					foreach (var ucoreOpcode in usage) {
						sorted[ucoreOpcode.Key] = ucoreOpcode.Value;
						allOpcodeCount += ucoreOpcode.Value;
					}
					foreach (opcode_t opc in Enum.GetValues(typeof(opcode_t))) {
						long opCount = sorted.ContainsKey(opc) ? sorted[opc] : 0L;
						// The percentage is of the summed total: 25 uses out of 200 gives 12.5%. A
						// zero total prints 0% for every opcode instead of dividing by zero.
						// Remove(0, 4) drops the first four characters of the enum name and throws
						// on a name shorter than that.
						float opPercent = allOpcodeCount != 0 ? (opCount * 100.0f / allOpcodeCount) : 0.0f;
						analyse += string.Format("opcode {0} is used {1} times {2}%\n", opc.ToString().Remove(0, 4), opCount, opPercent);
					}

				}
			}

			textBox_UcoreAnalyse.Text = analyse;
		}


		/// <summary>
		/// Shows the three IRQ registers as four-digit hex. Timer 0 and timer 1 fill the t1_ and
		/// t2_ controls, with load value and count as eight-digit hex and the start, stop and
		/// auto-reload flags as check boxes.
		/// </summary>
		private void boardViewUpdate() {
			irqCurrent.Text = string.Format("{0:X4}", m_emulator.ucore.bus.ctrlMemory.irqCurrent);
			irqMsk.Text = string.Format("{0:X4}", m_emulator.ucore.bus.ctrlMemory.irqMsk);
			irqMemory.Text = string.Format("{0:X4}", m_emulator.ucore.bus.ctrlMemory.irqMemory);

			var t1 = m_emulator.ucore.bus.ctrlMemory.timer(0);
			t1_state.Text = t1.timerState.ToString();
			t1_loadValue.Text = string.Format("{0:X8}", t1.loadValue);
			t1_value.Text = string.Format("{0:X8}", t1.count);
			t1_start.Checked = t1.start;
			t1_stop.Checked = t1.stop;
			t1_autoreload.Checked = t1.autoReload;

			var t2 = m_emulator.ucore.bus.ctrlMemory.timer(1);
			t2_state.Text = t2.timerState.ToString();
			t2_loadValue.Text = string.Format("{0:X8}", t2.loadValue);
			t2_value.Text = string.Format("{0:X8}", t2.count);
			t2_start.Checked = t2.start;
			t2_stop.Checked = t2.stop;
			t2_autoreload.Checked = t2.autoReload;
		}

		/// <summary>
		/// Most timing values are shown in decimal through string concatenation. lc_add and
		/// lc_start are shown as unpadded hex, and the start address as eight-digit hex.
		/// </summary>
		private void videoViewUpdate() {
			maskedTextBoxHCOUNT.Text = m_emulator.videoComponent.m_hcount + "";
			maskedTextBoxHLOADSTART.Text = m_emulator.videoComponent.HLOADSTART + "";
			maskedTextBoxHLOADSTOP.Text = m_emulator.videoComponent.HLOADSTOP + "";
			maskedTextBoxHMEMSTART.Text = m_emulator.videoComponent.HMEMSTART + "";
			maskedTextBoxHSTART.Text = m_emulator.videoComponent.HSTART + "";
			maskedTextBoxHSTOP.Text = m_emulator.videoComponent.HSTOP + "";
			maskedTextBoxHTOTAL.Text = m_emulator.videoComponent.HTOTAL + "";
			maskedTextBoxLCGAIN.Text = string.Format("{0:X}", m_emulator.videoComponent.lc_add);
			maskedTextBoxLCSTART.Text = string.Format("{0:X}", m_emulator.videoComponent.lc_start);
			maskedTextBoxMEMLINEOFFSET.Text = m_emulator.videoComponent.MEM_LINEOFFSET + "";
			maskedTextBoxMEMMODE.Text = m_emulator.videoComponent.MEM_MODE + "";
			maskedTextBoxMEMSTARTADR.Text = string.Format("{0:X8}", m_emulator.videoComponent.MEM_STARTADR);
			maskedTextBoxVCOUNT.Text = m_emulator.videoComponent.m_vcount + "";
			maskedTextBoxVLOADNEXT.Text = m_emulator.videoComponent.VLOADNEXT + "";
			maskedTextBoxVLOADSTART.Text = m_emulator.videoComponent.VLOADSTART + "";
			maskedTextBoxVLOADSTOP.Text = m_emulator.videoComponent.VLOADSTOP + "";
			maskedTextBoxVSTART.Text = m_emulator.videoComponent.VSTART + "";
			maskedTextBoxVSTOP.Text = m_emulator.videoComponent.VSTOP + "";
			maskedTextBoxVSYNC.Text = m_emulator.videoComponent.VSYNC + "";
			maskedTextBoxVTOTAL.Text = m_emulator.videoComponent.VTOTAL + "";

			// The frame size is the stop position minus the start position. For example, HSTART
			// 100 and HSTOP 740 give a width of 640. The drawn size comes separately from
			// visibleWidth and visibleHeight.
			int frameWidth = m_emulator.videoComponent.HSTOP - m_emulator.videoComponent.HSTART;
			int frameHeight = m_emulator.videoComponent.VSTOP - m_emulator.videoComponent.VSTART;
			int visibleWidth = m_emulator.videoComponent.visibleWidth();
			int visibleHeight = m_emulator.videoComponent.visibleHeight();
			String format = "unknown";
			// Any MEM_MODE other than 0 to 3 leaves the format text as unknown.
			switch (m_emulator.videoComponent.MEM_MODE) {
				case 0: format = "24 Bit [8X 8R 8G 8B] in 32 Bit word"; break;
				case 1: format = "16 Bit [5R 6G 5B] in 16 Bit word"; break;
				case 2: format = "15 Bit [1X 5R 5G 5B] in 16 Bit word"; break;
				case 3: format = "12 Bit [4X 4R 4G 4B] in 16 Bit word"; break;
			}
			textBoxVideoSetup.Text = string.Format("{0} x {1} at {2}; drawed is {3} x {4}", frameWidth, frameHeight, format, visibleWidth, visibleHeight);
		}

		/// <summary>
		/// Shows the cycle and IRQ counters, registers 0 to 7 and the execute-stage special
		/// registers as hex. It also shows the state of the divider and the l2d unit, and then a
		/// snapshot of each pipeline stage's next-state latch.
		/// </summary>
		private void ucoreViewUpdate() {
			maskedTextBox_cycles.Text = string.Format("{0}", m_emulator.ucore.m_cycleCount);
			maskedTextBox_irqCount.Text = string.Format("{0}", m_emulator.ucore.stage_execute.m_irqCount);

			maskedTextBoxR0.Text = string.Format("{0:X4}", m_emulator.ucore.regs[0]);
			maskedTextBoxR1.Text = string.Format("{0:X4}", m_emulator.ucore.regs[1]);
			maskedTextBoxR2.Text = string.Format("{0:X4}", m_emulator.ucore.regs[2]);
			maskedTextBoxR3.Text = string.Format("{0:X4}", m_emulator.ucore.regs[3]);
			maskedTextBoxR4.Text = string.Format("{0:X4}", m_emulator.ucore.regs[4]);
			maskedTextBoxR5.Text = string.Format("{0:X4}", m_emulator.ucore.regs[5]);
			maskedTextBoxR6.Text = string.Format("{0:X4}", m_emulator.ucore.regs[6]);
			maskedTextBoxR7.Text = string.Format("{0:X4}", m_emulator.ucore.regs[7]);

			maskedTextBoxPC.Text = string.Format("{0:X4}", m_emulator.ucore.stage_execute.m_pc);
			maskedTextBoxPCStored.Text = string.Format("{0:X4}", m_emulator.ucore.stage_execute.m_stored_pc);
			maskedTextBoxSP.Text = string.Format("{0:X4}", m_emulator.ucore.stage_execute.m_sp);
			maskedTextBoxIRQVector.Text = string.Format("{0:X4}", m_emulator.ucore.stage_execute.m_irq_start_vector);
			maskedTextBoxEspage.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.m_espage);

			radioButtonT.Checked = m_emulator.ucore.stage_execute.m_t;
			radioButtonTStored.Checked = m_emulator.ucore.stage_execute.m_stored_t;
			radioButtonI.Checked = m_emulator.ucore.stage_execute.m_i;
			textBox_memRequestQueue.Text = string.Format("{0}", m_emulator.ucore.stage_execute.m_extLoadQueue.Count);

			maskedTextBox_udivDivident.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.udiv_divident);
			maskedTextBox_udivDivisor.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.udiv_divisor);
			maskedTextBox_udivQoutient.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.udiv_qoutient);
			maskedTextBox_udivRemainder.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.udiv_rest);
			maskedTextBox_udivBitCounter.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.udiv_counter);

			maskedTextBox_exl2d_u.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.l2d.s0.iu);
			maskedTextBox_exl2d_du.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.l2d.s0.idu);
			maskedTextBox_exl2d_v.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.l2d.s0.iv);
			maskedTextBox_exl2d_dv.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.l2d.s0.idv);
			maskedTextBox_exl2d_xwidth.Text = string.Format("{0:X4}", m_emulator.ucore.stage_execute.l2d.s0.ixwidth);
			maskedTextBox_exl2d_sadr.Text = string.Format("{0:X8}", m_emulator.ucore.stage_execute.l2d.s0.isadr);
			maskedTextBox_exl2d_xmask.Text = string.Format("{0:X4}", m_emulator.ucore.stage_execute.l2d.s0.ixmask);
			maskedTextBox_exl2d_ymask.Text = string.Format("{0:X4}", m_emulator.ucore.stage_execute.l2d.s0.iymask);


			uint s4Pc = m_emulator.ucore.stage_execute.dataOut.debug_pc;
			int i, iMax;
			// Only rows currently displayed get the placeholder text, so the work stays bounded by
			// the visible part of the grid. Each such row must have at least four cells.
			for (i = 0, iMax = dataGridViewUcoreAsm.Rows.Count; i < iMax; i++) {
				DataGridViewRow row = dataGridViewUcoreAsm.Rows[i];
				if (row.Displayed) {
					row.Cells[0].Value = "update";
					row.Cells[1].Value = "update";
					row.Cells[2].Value = "update";
					row.Cells[3].Value = "update";
				}
			}
			// debug_pc is used directly as a row index. A uint above int.MaxValue turns negative
			// in the cast and fails the >= 0 check, as does any value past the last row. In those
			// cases the selection stays as it was. Setting CurrentCell scrolls the grid so that
			// row is visible.
			int pc_addr = (int)s4Pc;
			if (pc_addr >= 0 && pc_addr < dataGridViewUcoreAsm.Rows.Count) {
				dataGridViewUcoreAsm.CurrentCell = dataGridViewUcoreAsm.Rows[pc_addr].Cells[0];
			}

			// The next-state latches are shown in pipeline order: s1 through s5, then m1 and m2.
			// They fill the prepare-fetch, fetch, decode, register-read, execute and memory text
			// boxes.
			textBox_prpareFetchAddress.Text = string.Format("{0:X4}", m_emulator.ucore.s1_next.address);
			textBox_fetchData.Text = string.Format("{0:X4}", m_emulator.ucore.s2_next.data_in);

			textBox_decodeOpcode.Text = m_emulator.ucore.s3_next.decode_opcode.ToString();
			textBox_decodeRegA.Text = string.Format("{0}", m_emulator.ucore.s3_next.decode_ra);
			textBox_decodeRegB.Text = string.Format("{0}", m_emulator.ucore.s3_next.decode_rb);
			textBox_decodeRegC.Text = string.Format("{0}", m_emulator.ucore.s3_next.decode_rc);
			textBox_decodeRegCWe.Text = m_emulator.ucore.s3_next.decode_rc_we ? "1" : "0";
			textBox_decodeImmUse.Text = m_emulator.ucore.s3_next.decode_imm_a ? "1" : "0";
			textBox_decodeImm.Text = string.Format("{0:X4}", m_emulator.ucore.s3_next.decode_imm);

			textBox_rrOpcode.Text = m_emulator.ucore.s4_next.opcode.ToString();
			textBox_rrRA.Text = string.Format("{0:X4}", m_emulator.ucore.s4_next.reg_data_a);
			textBox_rrRB.Text = string.Format("{0:X4}", m_emulator.ucore.s4_next.reg_data_b);
			textBox_rrRIC.Text = string.Format("{0}", m_emulator.ucore.s4_next.reg_rc);
			textBox_rrRCWE.Text = m_emulator.ucore.s4_next.reg_rc_we ? "1" : "0";
			textBox_rrMemQ.Text = string.Format("{0:X4}", m_emulator.ucore.s4_next.mem_q);
			textBox_RRIRQ.Text = m_emulator.ucore.s4_next.irq ? "1" : "0";

			textBox_executeOpcode.Text = m_emulator.ucore.s5_next.opcode.ToString();
			textBox_executePc.Text = string.Format("{0:X4}", m_emulator.ucore.s5_next.pc);

			textBox_executeRegDataC.Text = string.Format("{0:X4}", m_emulator.ucore.s5_next.alu_data_c);
			textBox_executeRegCWe.Text = m_emulator.ucore.s5_next.alu_rc_we ? "1" : "0";
			textBox_executeRegC.Text = string.Format("{0}", m_emulator.ucore.s5_next.alu_rc);

			textBox_executeMAddress.Text = string.Format("{0:X4}", m_emulator.ucore.s5_next.mem_address);
			textBox_executeMData.Text = string.Format("{0:X4}", m_emulator.ucore.s5_next.mem_data);
			textBox_executeMemWe.Text = m_emulator.ucore.s5_next.mem_we ? "1" : "0";
			textBox_memPrepareLoad.Text = string.Format("{0:X4}", m_emulator.ucore.m1_next.address);
			textBox_memReadData.Text = string.Format("{0:X4}", m_emulator.ucore.m2_next);
		}

		/// <summary>
		/// When the caller is not on the control's UI thread, Invoke blocks until the UI thread has
		/// run the delegate. Otherwise DynamicInvoke runs it at once. No arguments are passed, so
		/// the delegate must take none.
		/// </summary>
		private void InvokeIfRequired(Control target, Delegate methodToInvoke) {
			if (target.InvokeRequired) {
				target.Invoke(methodToInvoke);
			} else {
				methodToInvoke.DynamicInvoke();
			}
		}

		/// <summary>
		/// Hex digits 0 to 9, a to f and A to F pass through, and so does backspace (8). Every
		/// other key except carriage return (13) is swallowed by setting Handled.
		/// </summary>
		private void maskedTextBox_KeyPress(object sender, KeyPressEventArgs e) {
			char key = e.KeyChar;
			if ((key >= '0' && key <= '9') || (key >= 'a' && key <= 'f') || (key >= 'A' && key <= 'F')) {
			} else if (key == 8) { //bs

			} else if (key == 13) { //cr - dont pass
				return;
			} else {
				//invalid char, dont pass
				e.Handled = true;
			}
		}

		/// <summary>
		/// Closing only hides the window and cancels the close, so the same form instance and its
		/// emulator links stay alive and can be shown again.
		/// </summary>
		private void ucore_form_FormClosing(object sender, FormClosingEventArgs e) {
			Hide();
			e.Cancel = true;
		}

		/// <summary>
		/// This handler and the three below catch every exception and print only its message, so a
		/// failing emulator call does not end the UI event loop.
		/// </summary>
		private void toolStripButton_internal_reset_Click(object sender, EventArgs e) {
			try {
				m_emulator.reset();
			} catch (Exception ex) {
				m_emulator.print(ex.Message);
			}
		}

		private void toolStripButton_internal_run_Click(object sender, EventArgs e) {
			try {
				m_emulator.start(false);
			} catch (Exception ex) {
				m_emulator.print(ex.Message);
			}
		}

		private void toolStripButton_internal_step_Click(object sender, EventArgs e) {
			try {
				m_emulator.step();
			} catch (Exception ex) {
				m_emulator.print(ex.Message);
			}
		}

		private void toolStripButton_internal_stop_Click(object sender, EventArgs e) {
			try {
				m_emulator.stop();
			} catch (Exception ex) {
				m_emulator.print(ex.Message);
			}
		}

		/// <summary>
		/// Refreshes the memory view on the UI thread. Any exception it throws is discarded.
		/// </summary>
		private void comboBoxMemoryType_SelectedIndexChanged(object sender, EventArgs e) {
			InvokeIfRequired(this, (MethodInvoker)(() => {
				try {
					memoryViewUpdate();
				} catch (Exception) {
				}
			}));
		}

		private void pictureBoxDACLeft_Paint(object sender, PaintEventArgs e) {
			drawDacWave(e.Graphics, pictureBoxDACLeft.Width, pictureBoxDACLeft.Height, 0);
		}

		private void pictureBoxDacRight_Paint(object sender, PaintEventArgs e) {
			drawDacWave(e.Graphics, pictureBoxDACRight.Width, pictureBoxDACRight.Height, 1);
		}

		/// <summary>
		/// Picks one sample per pixel column. outFactor maps column x to a buffer index: 4096
		/// samples across 512 pixels reads every eighth sample. A span of 0x1000000 fills the whole
		/// height around the middle line, so +0x800000 reaches the top edge (height/2 −
		/// 0x800000·height/0x1000000 = 0) and positive values go upward. DrawLines needs at least
		/// two points, so the width must be two or more.
		/// </summary>
		private void drawDacWave(Graphics g, int width, int height, int channel) {
			var audioCtrl = m_emulator.ucore.bus.ctrlMemory.audio;
			var audio = audioCtrl.audioOut;
			int audioOutLength = audioCtrl.audioOutLength;
			double outFactor = ((double)audioOutLength) / width;
			double uiFactor = height / (double)0x1000000;
			Point[] points = new Point[width];
			for (int x = 0; x < width; x++) {
				int da = audio[channel, (int)(x * outFactor)];
				double ypos = (height / 2.0) - da * uiFactor;
				points[x] = new Point(x, (int)ypos);
			}
			using (Pen pen = new Pen(Color.Yellow))
				g.DrawLines(pen, points);
		}

		/// <summary>
		/// Passes the control's value straight to audioMask as an int.
		/// </summary>
		private void numericUpDown_DacOutputSampleDepth_ValueChanged(object sender, EventArgs e) {
			m_emulator.ucore.bus.ctrlMemory.audio.audioMask = (int)numericUpDown_DacOutputSampleDepth.Value;
		}

		private void buttonClearDacFifo_Click(object sender, EventArgs e) {
			m_emulator.ucore.bus.ctrlMemory.audio.clearDacFifo();
		}

		/// <summary>
		/// Builds a text dump of every grid row, one line per row. Each cell value is followed by
		/// "; ", and the cell at index 2 is skipped. The dump goes to print.
		/// </summary>
		private void dataGridViewUcoreAsm_DoubleClick(object sender, EventArgs e) {
			StringBuilder sb = new StringBuilder();
			int i, iMax;
			for (i = 0, iMax = dataGridViewUcoreAsm.Rows.Count; i < iMax; i++) {
				DataGridViewRow row = dataGridViewUcoreAsm.Rows[i];
				int j, jMax;
				for (j = 0, jMax = row.Cells.Count; j < jMax; j++) {
					if (j == 2)
						continue;
					sb.Append(row.Cells[j].Value + "; ");
				}
				sb.Append("\n");
			}
			print(sb.ToString());
		}

		/// <summary>
		/// print and dprint meet IPrint by passing the text on to m_iprint.
		/// </summary>
		public void print(String txt) {
			m_iprint.print(txt);
		}

		public void dprint(String txt) {
			m_iprint.dprint(txt);
		}

		/// <summary>
		/// Opcode analysis sets bit value 1 and branch analysis bit value 2, so both together give
		/// 3. The first assignment overwrites the field, so flags from an earlier call are cleared.
		/// </summary>
		private void enableUcoreAnalyse(bool opcode, bool branch) {
			m_emulator.ucore.enableStatistic = opcode ? 1 : 0;
			m_emulator.ucore.enableStatistic |= branch ? 2 : 0;
		}

		private void checkBoxEnableUcoreAnalyse_CheckedChanged(object sender, EventArgs e) {
			enableUcoreAnalyse(checkBoxEnableUcoreOpcodeAnalyse.Checked, checkBoxEnableUcoreBranchAnalyse.Checked);
		}

		/// <summary>
		/// Any change to the offset triggers a full update so the views use the new value.
		/// </summary>
		private void numericUpDownMV64kOffset_ValueChanged(object sender, EventArgs e) {
			update();
		}

		/// <summary>
		/// Clears the collected statistics on the UI thread, so the clear cannot overlap a
		/// statistics view update that also runs there.
		/// </summary>
		private void buttonClearStats_Click(object sender, EventArgs e) {
			InvokeIfRequired(this, (MethodInvoker)(() => {
				m_emulator.ucore.analystic.clear();
			}));
		}

		/// <summary>
		/// The components container is disposed only on an explicit dispose, not on the finalizer
		/// path where disposing is false.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
