/*
 * Carries control words from a producer to per-core FIFOs and holds one reset level shared by
 * every hcore. push routes a word by hcore_sel: 0xFF sets the reset level from bit 0 of data, and
 * any other value goes into that core's queue, which is created on first use. Cores poll hasData
 * and take words in push order with getData. The Synchronized methods lock the instance, while
 * isHCoresReset reads the flag without that lock.
 */
using System;
using System.Collections.Generic;
using ucore_emulator.core.components.stages;
using xcore_tools;

namespace ucore_emulator.core.components
{

    /// <summary>
    /// One control write: the target core number, a register address and a data word.
    /// </summary>
    public class ctrl_struct
    {
        public uint hcore_sel;
        public ushort address;
        public ushort data;

        public ctrl_struct(uint ihcore_sel, ushort iaddress, ushort idata)
        {
            hcore_sel = ihcore_sel;
            address = iaddress;
            data = idata;
        }
    }

    // HCore Control Implementation
    public class hcore_ctrl : IStage
    {
        // local variables
        private Dictionary<uint, Queue<ctrl_struct>> m_hcore_ctrl_fifo;

        // registers
        private bool m_hcores_reset = true;

        // ------------------------------------------------------------------------
        // constructor
        // ------------------------------------------------------------------------
        public hcore_ctrl()
        {
            m_hcore_ctrl_fifo = new Dictionary<uint, Queue<ctrl_struct>>();
        }

        // push a new control value
        // the ucore thread pushes while the hcore threads read
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void push(ctrl_struct ctrl)
        {
            // Example: hcore_sel 0xFF with data 0x0001 holds all cores in reset, and data 0x0000
            // releases them. The word itself is not queued.
            if (ctrl.hcore_sel == 0xFF)
            {
                m_hcores_reset = (ctrl.data & 0x01) != 0;
            }
            else
            {

                if (!m_hcore_ctrl_fifo.ContainsKey(ctrl.hcore_sel))
                {
                    
                    // create new queue
                    m_hcore_ctrl_fifo[ctrl.hcore_sel] = new Queue<ctrl_struct>();
                }
                m_hcore_ctrl_fifo[ctrl.hcore_sel].Enqueue(ctrl);
            }
        }

        // has data
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public bool hasData(uint hcoreNum)
        {
            if (!m_hcore_ctrl_fifo.ContainsKey(hcoreNum))
            {
                return false;
            }

            if (m_hcore_ctrl_fifo[hcoreNum].Count == 0)
            {
                return false;
            }

            return true;
        }

        // get data
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public ctrl_struct getData(uint hcoreNum)
        {
            // hasData runs under the lock this thread already holds, so no push can run between
            // the check and the dequeue.
            if (hasData(hcoreNum))
            {
                return m_hcore_ctrl_fifo[hcoreNum].Dequeue();
            }
            else
            {
                // Callers check hasData first; an empty or never-used queue throws.
                throw new Exception ("hcore_ctrl::getData(...) has no Data");
            }
        }

        public bool isHCoresReset()
        {
            return m_hcores_reset;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void reset()
        {
            // Returns to held reset and drops every queue along with its pending words.
            m_hcores_reset = true;
            m_hcore_ctrl_fifo.Clear();
        }
    }
}
