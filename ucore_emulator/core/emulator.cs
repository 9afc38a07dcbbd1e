/*
 * Builds the emulated machine and runs it on worker threads: one ucore with its bus, an external
 * bus that the video component and every hcore also use, and a set of hcores. start, step and stop
 * all go through threadAction. It starts a fresh thread when the slot's thread is unstarted or
 * stopped. It also sets the shared run count, 1 for a step and -1 for a run, and clears the shared
 * stop flag. Each main loop ends when that flag is raised or its own counter equals the run count,
 * and -1 is never reached. A timer refreshes the ucore debug form, faster while the ucore thread
 * runs.
 */
using System;
using System.Threading;
using ucore_emulator.core.components;
using ucore_emulator.core.components.memory;
using ucore_emulator.core.components.extMemory;
using ucore_emulator.core.components.memory.ctrl;
using ucore_emulator.core.components.video;
using ucore_emulator.common;

namespace ucore_emulator.core
{
    /// <summary>
    /// Inclusive range of hcore indices that one hcore thread steps: single-thread mode passes 0 to
    /// count-1, per-core mode passes i to i.
    /// </summary>
    class HCoreThreadParameter
    {
        public HCoreThreadParameter(uint istart, uint istop)
        {
            this.start = istart;
            this.stop = istop;
        }
        public uint start { get; set; }
        public uint stop { get; set; }
    }

    #region emulator
    public class emulator : xcore_tools.IPrint
    {
        /// <summary>
        /// Refresh periods of the debug form timer in milliseconds: the first while the ucore
        /// thread runs, the second otherwise.
        /// </summary>
        private const uint m_runDebugGUIRate = 250;
        private const uint m_defaultDebugGUIRate = 2000;

        public hcore_ctrl hcore_ctrl
        {
            get
            {
                return m_hcore_ctrl;
            }
        }
        #region hcoreCount
        uint m_hcoreCount = 2;
        public uint hcoreCount
        {
            get
            {
                return m_hcoreCount;
            }
            // Changing the count stops all threads and rebuilds every hcore from scratch, so their
            // state is lost; the new hcores are handed to the ucore bus, but no thread is
            // restarted.
            set
            {
                print("stop Emulator ... WAIT ...\n");
                try
                {
                    this.stop();
                }
                catch (Exception e)
                {
                    print(e.Message);
                }
                // stop has raised the flag even when it threw, so the hcore threads end; they are
                // joined before the hcore array and thread slots are replaced under them.
                System.Threading.Thread.Sleep(1000);
                foreach (Thread t in this.m_hcoreThreads)
                {
                    if (t != null && t.IsAlive) t.Join();
                }
                print("make " + value +" HCores\n");
                m_hcoreCount = value;
                this.initHCores();             
            }
        }
        #endregion hcoreCount

        #region getters
        /// <summary>
        /// pos must be below hcoreCount; otherwise the array index throws.
        /// </summary>
        public hcore getHCore(uint pos)
        {
            return m_hcores[pos];
        }

        public ext_bus getExtBus()
        {
            return m_ext_bus;
        }
        #endregion getters

        #region fields
        BoardCtrl m_boardCtrl;
        xcore_tools.IPrint m_iprint;
        Thread m_ucoreThread;
        Thread m_videoThread;
        Thread[] m_hcoreThreads;
        hcore_ctrl m_hcore_ctrl;
        hcore_thread_ctrl m_hcore_thread_ctrl;
        /// <summary>
        /// Steps each main loop may take before it ends; all loops read this one field, and
        /// threadAction sets it to 1 for a step or -1 for a run.
        /// </summary>
        long m_runCount;
        /// <summary>
        /// Read by every main loop at the top of each iteration; raising it ends all of them after
        /// their current iteration.
        /// </summary>
        bool m_stop;
        /// <summary>
        /// Consumed by the next ucore loop iteration, which resets the ucore and both buses before
        /// stepping and then clears it.
        /// </summary>
        bool m_reset;
        /// <summary>
        /// When set, the next hcore stepped by any hcore loop is reset and the flag is cleared at
        /// once, so only that one hcore is reset.
        /// </summary>
        bool m_hcoreReset;
        ulong m_clkCount;
        /// <summary>
        /// Incremented with Interlocked because several hcore threads may add to it at once; it
        /// counts every single hcore step, so one pass over 2 hcores adds 2.
        /// </summary>
        long m_clkCountHcore;
        ucore m_ucore;
        hcore[] m_hcores;
        ext_bus m_ext_bus;
        ucore_bus m_ucoreBus;
        ucore_form m_ucore_form;
        System.Threading.Timer m_ucoreFormUpdateTimer;
        VideoComponent m_videoComponent;
        #endregion fields

