/*
 * Collects run statistics for the core: a count per executed opcode, a count per program line, and
 * branch spacing figures (number of branches, summed delay, minimum, maximum and the cycle of the
 * last branch). The owning core updates them one call at a time during its step, and callers read
 * them back. One lock object guards both dictionaries and most scalar fields. clear() restarts the
 * dictionaries and the min/max/last branch values.
 */
using System;
using System.Collections.Generic;
using ucore_emulator.core;

namespace ucore_emulator.core.components.stages
{
    public class UCoreAnalaystic
    {
        public UCoreAnalaystic()
        {
            clear();
        }

        /// <summary>
        /// Adds one to the opcode's counter, creating it at 1 the first time it is seen. The whole
        /// read-modify-write sits under the lock, so it cannot interleave with the snapshot taken
        /// by safeOpcodeUsage.
        /// </summary>
        public void increasOpcodeUsage(opcode_t op)
        {
            lock (_usageLock)
            {
                if (m_opcodeUsage.ContainsKey(op))
                    m_opcodeUsage[op] = m_opcodeUsage[op] + 1;
                else
                    m_opcodeUsage[op] = 1;
            }
        }

        public KeyValuePair<opcode_t, long>[] safeOpcodeUsage
        {
            // Returns a snapshot array in ascending opcode order, taken from the sorted
            // dictionary, so the caller can enumerate it while counting goes on.
            get
            {
                lock (_usageLock)
                {
                    // Usage is lockt and copy all do array
                    var rtn = new KeyValuePair<opcode_t, long>[m_opcodeUsage.Count];
                    m_opcodeUsage.CopyTo(rtn, 0);
                    return rtn;
                }
            }
        }

        public void incrementLineUsage(uint line)
        {
            lock (_usageLock)
            {
                if (m_lineUsage.ContainsKey(line))
                    m_lineUsage[line] = m_lineUsage[line] + 1;
                else
                    m_lineUsage[line] = 1;
            }
        }

        /// <summary>
        /// A line that was never counted reports 0.
        /// </summary>
        public uint getLineUsage(uint line)
        {
            uint t = 0;
            lock (_usageLock)
                if (m_lineUsage.ContainsKey(line))
                    t = m_lineUsage[line];
            return t;
        }

        public void clear()
        {
            // branchCount and aprBranchDelay are left as they are. The minimum restarts at
            // ulong.MaxValue, so the first later sample replaces it through Math.Min.
            lock (_usageLock)
            {
                m_lastBranchCycle = 0;
                m_minBranchDelay = ulong.MaxValue;
                m_maxBranchDelay = 0;
                m_lineUsage.Clear();
                m_opcodeUsage.Clear();
            }
        }

        public ulong branchCount
        {
            get { return m_branchCount; }
            set { lock (_usageLock) m_branchCount = value; }
        }
        public ulong aprBranchDelay
        {
            get { return m_aprBranchDelay; }
            set { lock (_usageLock) m_aprBranchDelay = value; }
        }
        public ulong maxBranchDelay
        {
            get { lock (_usageLock) return m_maxBranchDelay; }
            set { lock (_usageLock) m_maxBranchDelay = value; }
        }
        public ulong minBranchDelay
        {
            get { lock (_usageLock) return m_minBranchDelay; }
            set { lock (_usageLock) m_minBranchDelay = value; }
        }
        public ulong lastBranchCycle
        {
            get { lock (_usageLock) return m_lastBranchCycle; }
            set { lock (_usageLock) m_lastBranchCycle = value; }
        }

        private object _usageLock = new object();
        private ulong m_lastBranchCycle;
        private ulong m_minBranchDelay = ulong.MaxValue;
        private ulong m_maxBranchDelay;

        private SortedDictionary<uint, uint> m_lineUsage = new SortedDictionary<uint, uint>();
        private SortedDictionary<opcode_t, long> m_opcodeUsage = new SortedDictionary<opcode_t, long>();
        private ulong m_aprBranchDelay;
        private ulong m_branchCount;
    }
}
