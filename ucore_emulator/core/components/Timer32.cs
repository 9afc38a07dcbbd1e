/*
 * Counts a 32-bit value down by one per step and flags the step where it reaches zero. Setters
 * build the load value from two 16-bit halves and raise start or stop requests that step consumes.
 * step moves between waiting and running, loading the count on start and then either reloading it
 * or going back to waiting when it reaches zero.
 */
namespace ucore_emulator.core.components
{
    public class Timer32 : IClocked
    {
        public enum timer_state_t
        {
            STIMER_WAIT,
            STIMER_RUN,
        }
        uint m_loadValue;
        uint m_count;
        uint m_last_count;
        bool m_start;
        bool m_stop;
        bool m_autoReload;
        /// <summary>
        /// True only for the single step in which the count reached zero; step clears it first
        /// thing.
        /// </summary>
        bool m_timerHit; 
        timer_state_t m_timer_state;

        public bool timerHit
        {
            get { return m_timerHit; }
        }

        public Timer32()
        {
            reset();
        }

        public uint loadValue
        {
            get { return m_loadValue; }
        }
        public uint count
        {
            get { return m_count; }
        }
        public uint last_count
        {
            get { return m_last_count; }
        }
        public bool start
        {
            get { return m_start; }
        }
        public bool stop
        {
            get { return m_stop; }
        }
        public bool autoReload
        {
            get { return m_autoReload; }
        }
        public timer_state_t timerState
        {
            get { return m_timer_state; }
        }

        /// <summary>
        /// Replaces only the low 16 bits of the load value; for example high 0x0001 and low 0x2345
        /// give 0x00012345. A running count picks up the new value only at its next start or
        /// reload.
        /// </summary>
        public void setLowCount(ushort din)
        {
            m_loadValue = m_loadValue & 0xFFFF0000;
            m_loadValue = m_loadValue | din;
        }
        public void setHighCount(ushort din)
        {
            m_loadValue = m_loadValue & 0x0000FFFF;
            m_loadValue = m_loadValue | ((uint)(din)<<16);
        }
        public void setTimerStart(bool din)
        {
            m_start = din;
        }
        public void setTimerStop(bool din)
        {
            m_stop = din;
        }
        public void setTimerAutoReload(bool din)
        {
            m_autoReload = din;
        }

        public void reset()
        {
            m_loadValue = 0;
            m_start = false;
            m_stop = false;
            m_autoReload = false;
            m_timer_state = timer_state_t.STIMER_WAIT;
            m_count = 0;
            m_timerHit = false;
            m_last_count = 0;
        }

        public void step()
        {
            // m_last_count keeps the count from before this step, so callers can compare the old
            // and new values.
            m_timerHit = false;
            m_last_count = m_count;
            switch (m_timer_state)
            {
                case timer_state_t.STIMER_WAIT :
                    if (m_start)
                    {
                        m_count = m_loadValue;
                        m_timer_state = timer_state_t.STIMER_RUN;
                    }
                    else
                    {
                        m_timer_state = timer_state_t.STIMER_WAIT;
                    }
                    break;
                case timer_state_t.STIMER_RUN :
                    // The decrement happens before the stop check, so a stopped timer still loses
                    // one count, and stop wins over a hit in the same step. With load 3, start
                    // gives count 3, and three running steps give 2, 1, then 0 with the hit.
                    m_count--;
                    if (m_stop)
                    {
                        m_timer_state = timer_state_t.STIMER_WAIT;
                    }
                    else
                    {
                        if (m_count == 0)
                        {
                            m_timerHit = true;
                            if (m_autoReload)
                            {
                                m_count = m_loadValue;
                            }
                            else
                            {
                                m_timer_state = timer_state_t.STIMER_WAIT;
                            }
                        }
                    }                        
                    break;
            }
            // Start and stop are one-shot requests: a start seen while running, or a stop seen
            // while waiting, is dropped here.
            m_start = false;
            m_stop = false;
        }
    }
}
