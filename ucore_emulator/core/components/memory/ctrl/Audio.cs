/*
 * Models a DAC FIFO that the emulated program fills and the clock drains at a fixed rate. step
 * runs once per emulated clock and pops one packed entry every period. It decodes signed 24-bit
 * left and right samples and lets a command byte switch output on or off. While output is enabled,
 * samples go to a circular buffer for display and optionally to AudioRAWOut. AudioRAWOut queues
 * them in SampleWaveProvider32, which NAudio's WaveOut reads on its playback thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using xcore_tools.Common;
using System.Windows.Forms;
using NAudio.Wave;
using xcore_tools;

namespace ucore_emulator.core.components.memory.ctrl
{
    public class Audio : bitExtraction, IPrint, IClocked
    {
        private const int mc_audioOutMaskMax = 65535;

        private xcore_tools.IPrint m_iprint;
        private Boolean m_dacFifoIrq;
        /// <summary>
        /// step resets the count when it equals this value, so one entry is popped every 1110
        /// steps.
        /// </summary>
        private UInt64 m_cycleTrigger = 1109; // with 27MHz, this leads to about 24.4kHz
        private UInt64 m_cycleCount;
        private Queue<UInt64> m_dacFifo = new Queue<ulong>();
        /// <summary>
        /// Always a power of two minus one, used to wrap m_audioOutCount; 0x7f gives a 128-sample
        /// window.
        /// </summary>
        private Int32 m_audioOutMask = 0x7f;
        private Int32 m_audioOutCount;
        /// <summary>
        /// Sized for the largest mask, so any window the audioMask setter allows fits.
        /// </summary>
        private Int32 [,] m_audioOut = new Int32[2, mc_audioOutMaskMax + 1];
        /// <summary>
        /// Used both as the output wave rate and as the playback queue threshold in
        /// SampleWaveProvider32.
        /// </summary>
        private Int32 m_sampleFrequency = 2000;
        private int m_fifoMaxUsedW;
        private int m_fifoMinUsedW;

        public Int32 sampleFrequency
        {
            get { return m_sampleFrequency; }
        }
        





        private hiresCounter m_hiresCounter;
        private double m_currentMaxFrequency;
        private Boolean m_dacEnabled;

        public Audio(IPrint iprint)
        {
            // Samples are not sent to the sound device until enableRealAudio is set, though the
            // constructor already opens and starts the device.
            enableRealAudio = false;

            m_iprint = iprint;
            m_currentMaxFrequency = 0;
            m_hiresCounter = new hiresCounter();
            m_hiresCounter.start();

            m_audioRaw = new AudioRAWOut(sampleFrequency);
            reset();
        }

        public Boolean enableRealAudio
        {
            get;
            set;
        }

        public Boolean dacFifoIrq
        {
            get { return m_dacFifoIrq; }
        }

        public double currentMaxFrequency
        {
            get { return m_currentMaxFrequency; }
        }

        public void clearDacFifo()
        {
            m_dacFifo.Clear();
            // The sentinels make the first step replace both watermarks with the real FIFO count.
            m_fifoMaxUsedW = -1;
            m_fifoMinUsedW = 99999999;
        }

        public int fifoMaxUsedW
        {
            get { return m_fifoMaxUsedW; }
        }

        public int fifoMinUsedW
        {
            get { return m_fifoMinUsedW; }
        }

        public int audioMask
        {
            // Window size as a bit count, e.g. mask 0x7f gives 7. The setter accepts only 3..16,
            // e.g. 10 gives mask 1023; other values are ignored.
            get { return (int)Math.Log(m_audioOutMask + 1, 2); }
            set { 
                if ((value <= 16) && (value > 2))
                    m_audioOutMask = (1 << value) - 1;
            }
        }

        public int[,] audioOut
        {
            get { return m_audioOut; }
        }

        public int audioOutLength
        {
            get { return m_audioOutMask + 1; }
        }

        public bool isDacEnabled
        {
            get { return m_dacEnabled; }
        }

        public int fifoUseCount
        {
            get { return m_dacFifo.Count; }
        }

        /// <summary>
        /// Stops and releases the output device opened by the constructor.
        /// </summary>
        public void cleanup()
        {
            m_audioRaw.cleanup();
        }

        public void reset()
        {
            m_dacFifoIrq = false;
            m_dacFifo.Clear();
            m_cycleCount = 0;
            m_dacEnabled = false;

            for (int i = 0; i <= mc_audioOutMaskMax; i++)
            {
                m_audioOut[0,i] = 0;
                m_audioOut[1,i] = 0;
            }

            m_fifoMaxUsedW = -1;
            m_fifoMinUsedW = 99999999;
        }

        public void step()
        {
            // check dac max/min waterlevel
            int dacFifoCount = m_dacFifo.Count;
            // High and low watermarks of FIFO fill, sampled on every step.
            m_fifoMaxUsedW = (dacFifoCount > m_fifoMaxUsedW) ? dacFifoCount : m_fifoMaxUsedW;
            m_fifoMinUsedW = (dacFifoCount < m_fifoMinUsedW) ? dacFifoCount : m_fifoMinUsedW;

            if (m_cycleCount == m_cycleTrigger)
            {
                m_cycleCount = 0;
                if (m_dacFifo.Count != 0)
                {
                    // stop timer
                    m_hiresCounter.stop();
                    // The reciprocal of the time hiresCounter reports between two consecutive
                    // pops.
                    m_currentMaxFrequency = 1/m_hiresCounter.elapsed();
                    m_hiresCounter.start();

                    // pop dac fifo and output to speaker
                    UInt64 fifoEntry = m_dacFifo.Dequeue();

                    // extract left (bits 63..40) and right (bits 39..16) data (max 23bit)
                    UInt32 leftData = (UInt32)extr(fifoEntry, 63, 40);
                    UInt32 rightData = (UInt32)extr(fifoEntry, 39, 16);
                    Int32 signedLeftData = exts(leftData, 23);
                    Int32 signedRightData =  exts(rightData, 23);

                    // disable audio when first bit is zero
                    UInt64 command = extr(fifoEntry, 15, 8);
                    // Only command 1 changes the enable state, taken from bit 0; other commands
                    // keep it.
                    if (command == 1)
                        m_dacEnabled = ((fifoEntry & 0x01) == 0x01);

                    // While disabled, entries are still popped, but their samples are dropped.
                    if (m_dacEnabled)
                    {
                        if (enableRealAudio)
                            m_audioRaw.pushLRData(signedLeftData, signedRightData);
                        m_audioOut[0, m_audioOutCount] = signedLeftData;
                        m_audioOut[1, m_audioOutCount] = signedRightData;
                        m_audioOutCount++;
                        m_audioOutCount &= m_audioOutMask;
                    }


                }
            }
            else
                m_cycleCount++;

            // Recomputed every step, so CtrlMemory sees interrupt bit 0x4 whenever fewer than 128
            // entries remain.
            m_dacFifoIrq = (m_dacFifo.Count < 128);
        }

        public void pushDacFifo(UInt64 data)
        {
            m_dacFifo.Enqueue(data);
        }

        private AudioRAWOut m_audioRaw;

        public void print(string txt)
        {
            if (m_iprint != null)
                m_iprint.print(txt);
        }

        public void dprint(string txt)
        {
            if (m_iprint != null)
                m_iprint.dprint(txt);
        }
    }

    /// <summary>
    /// Feeds interleaved stereo floats to NAudio; pushLRData and Read run on different threads, so
    /// both use _lock.
    /// </summary>
    public class SampleWaveProvider32 : WaveProvider32
    {

        private Object _lock = new Object();

        private Queue<float> m_rightQueue = new Queue<float>();
        private Queue<float> m_leftQueue = new Queue<float>();
        private Int32 m_sampleFrequency = 0;

        public SampleWaveProvider32(Int32 sampleFrequency)
        {
            m_sampleFrequency = sampleFrequency;
            m_masterVolume = 1.0f;
        }

        public void setMasterVolume(float masterVolume)
        {
            m_masterVolume = masterVolume;
        }

        public void pushLRData(float left, float right)
        {
            lock (_lock)
            {
                m_leftQueue.Enqueue(left);
                m_rightQueue.Enqueue(right);
            }
        }
        private float m_masterVolume;
        long m_bigCounter = 0;
        float right = 0;
        float left = 0;
        public override int Read(float[] buffer, int offset, int sampleCount)
        {
            for (int n = 0; n < sampleCount; n += 2)
            {
                right = left = 0;
                lock (_lock)
                {
                    // A sample is dequeued only while at least m_sampleFrequency entries are
                    // queued; otherwise silence is written. At 2000 samples per second, this keeps
                    // about one second of audio queued.
                    if (m_rightQueue.Count >= m_sampleFrequency)
                        right = m_rightQueue.Dequeue();
                    if (m_leftQueue.Count >= m_sampleFrequency)
                        left = m_leftQueue.Dequeue();
                }
                // Writes one frame per iteration into two consecutive slots.
                buffer[n + offset] = right * m_masterVolume;
                buffer[n + offset + 1] = left * m_masterVolume;
                m_bigCounter++;
            }
            // Always reports a full buffer, so playback never stops for lack of data.
            return sampleCount;
        }

    }

    public class AudioRAWOut
    {
        private SampleWaveProvider32 m_sampleWaveProvider;
        private NAudio.Wave.WaveOut waveOut;

        public AudioRAWOut(Int32 sampleFrequency)
        {
            initAudio(sampleFrequency);
        }

        public void setMasterVolume(float masterVolume)
        {
            m_sampleWaveProvider.setMasterVolume(masterVolume);
        }

        public void pushLRData(Int32 left, Int32 right)
        {
            float fLeft = left;
            float fRight = right;
            // Scales by 2^23, so a full-range 24-bit sample reaches ±1.0.
            fLeft /= 8388608;
            // E.g. 4194304 becomes 0.5.
            fRight /= 8388608;
            m_sampleWaveProvider.pushLRData(fLeft, fRight);
        }

        public void cleanup()
        {
            waveOut.Stop();
            waveOut.Dispose();
            waveOut = null;
        }

        private void initAudio(Int32 sampleFrequency)
        {
            
            m_sampleWaveProvider = new SampleWaveProvider32(sampleFrequency);
            // A stereo float format at the given sample rate.
            m_sampleWaveProvider.SetWaveFormat(sampleFrequency, 2); // 2 channels

            waveOut = new NAudio.Wave.WaveOut();

            waveOut.DesiredLatency = 300;// in milliseconds
            waveOut.Init(m_sampleWaveProvider);
            // Playback starts at once; Read supplies silence until enough samples are queued.
            waveOut.Play();
        }


    }

}
