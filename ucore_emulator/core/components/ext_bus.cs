/*
 * Routes each 16- or 32-bit access by the top four address bits: 0xF goes to SRAM, 0xD to SDRAM,
 * 0xE to flash and 0xA to the SD card controller, and any other nibble throws. The full address,
 * tag included, is handed on; SRAM and SDRAM drop the tag by masking to their own size. The SD
 * controller is built with a reference back to this bus, so the bus both drives it and serves its
 * transfers. Reset reaches all four devices, while step reaches only the controller.
 */
using System;
using xcore_tools;

namespace ucore_emulator.core.components
{

    // ------------------------------------------------------------------------
    // implementation of the external bus
    // ------------------------------------------------------------------------
    public class ext_bus : extMemory.IExtMemory, IClocked
    {
        // ------------------------------------------------------------------------
        // local 
        // ------------------------------------------------------------------------
        IPrint m_iprint;

        // ------------------------------------------------------------------------
        // instances
        // ------------------------------------------------------------------------
        extMemory.SRAM m_sram;
        /// <summary>
        /// Callers can reach the SRAM directly through this property, skipping the tag check, which
        /// works because SRAM masks every address itself.
        /// </summary>
        public extMemory.SRAM sram
        {
            get { return m_sram; }
        }

         extMemory.SDRAM m_sdram;
        
        /// <summary>
        /// The hcore debug dump reads opcodes through this property; SDRAM masking makes a tagged
        /// pc and a plain word index land on the same word.
        /// </summary>
        public extMemory.SDRAM sdram
        {
            get { return m_sdram; }
        }

        extMemory.sdCard_ctrl m_sdCard;
        public extMemory.sdCard_ctrl sdCard
        {
            get { return m_sdCard; }
        }

        extMemory.Flash m_flash;
        public extMemory.Flash flash
        {
            get { return m_flash; }
        }

        // ------------------------------------------------------------------------
        // constructor
        // ------------------------------------------------------------------------
        public ext_bus(IPrint iprint)
        {
            m_iprint = iprint;
            m_sram = new extMemory.SRAM();
            // Width 26 gives 64M words and a mask of 0x3FFFFFF, so 0xD0000010 reaches SDRAM word
            // 0x10.
            m_sdram = new extMemory.SDRAM(26);
            m_flash = new extMemory.Flash(22);
            // The controller gets this bus so its read burst can write into any region by address.
            m_sdCard = new extMemory.sdCard_ctrl(iprint, this);
        }

        // ------------------------------------------------------------------------
        // write
        // ------------------------------------------------------------------------
        public void write(uint adr, UInt16 value)
        {
            
            // sram
            if (adr >> 28 == 0xF)
            {
                // SRAM masks with 0xFFFFF, so 0xF0100005 wraps around to word 5.
                m_sram.write(adr, value);
                return;
            }

            // sdram
            if (adr >> 28 == 0xD)
            {
                m_sdram.write(adr, value);
                return;
            }

            // flash
            if (adr >> 28 == 0xE)
            {
                m_flash.write(adr, value);
                return;
            }

            // The region tags are checked one at a time, and the first match returns, so each
            // access reaches exactly one device.
            if (adr >> 28 == 0xA)
            {
                m_sdCard.write(adr, value);
                return;
            }

            // Any other top nibble throws instead of being ignored.
            throw new Exception(String.Format("ext_bus: illegal write (16bit) access to ${0:X8}\n", adr));
        }

        // ------------------------------------------------------------------------
        // read
        // ------------------------------------------------------------------------
        public void read(uint adr, out UInt16 value)
        {
            // sram
            if (adr >> 28 == 0xF)
            {
                m_sram.read(adr, out value);
                return;
            }

            // sdram
            if (adr >> 28 == 0xD)
            {
                m_sdram.read(adr, out value);
                return;
            }

            // flash
            if (adr >> 28 == 0xE)
            {
                m_flash.read(adr, out value);
                return;
            }

            // sd card
            if (adr >> 28 == 0xA)
            {
                m_sdCard.read(adr, out value);
                return;
            }

            // The out value is never assigned on this path, so callers get the exception instead
            // of a value.
            throw new Exception(String.Format("ext_bus: illegal read (16bit) access from ${0:X8}\n", adr));
        }


        // ------------------------------------------------------------------------
        // 32 bit write
        // ------------------------------------------------------------------------
        public void write(uint adr, uint value)
        {
            // sram
            if (adr >> 28 == 0xF)
            {
                // The 32-bit path clears bit 0 first, so 0xF0000003 writes the high half to word 2
                // and the low half to word 3.
                m_sram.write(adr, value);
                return;
            }

            // sdram
            if (adr >> 28 == 0xD)
            {
                m_sdram.write(adr, value);
                return;
            }

            // flash
            if (adr >> 28 == 0xE)
            {
                m_flash.write(adr, value);
                return;
            }
            
            // sd card
            if (adr >> 28 == 0xA)
            {
                // This always throws, because the controller does not take 32-bit accesses.
                m_sdCard.write(adr, value);
                return;
            }
            throw new Exception(String.Format("ext_bus: illegal write (32bit) access to ${0:X8}\n", adr));
        }


        // ------------------------------------------------------------------------
        // 32 bit read
        // ------------------------------------------------------------------------
        public void read(uint adr, out uint value)
        {
            // sram
            if (adr >> 28 == 0xF)
            {
                m_sram.read(adr, out value);
                return;
            }

            // sdram
            if (adr >> 28 == 0xD)
            {
                m_sdram.read(adr, out value);
                return;
            }

            // flash
            if (adr >> 28 == 0xE)
            {
                m_flash.read(adr, out value);
                return;
            }

            // sd card
            if (adr >> 28 == 0xA)
            {
                // The 32-bit read is passed to the controller like every other region; the bus
                // adds no check of its own.
                m_sdCard.read(adr, out value);
                return;
            }

            throw new Exception(String.Format("ext_bus: illegal read (32bit) access from ${0:X8}\n", adr));
        }


        // ------------------------------------------------------------------------
        // reset
        // ------------------------------------------------------------------------
        public void reset()
        {
            // Each device reads its own clear mode on reset; this bus's setClearMode passes
            // nothing on.
            m_sdram.reset();
            // SDRAM reset fills all 64M words and SRAM all 1M, each using the clear mode that
            // device last had set.
            m_sram.reset();
            m_flash.reset();
            m_sdCard.reset();
        }


        // ------------------------------------------------------------------------
        // setClearMode
        // ------------------------------------------------------------------------
        public void setClearMode(extMemory.clearMode_t mode)
        {
        }

        public void step()
        {
            // Only the SD controller is clocked; the memories have no per-step work.
            m_sdCard.step();
        }


        public int size
        {
            // The bus has no storage of its own and returns 0, so callers that need a capacity
            // must ask sram or sdram.
            get { return 0; }
        }
    }
}
