/*
 * Times intervals from raw Stopwatch timestamps: start and stop record ticks, and elapsed divides
 * stop minus start by the tick frequency cached at construction to give seconds.
 */
using System.Diagnostics;

namespace ucore_emulator.common
{
    public class hiresCounter
    {
        private long m_startTime;
        private long m_stopTime;
        private long m_freq;

        public hiresCounter()
        {
            m_startTime = 0;
            m_stopTime = 0;
            m_freq = Stopwatch.Frequency;
        }

        public void start()
        {
            m_startTime = current();
        }

        public void stop()
        {
            m_stopTime = current();
        }

        /// <summary>
        /// Before stop is first called, this uses zero as the stop time, giving a negative result.
        /// </summary>
        public double elapsed()
        {
            return calculate(m_stopTime, m_startTime);
        }

        public double calculate(long s1, long s2)
        {
            return (s1 - s2) / (double)frequency();
        }


        public long current()
        {
            return Stopwatch.GetTimestamp();
        }

        public long frequency()
        {
            return m_freq;
        }
    }
}