        #region constructor
        /// <summary>
        /// Chooses between one thread that steps all hcores and one thread per hcore; start, step
        /// and stop each read it to pick the thread slots they act on.
        /// </summary>
        public bool m_hcoreSingleThread = true;
        /// <summary>
        /// The order matters: the ucore bus is built before the ucore that uses it, and the shared
        /// hcore control objects exist before initHCores hands them to every hcore.
        /// </summary>
        public emulator(xcore_tools.IPrint iprint, IVideoEvent videoEvent, ScanCodeTranslator iScanCodeTranslator)
        {
            this.m_iprint = iprint;
            this.m_runCount = 0;
            this.m_ext_bus = new ext_bus(iprint);            
            this.m_boardCtrl = new BoardCtrl(iScanCodeTranslator);
            this.m_videoComponent = new VideoComponent(videoEvent, this.m_ext_bus);            
            
            this.m_ucoreBus = new ucore_bus(
                this.m_boardCtrl,
                this.m_videoComponent,
                this.m_iprint,
                this);

            this.m_ucore = new ucore(
                this.m_ucoreBus,
                this.m_ext_bus,
                this.m_iprint);
            
            // The bus and the ucore refer to each other, so the bus is built first and is given
            // the ucore afterwards.
            this.m_ucoreBus.setUCore(this.m_ucore);

            this.m_ucore_form = new ucore_form(this, this);
            // Due time 0 makes the timer fire at once on a pool thread and then every 2000 ms; the
            // next line also refreshes the form once on the constructing thread.
            this.m_ucoreFormUpdateTimer = new System.Threading.Timer(this.ucoreFormUpdateCalback, null, 0, emulator.m_defaultDebugGUIRate);
            this.ucoreFormUpdateCalback(null);

            this.m_hcore_ctrl = new hcore_ctrl();
            this.m_hcore_thread_ctrl = new hcore_thread_ctrl(this);

            this.initHCores();
        }
        /// <summary>
        /// Each hcore gets its own index, the total count and the shared external bus and control
        /// objects; the thread slots are replaced by an empty array of the same length, so earlier
        /// hcore threads are no longer tracked here.
        /// </summary>
        void initHCores()
        {
            this.m_hcores = new hcore[m_hcoreCount];
            for (uint i = 0; i < m_hcoreCount; i++)
            {
                this.m_hcores[i] = new hcore(
                        this.m_ext_bus,
                        this.m_iprint,
                        i,
                        this.m_hcore_thread_ctrl,
                        m_hcoreCount,
                        m_hcore_ctrl);
             }
             this.m_ucoreBus.setHCores(this.m_hcores);
             m_hcoreThreads = new Thread[m_hcoreCount];
        }
        #endregion constructor

        #region kill
        /// <summary>
        /// The ucore, video and hcore threads are aborted, so none keeps the process alive, and
        /// the sound device is released.
        /// </summary>
        public void kill()
        {
            foreach (Thread t in this.m_hcoreThreads)
            {
                if (t != null) t.Abort();
            }
            if (this.m_ucoreThread != null)
            {
                this.m_ucoreThread.Abort();
            }
            if (this.m_videoThread != null)
            {
                this.m_videoThread.Abort();
            }
            this.m_ucoreThread = null;
            this.m_videoThread = null;
            this.m_ucoreBus.ctrlMemory.audio.cleanup();
        }
        public VideoComponent videoComponent
        {
            get
            {
                return this.m_videoComponent;
            }
        }
        #endregion kill

        /// <summary>
        /// Also called directly from the constructor and from step, besides the timer.
        /// </summary>
        void ucoreFormUpdateCalback(object o)
        {
            this.m_ucore_form.update();
        }

        /// <summary>
        /// The assembler's text for each ucore main memory address of the loaded program.
        /// </summary>
        public System.Collections.Generic.Dictionary<uint, string> listing { get; set; } = new System.Collections.Generic.Dictionary<uint, string>();

        internal void showUcoreForm()
        {
            this.m_ucore_form.Show();
        }

