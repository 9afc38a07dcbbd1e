/*
 * Coordinates parallel thread starts across hardware cores. Each core reports whether it is idle.
 * A requesting core calls parallelRequest, which hands a start record to every idle core, and each
 * core later collects its own record with popResponse. All state sits in two maps keyed by core
 * id, guarded by one static lock, so idle updates, requests and pops from different threads do not
 * interleave.
 */
using System;
using System.Collections.Generic;
using ucore_emulator.core;
using ucore_emulator.core.stages_hcore;
using xcore_tools;
using ucore_emulator.core.components.stages;

namespace ucore_emulator.core.components
{
    public class hcore_thread_ctrl : IStage, IPrint
    {
        private IPrint m_iprint;
        /// <summary>
        /// Static, so every instance of the class locks on this same object.
        /// </summary>
        private static Object _lock = new Object();


        /// <summary>
        /// Maps core id to its idle flag; sorted, so idle cores are numbered in ascending id order.
        /// </summary>
        private SortedDictionary<uint, bool> m_idleCores;
        /// <summary>
        /// Pending start record per core id; a newer request overwrites a record that has not been
        /// collected yet.
        /// </summary>
        private SortedDictionary<uint, hcore_thread_response> m_response;

        public hcore_thread_ctrl(IPrint iprint)
        {
            m_iprint = iprint;

            m_idleCores = new SortedDictionary<uint, bool>();
            m_response = new SortedDictionary<uint, hcore_thread_response>();
        }

        public void setCoreIdle(uint coreId, bool idle)
        {
            lock (_lock)
            {
                m_idleCores[coreId] = idle;
            }
        }

        // returns number of cores started + 1
        public uint parallelRequest(hcore_thread_request req)
        {
            // Example: with cores 2 and 5 idle the result is 3. Core 2 gets current_core 1, core 5
            // gets 2, and both get max_cores 3. Cores are not marked busy here.
            uint returnValue = 1;
            lock (_lock)
            {
                // count how much cores are idle
                foreach (var i in m_idleCores)
                    if (i.Value == true) returnValue++;

                uint currentCoreNumber = 1;
                foreach (var i in m_idleCores)
                {
                    if (i.Value == true)
                    {
                        uint currentCoreId = i.Key;
                        hcore_thread_response resp = new hcore_thread_response();
                        resp.current_core = currentCoreNumber++;
                        resp.handover_address = req.handover_address;
                        resp.jump_address = req.jump_address;
                        resp.max_cores = returnValue;

                        m_response[currentCoreId] = resp;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Removes the record so that it is delivered only once. When none is pending, available is
        /// false and a default record is returned.
        /// </summary>
        public hcore_thread_response popResponse(uint coreId, out bool available)
        {
            hcore_thread_response retVal = new hcore_thread_response();
            available = false;

            lock (_lock)
            {
                if (m_response.ContainsKey(coreId))
                {
                    retVal = m_response[coreId];
                    m_response.Remove(coreId);
                    available = true;
                }
            }

            return retVal;
        }
            

        public void print(string txt)
        {
            m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            m_iprint.dprint(txt);
        }

        /// <summary>
        /// Clears only the idle flags; pending records in m_response are kept.
        /// </summary>
        public void reset()
        {
            lock (_lock)
            {
                m_idleCores.Clear();
            }
        }
        
        
    }
}
