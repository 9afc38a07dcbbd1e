/*
 * Emulates the card side of an SD interface. The controller passes each command to sendCmd, which
 * builds the response that receiveCmd returns. For a single-block read, sendCmd also queues 512
 * bytes from the image file given to setFile, and the controller then drains them through
 * dataInReadQueueDataCount and getByteFromReadQueue. A command 55 arms application mode so that
 * command 41 answers. The last response stays until a handled command replaces it, and queued
 * bytes stay until read or reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using xcore_tools;

namespace ucore_emulator.core.components.extMemory.SDCard
{
    // ------------------------------------------------------------------------
    // implementation of SD card
    // ------------------------------------------------------------------------
    public class SDCardEmulation : IClocked, IPrint
    {
        // ------------------------------------------------------------------------
        // local 
        // ------------------------------------------------------------------------
        private IPrint m_iprint;
        /// <summary>
        /// Set by command 55 and cleared only by an index the switch does not handle; commands 0,
        /// 2, 3, 9, 17 and 41 leave it as it is.
        /// </summary>
        private bool m_appMode;
        private string m_fileName = "";
        /// <summary>
        /// Each command 17 appends 512 more bytes without clearing the queue, so unread bytes of an
        /// earlier block come out first.
        /// </summary>
        Queue<byte> m_readQueue = new Queue<byte>();
        private bool m_isSDHC = true;
        private SDCommand m_lastSendCmd = new SDCommand(0, 0, false);
        private SDCommandResponse m_sdCmdResponse;

        public UInt32 currentReadBlock { get; set; }

        public SDCardEmulation(IPrint iprint)
        {
            m_iprint = iprint;

            isSDHC = true;
            m_sdCmdResponse = new SDCommandResponse(0, 0, 0);
        }


        public SDCommand lastSendCmd
        {
            get { return m_lastSendCmd; }
        }

        public bool isSDHC 
        {
            get { return m_isSDHC; }
            set { m_isSDHC = value; }
        }


        public int dataInReadQueueDataCount()
        {
            return m_readQueue.Count;
        }

        /// <summary>
        /// Returns 0 on an empty queue, so a caller cannot tell a zero data byte from no data
        /// without checking dataInReadQueueDataCount first.
        /// </summary>
        public byte getByteFromReadQueue()
        {
            if (m_readQueue.Count > 0)
            {
                return m_readQueue.Dequeue();
            }
            return 0;
        }


        public void setFile(string fileName)
        {
            m_fileName = fileName;
        }

        public void sendCmd(SDCommand c)
        {
            // Stored before the switch, so lastSendCmd shows every command, including ones that
            // leave the response unchanged.
            m_lastSendCmd = c;

            switch (c.cmd)
            {
                // CID 
                case 2:
                    {
                        ushort[] val = {0xC1D,0x123,0x4567,0x89AB,0xCDEF,0xEDCB,0xA987,0x6543};
                        m_sdCmdResponse = new SDCommandResponse(c.cmd, val);
                        break;
                    }

                // get rel address
                case 3:
                    {
                        m_sdCmdResponse = new SDCommandResponse(c.cmd, 0x05CA, 0x0000);
                        break;
                    }

                // send CSD
                case 9:
                    {
                        ushort[] val = {0xC5D,0x123,0x4567,0x89AB,0xCDEF,0xEDCB,0xA987,0x6543};
                        m_sdCmdResponse = new SDCommandResponse(c.cmd, val);
                        break;
                    }
               
                // read single block
                case 17:
                    {
                        
                        // The response is built before the file access so that the catch below can
                        // mark this response as failed.
                        m_sdCmdResponse = new SDCommandResponse(c.cmd, 0x0000, 0x0000);
                        this.currentReadBlock = c.param;

                        // which byte address?
                        long bytePosition = (long)c.param * (isSDHC ? 512 : 1);

                        byte[] buffer = new byte[512];
                        // If opening, seeking or reading throws, this block queues nothing and the
                        // catch clears commandPass.
                        try
                        {
                            using (FileStream sourceStream = File.Open(m_fileName, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                // Example: param 3 on an SDHC card seeks to byte 1536, and on a
                                // standard card param 1536 reaches the same place.
                                sourceStream.Seek(bytePosition, SeekOrigin.Begin);
                                // The buffer starts zeroed and all 512 entries are queued whatever
                                // count Read returns, so bytes beyond the end of the image come
                                // out as zeros with commandPass still true.
                                sourceStream.Read(buffer, 0, 512);

                                for (int i = 0; i < 512; i++)
                                {
                                    m_readQueue.Enqueue(buffer[i]);
                                }

                                sourceStream.Close();
                            }

                        }
                        catch(Exception)
                        {
                            // send read failed!
                            m_sdCmdResponse.commandPass = false;
                        }
                        break;
                    }

                // application command
                case 55:
                    {
                        
                        m_sdCmdResponse = new SDCommandResponse(c.cmd, 0x0000, 0x0000);
                        m_appMode = true;
                        break;
                    }

                // SD_APP_OP_COND
                case 41:
                    {
                        // only in app cmd mode
                        if(m_appMode)
                        {
                            // Example: an SDHC card answers 0xC000 and a standard card answers
                            // 0x8000. The value goes to arg[7], which the controller shows at
                            // offset 0x02.
                            UInt16 low = (1 << 15);
                            
                            // Card Capacity Status (CCS) (0 = Std Cap, 1 = High/Ext Cap)
                            if (isSDHC)
                            {
                                low |= (1 << 14);
                            }

                            m_sdCmdResponse = new SDCommandResponse(c.cmd, low, 0x0000);
                        }
                        // Without an earlier 55 the previous response stays. This case does not
                        // clear appMode, so one 55 serves several 41s.
                        break;
                    }
                // reset
                case 0:
                    {
                        // do nothing
                        break;
                    }

                default:
                    {
                        // dont care
                        m_appMode = false;
                        break;
                    }
            }
        }


        public SDCommandResponse receiveCmd
        {
            get { return m_sdCmdResponse; }

        }


        /// <summary>
        /// Clears only the data queue; the last response, appMode, isSDHC and the file name keep
        /// their values.
        /// </summary>
        public void reset()
        {
            m_readQueue.Clear();
        }



        public void step()
        {
            
        }

        public void print(string txt)
        {
            m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            m_iprint.dprint(txt);
        }
    }
}