        #region getters and setters
        public BoardCtrl boardCtrl
        {
            get
            {
                return m_boardCtrl;
            }
            set
            {
                this.m_boardCtrl = value;
            }
        }
        #endregion getters and setters

        #region emulator control
        #region start
        /// <summary>
        /// The ucore, video and hcore threads are started in that order, and each threadAction call
        /// sets the run count to -1 and clears the stop flag. threadAction throws when the named
        /// thread is still running, so a throw leaves any thread started before it running.
        /// </summary>
        public void start(bool disableHCores)
        {
            print("emulator start\n");
            this.threadAction(
                ref this.m_ucoreThread,
                internalThreadModes.I_RUN,
                this.ucore1MainFunction,
                null);
            this.threadAction(
                ref this.m_videoThread,
                internalThreadModes.I_RUN,
                this.videoMainFunction,
                null);
            if (!disableHCores)
            {
                // The hcores are given to the bus again because an earlier start with
                // disableHCores may have set them to null.
                this.m_ucoreBus.setHCores(this.m_hcores);
                if (this.m_hcoreSingleThread)
                {
                    // One thread steps hcores 0 to count-1 in order, so each iteration of its loop
                    // advances every hcore by one step.
                    this.threadAction(
                       ref this.m_hcoreThreads[0],
                       internalThreadModes.I_RUN,
                       this.hcoreMainFunction,
                       new HCoreThreadParameter(0, (this.m_hcoreCount - 1))
                   );
                
                }
                else {
                    for (uint i = 0; i < m_hcoreCount; i++)
                    {
                        this.threadAction(
                            ref this.m_hcoreThreads[i],
                            internalThreadModes.I_RUN,
                            this.hcoreMainFunction,
                            new HCoreThreadParameter(i, i)
                        );
                    }
                }
            }
            else {
                // With the hcores disabled, the ucore bus is given no hcores and no hcore thread
                // is started.
                this.m_ucoreBus.setHCores(null);
            }
        }
        #endregion start
        #region stop
        /// <summary>
        /// The shared flag is raised first, so every running thread stops even when threadAction
        /// throws "core is not running" for a thread that has already ended; threadAction clears
        /// the flag before it starts a thread.
        /// </summary>
        public void stop()
        {
            print("emulator stop\n");
            this.m_stop = true;
            this.threadAction(
                ref this.m_ucoreThread,
                internalThreadModes.I_STOP,
                this.ucore1MainFunction,
                null);
            this.threadAction(
                ref this.m_videoThread,
                internalThreadModes.I_STOP,
                this.videoMainFunction,
                null);
            if (this.m_hcoreSingleThread)
            {
                this.threadAction(
                   ref this.m_hcoreThreads[0],
                   internalThreadModes.I_STOP,
                   this.hcoreMainFunction,
                   new HCoreThreadParameter(0, (this.m_hcoreCount - 1))
               );

            }
            else
            {
                for (uint i = 0; i < m_hcoreCount; i++)
                {
                    this.threadAction(
                        ref this.m_hcoreThreads[i],
                        internalThreadModes.I_STOP,
                        this.hcoreMainFunction,
                        new HCoreThreadParameter(i, i)
                    );
                }
            }
        }
        #endregion stop
        #region step
        /// <summary>
        /// Each thread runs one loop iteration because threadAction sets the run count to 1: the
        /// ucore advances one clock, the video thread renders one whole frame, and each hcore takes
        /// one step.
        /// </summary>
        public void step()
        {
            print("emulator step\n");
            this.threadAction(
                ref this.m_ucoreThread,
                internalThreadModes.I_STEP,
                this.ucore1MainFunction,
                null);
            this.threadAction(
                ref this.m_videoThread,
                internalThreadModes.I_STEP,
                this.videoMainFunction,
                null);
            if (this.m_hcoreSingleThread)
            {
                this.threadAction(
                   ref this.m_hcoreThreads[0],
                   internalThreadModes.I_STEP,
                   this.hcoreMainFunction,
                   new HCoreThreadParameter(0, (this.m_hcoreCount - 1))
               );
            }
            else {
                for (uint i = 0; i < m_hcoreCount; i++)
                {
                    this.threadAction(
                        ref this.m_hcoreThreads[i],
                        internalThreadModes.I_STEP,
                        this.hcoreMainFunction,
                        new HCoreThreadParameter(i, i)
                    );
                    // A one-step thread may already have ended, and an ended thread takes no
                    // priority.
                    try { this.m_hcoreThreads[i].Priority = System.Threading.ThreadPriority.BelowNormal; } catch (ThreadStateException) { }
                }
            }
            this.ucoreFormUpdateCalback(null);
        }
        #endregion step
        #region reset
        /// <summary>
        /// The reset work runs on the caller's thread. With m_reset set and the run count at 1,
        /// ucore1MainFunction resets the ucore and both buses and then performs one ucore step,
        /// which also adds one to the ucore clock count. The hcore controller and each hcore are
        /// then reset directly, which is why the hcore reset flag is cleared.
        /// </summary>
        public void reset()
        {
            // Refused while the ucore thread runs, which steps the same ucore and buses.
            if (this.m_ucoreThread != null && this.m_ucoreThread.IsAlive)
            {
                throw new Exception("run/step is currently in progress\n");
            }
            print("ucore reset\n");
            this.m_reset = true;
            this.m_hcoreReset = false;
            //set some variables
            this.m_stop = false;
            this.m_runCount = 1;

            this.ucore1MainFunction(null);
            this.m_hcore_ctrl.reset();
            foreach (hcore h in this.m_hcores)
            {
                h.reset();
            }
        }
        #endregion reset
        #endregion emulator control

