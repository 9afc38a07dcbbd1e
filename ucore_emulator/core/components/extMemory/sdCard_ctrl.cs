/*
 * Maps the SD card emulation onto 16-bit bus registers, decoding the address modulo 0x80 so the
 * register block repeats every 128 words. Software loads a 32-bit argument through offsets 0x02
 * and 0x03, then writes the command word at 0x00 to issue it. Status, CRC and argument words are
 * read back from offsets 0x00 to 0x09. Clock settings go to latches and reach SDClk only on a
 * command-word write with bit 11 set. With read burst enabled, step moves queued card bytes to the
 * external bus, one word per call.
 */
using System;
using xcore_tools;

namespace ucore_emulator.core.components.extMemory
{
    // ------------------------------------------------------------------------
    // implementation of sd card control unit
    // ------------------------------------------------------------------------
    public class sdCard_ctrl : IExtMemory, IClocked
    {
        // ------------------------------------------------------------------------
        // local 
        // ------------------------------------------------------------------------
        private Random m_random = new Random();

        // ------------------------------------------------------------------------
        // instances
        // ------------------------------------------------------------------------
        SDCard.SDCardEmulation m_sdCard;
        public SDCard.SDCardEmulation sdCard_emulation
        {
            get { return m_sdCard; }
        }

        
        SDCard.SDClk m_sdClk;
        public SDCard.SDClk sdClk
        {
            get { return m_sdClk; }
        }



        IPrint m_iprint;
        /// <summary>
        /// Set from bit 1 of offset 0x10; while true, step drains the card read queue to the bus.
        /// </summary>
        private bool    m_enableReadBurst;
        /// <summary>
        /// Word address on ext_bus for the next burst word. It advances by one per word written, so
        /// burstAddress shows the transfer's progress.
        /// </summary>
        private uint    m_readBurstAddress;
        private ext_bus m_ext_bus;

        /// <summary>
        /// Holds the value written at 0x19 and returns it unchanged on read; reset does not clear
        /// it.
        /// </summary>
        private UInt16 m_test_register;
        public uint burstAddress
        {
            get { return m_readBurstAddress; }
        }


        // ------------------------------------------------------------------------
        // constructor
        // ------------------------------------------------------------------------
        public sdCard_ctrl(IPrint iprint,ext_bus iext_bus)
        {
            m_iprint = iprint;
            m_ext_bus = iext_bus;
            m_sdCard = new SDCard.SDCardEmulation(m_iprint);
            m_sdClk = new SDCard.SDClk();
            // Runs after the card and clock exist, because reset resets both of them.
            reset();
        }


        // ------------------------------------------------------------------------
        // setClearMode
        // ------------------------------------------------------------------------
        public void setClearMode(clearMode_t mode)
        {

        }



        /// <summary>
        /// Command index from the last write to 0x00, kept even when bit 8 is clear.
        /// </summary>
        private UInt16 send_buffer_cmd;
        /// <summary>
        /// Built from offset 0x02 (upper 16 bits) and offset 0x03 (lower 16 bits). It persists
        /// across commands, so only the changed half needs rewriting.
        /// </summary>
        private UInt32 send_buffer_param;
        /// <summary>
        /// Nine-bit latched clock values that reach m_sdClk only when offset 0x00 is written with
        /// bit 11 set.
        /// </summary>
        ushort m_latch_prg_clk_msk;
        ushort m_latch_prg_clk_edge_cmp_down;
        ushort m_latch_prg_clk_edge_cmp_up;
        ushort m_latch_prg_clk_write_edge_cmp;
        ushort m_latch_prg_clk_read_edge_cmp;