        #region getters
        /// <summary>
        /// Incremented once per ucore loop iteration and never zeroed by this class, not even by
        /// reset.
        /// </summary>
        public ulong clkCountUCore
        {
            get
            {
                return this.m_clkCount;
            }
        }

        public ulong clkCountHCores
        {
            get
            {
                return (ulong)this.m_clkCountHcore;
            }
        }

        public ucore ucore
        {
            get
            {
                return this.m_ucore;
            }
        }
        #endregion getters

        #region main function
        /// <summary>
        /// Each iteration renders one frame. Any exception ends the loop, and its message is
        /// printed together with the video position instead of being rethrown.
        /// </summary>
        private void videoMainFunction(object unused)
        {
            string message = "";
            try
            {
                long count = 0;
                // The shared flag was cleared by threadAction before this thread started.
                while (!this.m_stop)
                {
                    if (count == this.m_runCount)
                    {
                        break;
                    }
                    count++;
                    this.m_videoComponent.renderFrame();
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            if (message.Length == 0)
            {
                message = string.Format("Video stop at V/H {0}/{1}\n", this.m_videoComponent.vcount, this.m_videoComponent.hcount);
            }
            else
            {
                message = string.Format("Video stop at V/H {0}/{1} at error '{2}'\n", this.m_videoComponent.vcount, this.m_videoComponent.hcount, message);
            }
            print(message);
        }

        /// <summary>
        /// Per iteration the ucore, its bus, the external bus and the video component step in that
        /// order, and then the clock count grows by one. A pending reset is applied before the step
        /// in the same iteration. Any exception ends the loop and is printed with the program
        /// counter as four hex digits. The timer is switched to the fast refresh rate for the whole
        /// run and restored afterwards.
        /// </summary>
        private void ucore1MainFunction(object unused)
        {
            this.m_ucoreFormUpdateTimer.Change(0, emulator.m_runDebugGUIRate);

            long count = 0;
            string message = "";
            try
            {
                while (!this.m_stop)
                {
                    if (count == this.m_runCount)
                    {
                        break;
                    }
                    count++;
                    if (this.m_reset)
                    {
                        this.m_ucore.reset();
                        this.m_ucoreBus.reset();
                        this.m_ext_bus.reset();
                        this.m_reset = false;
                    }
                    this.m_ucore.step();
                    this.m_ucoreBus.step();
                    this.m_ext_bus.step();
                    this.m_videoComponent.step();
                    this.m_clkCount++;
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            if (message.Length == 0)
            {
                message = string.Format("UCore stop (pc = ${0:X4})" + "\n", this.m_ucore.stage_execute.m_pc);
            }
            else
            {
                message = string.Format("UCore stop (pc = ${0:X4})" + " at error '{1}'\n", this.m_ucore.stage_execute.m_pc, message);
            }
            print(message);
            this.m_ucoreFormUpdateTimer.Change(0, emulator.m_defaultDebugGUIRate);
        }
        /// <summary>
        /// The run count limits passes over this thread's hcore range, not single hcore steps; in
        /// per-core mode each thread keeps its own pass counter. An exception from any hcore ends
        /// the whole pass loop, and the error is then reported once for every hcore in the range.
        /// </summary>
        private void hcoreMainFunction(object parameter)
        {
            var p = (HCoreThreadParameter)parameter;
            long count = 0;
            string message = "";
            try
            {
                while (!this.m_stop)
                {
                    if (count == this.m_runCount)
                    {
                        break;
                    }
                    count++;

                    for (uint i = p.start; i <= p.stop;i++ )
                    {
                        var h = m_hcores[i];
                        if (this.m_hcoreReset)
                        {
                            h.reset();
                            this.m_hcoreReset = false;
                        }
                        h.step();
                        Interlocked.Increment(ref this.m_clkCountHcore);
                    }
                }
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            if (message.Length == 0)
            {
                message = "";
                for (uint i = p.start; i <= p.stop; i++)
                {
                    var h = m_hcores[i];
                    // One line per hcore in the range, with its next-stage program counter as
                    // eight hex digits.
                    message += string.Format("HCores (" + i + ") stop at (pc = ${0:X8})" + "\n", h.s5_next.pc_out);
                }
            }
            else
            {
                var error = message;
                message = "";
                for (uint i = p.start; i <= p.stop; i++)
                {
                    var h = m_hcores[i];
                    message += string.Format("HCores (" + i + ") stop at (pc = ${0:X8}) at error '{1}'\n", h.s5_next.pc_out, error);
                }
            }
            print(message);
        }
        #endregion main function

        #region printFunctions
        public void print(string txt)
        {
            m_iprint.print(txt);
        }
        public void dprint(string txt)
        {
            m_iprint.dprint(txt);
        }
        #endregion printFunctions

        #region setRunCount
        /// <summary>
        /// The loops compare their counter with this value for equality only, so lowering it below
        /// a loop's current count while the loop runs means the loop no longer stops on the count;
        /// for example, a count of 5 never meets 3.
        /// </summary>
        public void setRunCount(long count)
        {
            this.m_runCount = count;
        }
        #endregion setRunCount

        #region threadAction
        /// <summary>
        /// Threads cannot be restarted, so whenever the slot's thread is unstarted or stopped, run
        /// and step always put a new thread in the slot. A running thread makes run and step throw,
        /// while stop only raises the flag and returns without waiting for the thread. Any other
        /// state, such as WaitSleepJoin while the thread is blocked, throws.
        /// </summary>
        void threadAction(
            ref Thread ethread,
            internalThreadModes mode,
            ParameterizedThreadStart threadMainFunction,
            object parameter
            )
        {
            // A null slot gets a thread only so that its state reads as Unstarted; it is replaced
            // by a new thread below.
            if (ethread == null)
            {
                ethread = new Thread(threadMainFunction);
            }
            if (ethread.ThreadState == System.Threading.ThreadState.Running)
            {
                switch (mode)
                {
                    case internalThreadModes.I_RUN:
                    case internalThreadModes.I_STEP:
                        throw new Exception("run/step is currently in progress\n");
                    case internalThreadModes.I_STOP:
                        // Only the flag is raised; the thread ends after its current iteration,
                        // possibly after stop has returned.
                        this.m_stop = true;
                        break;
                }
            }
            else if (ethread.ThreadState == System.Threading.ThreadState.Unstarted || ethread.ThreadState == System.Threading.ThreadState.Stopped)
            {
                ethread = new Thread(threadMainFunction);
                // Cleared here, before the thread starts, so a stop raised right after start is
                // not undone by the new thread.
                if (mode != internalThreadModes.I_STOP)
                {
                    this.m_stop = false;
                }
                switch (mode)
                {
                    case internalThreadModes.I_STEP:
                        this.setRunCount(1);
                        break;
                    case internalThreadModes.I_RUN:
                        this.setRunCount(-1);
                        break;
                    case internalThreadModes.I_STOP:
                        // The slot already holds the new, unstarted thread when this throws, and
                        // the stop flag keeps the value it had.
                        throw new Exception("core is not running\n");
                }
                ethread.Start(parameter);
            }
            else
            {
                throw new Exception("Unknown Thread mode (" + ethread.ThreadState + ")?!\n");
            }
        }
        #endregion threadAction

        #region internalThreadModes
        private enum internalThreadModes
        {
            I_RUN,
            I_STEP,
            I_STOP,
        }
        #endregion internalThreadModes
    }
    #endregion emulator
}