        // ------------------------------------------------------------------------
        // write
        // ------------------------------------------------------------------------
        public void write(uint adr, UInt16 value)
        {
            // A write to any offset without a case, such as 0x01 or 0x04, is ignored.
            switch (adr % 0x80)
            {
                case 0x00:
                    {
                        // store tmp values
                        send_buffer_cmd = (UInt16)(value & 0x3f);


                        // Bit 8 issues the command with the buffered argument. Example: writing
                        // 0x0111 sends command 17, since bits 0 to 5 hold 0x11.
                        if((value & (1<<8))!= 0)
                        {
                            // do cmd
                            SDCard.SDCommand cmd = new SDCard.SDCommand(send_buffer_cmd, send_buffer_param, ((value & (1 << 10)) != 0));
                            // The card answers within this call, so the response and any read data
                            // are ready for the next register read.
                            m_sdCard.sendCmd(cmd);
                        }

                        // Bit 11 copies all five latched clock values at once. In the same write,
                        // any command is sent before the new clock values apply.
                        if ((value & (1 << 11)) != 0)
                        {
                            m_sdClk.prg_clk_msk            = m_latch_prg_clk_msk;
                            m_sdClk.prg_clk_edge_cmp_down  = m_latch_prg_clk_edge_cmp_down;
                            m_sdClk.prg_clk_edge_cmp_up    = m_latch_prg_clk_edge_cmp_up;
                            m_sdClk.prg_clk_write_edge_cmp = m_latch_prg_clk_write_edge_cmp;
                            m_sdClk.prg_clk_read_edge_cmp  = m_latch_prg_clk_read_edge_cmp;
                        }


                        break;
                    }

                // ---------------------------------------------------
                // high byte cmd argument
                // ---------------------------------------------------
                case 0x02:
                    {
                        // Example: writing 0x0002 here and 0x0400 at offset 0x03 gives the
                        // argument 0x00020400.
                        send_buffer_param = (send_buffer_param & 0x0000FFFF) | ((uint)value << 16);

                        break;
                    }

                // ---------------------------------------------------
                // low byte cmd argument
                // ---------------------------------------------------
                case 0x03:
                    {
                        send_buffer_param = (send_buffer_param & 0xFFFF0000) | ((uint)value);

                        break;
                    }

                // ---------------------------------------------------
                // sdClk module
                // ---------------------------------------------------
                case 0x08: { m_latch_prg_clk_msk            = (ushort)(value & 0x1ff);  break; }
                case 0x09: { m_latch_prg_clk_edge_cmp_down  = (ushort)(value & 0x1ff);  break; }
                case 0x0a: { m_latch_prg_clk_edge_cmp_up    = (ushort)(value & 0x1ff);  break; }
                case 0x0b: { m_latch_prg_clk_write_edge_cmp = (ushort)(value & 0x1ff);  break; }
                case 0x0c: { m_latch_prg_clk_read_edge_cmp  = (ushort)(value & 0x1ff);  break; }




                // ---------------------------------------------------
                // burst control
                // ---------------------------------------------------
                case 0x10:
                    {
                        // enable read burst
                        m_enableReadBurst = (value & 0x2) != 0;
                        // Each write to 0x10 sets the enable from bit 1 alone; the other bits are
                        // ignored.
                        break;
                    }

                case 0x12:
                    {
                        // set low burst adr
                        m_readBurstAddress = (m_readBurstAddress & 0xFFFF0000) | ((uint)value);
                        break;
                    }


                // Example: 0x1000 at offset 0x12 and 0x0001 at offset 0x13 give burst address
                // 0x00011000.
                case 0x13:
                    {
                        // set high burst adr
                        m_readBurstAddress = (m_readBurstAddress & 0x0000FFFF) | ((uint)value<<16);
                        break;
                    }

                case 0x19:
                    {
                        m_test_register = value;
                        break;
                    }

            }
        }


        // ------------------------------------------------------------------------
        // read
        // ------------------------------------------------------------------------
        public void read(uint adr, out UInt16 value)
        {
            switch (adr % 0x80)
            {

                // ---------------------------------------------------
                // read
                // ---------------------------------------------------
                case 0x00:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        // Reads 0x4 if the last command passed and 0x2 if it failed, with the
                        // command index in the upper byte. Example: a successful command 17 reads
                        // 0x1104.
                        value = (UInt16)(r.commandPass == true ? 0x4 : 0x2);
                        value |= (UInt16)(r.cmd << 8);
                        break;
                    }

                case 0x01:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        // Puts crc7expected in the upper byte and crc7 in the lower. Both come
                        // from one random draw, so the two halves always match.
                        value = (UInt16)((r.crc7expected << 8) | r.crc7);
                        break;
                    }



                // ---------------------------------------------------
                // get CMD arguments
                // ---------------------------------------------------
                case 0x02:
                    {
                        // Offsets 0x02 to 0x09 walk arg from index 7 down to 0. Two-word responses
                        // appear at 0x02 and 0x03. The eight-word responses to commands 2 and 9
                        // come out last array element first.
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        value = (UInt16)((r.arg[7]));
                        break;
                    }
                case 0x03:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        value = (UInt16)((r.arg[6]));
                        break;
                    }
                case 0x04:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        value = (UInt16)((r.arg[5]));
                        break;
                    }
                case 0x05:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        value = (UInt16)((r.arg[4]));
                        break;
                    }
                case 0x06:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        value = (UInt16)((r.arg[3]));
                        break;
                    }
                case 0x07:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        value = (UInt16)((r.arg[2]));
                        break;
                    }
                case 0x08:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        value = (UInt16)((r.arg[1]));
                        break;
                    }
                case 0x09:
                    {
                        SDCard.SDCommandResponse r = m_sdCard.receiveCmd;
                        value = (UInt16)((r.arg[0]));
                        break;
                    }



                case 0x10:
                    {
                        // Returns the constant 15 regardless of burst state.
                        value = 15;
                        break;
                    }
                case 0x15:
                case 0x16:
                case 0x17:
                case 0x18:
                    {
                        // All four offsets return the queued byte count divided by 4, rounded
                        // down; a freshly read 512-byte block reads 128.
                        value = (UInt16)(m_sdCard.dataInReadQueueDataCount()/4);
                        break;
                    }


              

                case 0x19:
                    {
                        value = m_test_register;
                        break;
                    }

                default:
                    {
                        // unmapped register
                        value = 0xBADA;
                        break;
                    }

            }
        }


        // ------------------------------------------------------------------------
        // 32 bit write
        // ------------------------------------------------------------------------
        public void write(uint adr, uint value)
        {
            // Only 16-bit access is supported; a 32-bit write or read throws.
            throw new Exception("sd card doent accept 32 bit io");
        }


        // ------------------------------------------------------------------------
        // 32 bit read
        // ------------------------------------------------------------------------
        public void read(uint adr, out uint value)
        {
            throw new Exception("sd card doent accept 32 bit io");
        }


        // ------------------------------------------------------------------------
        // reset
        // ------------------------------------------------------------------------
        public void reset()
        {
            // Clears burst state and resets the card and clock; the argument buffer, clock latches
            // and test register keep their values.
            m_enableReadBurst = false;
            m_readBurstAddress = 0;
            m_sdCard.reset();
            m_sdClk.reset();

        }

        // ------------------------------------------------------------------------
        // step
        // ------------------------------------------------------------------------
        public void step()
        {
            // Each step pops two bytes, the first as the high half. Example: bytes 0x12 then 0x34
            // write 0x1234 at the burst address, which then advances by one, so a 512-byte block
            // takes 256 steps.
            if (m_enableReadBurst)
            {
                byte d1, d2;


                // With only one byte queued, nothing moves until another byte arrives.
                if (m_sdCard.dataInReadQueueDataCount() >= 2)
                {
                    d1 = m_sdCard.getByteFromReadQueue();
                    d2 = m_sdCard.getByteFromReadQueue();
                    UInt16 data = (UInt16)((d1 << 8) | d2);

                    m_ext_bus.write(m_readBurstAddress, data);
                    m_readBurstAddress++;
                }

            }

            // The card is stepped on every call, after any burst transfer, whether or not burst is
            // enabled.
            m_sdCard.step();
        }

        public int size
        {
            get { return 0; }
        }
    }
}
