/*
 * Computes memory addresses for stepping through a two-dimensional table with 16.16 fixed-point
 * coordinates, using three pipelined stages. Stage 0 holds the registers, takes the masked integer
 * parts of u and v and then advances them by du and dv; stage 1 scales y by the row width; stage 2
 * adds x and the start address. l2d.step drives all three once per call and latches each stage's
 * output into the next stage's input, so an address appears three enabled steps after its
 * coordinates were sampled.
 */
using xcore_tools;

namespace ucore_emulator.core.components.stages.execute_extensions
{
    public class l2d:IPrint
    {
        IPrint m_iprint;

        public l2d_s0 s0 = new l2d_s0();
        public l2d_s1 s1 = new l2d_s1();
        public l2d_s2 s2 = new l2d_s2();
        l2d_s0_out_s1_in s0_current = new l2d_s0_out_s1_in();
        l2d_s1_out_s2_in s1_current = new l2d_s1_out_s2_in();
        l2d_s2_out s2_current = new l2d_s2_out();

        l2d_s0_out_s1_in s0_next = new l2d_s0_out_s1_in();
        l2d_s1_out_s2_in s1_next = new l2d_s1_out_s2_in();
        l2d_s2_out s2_next = new l2d_s2_out();

        public l2d(IPrint iprint) {
            m_iprint = iprint;
        }

        /// <summary>
        /// Register access through setup happens on every call, even when en is false. Each stage
        /// reads the previous call's latched signals, and the returned address is read before
        /// latching, so coordinates sampled on enabled step n come out on step n+3. With en false
        /// nothing is recomputed and the latches recopy the same values, holding the pipeline.
        /// </summary>
        public uint step(bool inwe, int wsel, ushort indata, int rsel, out ushort outdata,bool en)
        {
            s0.setup(inwe, wsel, indata, rsel, out outdata);
            if (en)
            {
                s0.process(out s0_next);
                // Stages 1 and 2 read ixwidth and isadr live from stage 0, not through the
                // latches, so a change to them affects addresses already in flight.
                s1.process(s0, s0_current, out s1_next);
                s2.process(s0, s1_current, out s2_next);
            }
            uint addr = s2_current.dadr; //out
            s0_next.copy(ref s0_current);
            s1_next.copy(ref s1_current);
            s2_next.copy(ref s2_current);
            return addr;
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

    public class l2d_s0 : IStage
    {
        /// <summary>
        /// Register selectors for setup's wsel and rsel; _l and _h name the low and high 16 bits of
        /// a 32-bit register.
        /// </summary>
        public const int eld_u_l = 0;
        public const int eld_u_h = 1;
        public const int eld_du_l = 2;
        public const int eld_du_h = 3;
        public const int eld_v_l = 4;
        public const int eld_v_h = 5;
        public const int eld_dv_l = 6;
        public const int eld_dv_h = 7;
        public const int eld_xmask = 8;
        public const int eld_ymask = 9;
        public const int eld_xwidth = 10;
        public const int eld_sadr_l = 11;
        public const int eld_sadr_h = 12;

        l2d_s0_out_s1_in m_out = new l2d_s0_out_s1_in();
        /// <summary>
        /// Register file written by setup; iu and iv hold the coordinates, whose upper 16 bits are
        /// the integer part used for sampling.
        /// </summary>
        public uint iu ;
        public uint iv ;
        public uint idu;
        public uint idv;
        public ushort ixmask ;
        public ushort iymask ;
        public ushort ixwidth;
        public uint isadr ;

        public l2d_s0_out_s1_in dataOut { get { return m_out; } }

        /// <summary>
        /// rsel selects the read-back: only the u and v halves can be read back; every other read
        /// selector returns 0. The read is taken before the write, so reading and writing the same
        /// selector returns the old value.
        /// </summary>
        public void setup(bool inwe, int wsel, ushort indata,int rsel,out ushort outdata)
        {
            switch (rsel)
            {
                case eld_u_l: outdata = (ushort)iu; break;
                case eld_u_h: outdata = (ushort)(iu >> 16);  break;
                case eld_v_l: outdata = (ushort)iv; break;
                case eld_v_h: outdata = (ushort)(iv >> 16); break;
                default:outdata = 0x00; break;
            }
            if (inwe)
            {
                switch (wsel)
                {
                    case eld_u_l: iu = (iu & 0xffff0000) | indata; break;
                    case eld_u_h: iu = (iu & 0x0000ffff) | (uint)indata << 16; break;
                    case eld_du_l: idu = (idu & 0xffff0000) | indata; break;
                    case eld_du_h: idu = (idu & 0x0000ffff) | (uint)indata << 16;   break;
                    case eld_v_l: iv = (iv & 0xffff0000) | indata; break;
                    case eld_v_h: iv = (iv & 0x0000ffff) | (uint)indata << 16; break;
                    case eld_dv_l: idv = (idv & 0xffff0000) | indata; break;
                    case eld_dv_h: idv = (idv & 0x0000ffff) | (uint)indata << 16; break;
                    case eld_xmask: ixmask = indata; break;
                    case eld_ymask: iymask = indata; break;
                    case eld_xwidth: ixwidth = indata; break;
                    case eld_sadr_l: isadr = (isadr & 0xffff0000) | indata; break;
                    case eld_sadr_h: isadr = (isadr & 0x0000ffff) | (uint)indata << 16; break;
                }
            }
        }

        /// <summary>
        /// The sample uses u and v before the increment; with iu 0x00058000 and ixmask 3, x is 5
        /// &amp; 3 = 1, and the next step starts from iu plus idu.
        /// </summary>
        public void process(out l2d_s0_out_s1_in dout)
        {
            // dout is the stage's one reused output object, so each call overwrites the previous
            // result.
            dout = m_out;
            uint tu = iu>>16;
            uint tv = iv>>16;
            tu &= ixmask;
            tv &= iymask;

            iu += idu;
            iv += idv;

            dout.x = tu;
            dout.y = tv;
        }

        public void reset()
        {
            
        }
    }
    public class l2d_s1 : IStage
    {
        l2d_s1_out_s2_in m_out = new l2d_s1_out_s2_in();
        public l2d_s1_out_s2_in dataOut { get { return m_out; } }


        /// <summary>
        /// With y 2 and ixwidth 320 the row offset is 640.
        /// </summary>
        public void process(l2d_s0 s0, l2d_s0_out_s1_in din, out l2d_s1_out_s2_in dout)
        {
            dout = m_out;
            dout.x = din.x;
            dout.y = din.y * s0.ixwidth;
        }

        public void reset()
        {
        }
    }
    public class l2d_s2 : IStage
    {
        l2d_s2_out m_out = new l2d_s2_out();
        public l2d_s2_out dataOut { get { return m_out; } }

        /// <summary>
        /// Continuing the example, x 1, y 640 and isadr 0x1000 give dadr 0x1281.
        /// </summary>
        public void process(l2d_s0 s0, l2d_s1_out_s2_in din, out l2d_s2_out dout)
        {
            dout = m_out;
            dout.dadr = din.x + din.y + s0.isadr;
        }

        public void reset()
        {
        }
    }


    // signals
    public class l2d_s0_out_s1_in : IStageSignals<l2d_s0_out_s1_in>
    {
        public uint x;
        public uint y;
        public bool en_out;
        public void reset() { }
        /// <summary>
        /// Copies field values into an existing object, so the latch targets keep their identity
        /// across steps.
        /// </summary>
        public void copy(ref l2d_s0_out_s1_in dout)
        {
            dout.x = x;
            dout.y = y;
            dout.en_out = en_out;
        }

        public string trace()
        {
            return "";
        }
    }
    public class l2d_s1_out_s2_in : IStageSignals<l2d_s1_out_s2_in> 
    {
        public uint x;
        public uint y;
        public bool en_out;
        public void reset() { }
        public void copy(ref l2d_s1_out_s2_in dout)
        {
            dout.x = x;
            dout.y = y;
            dout.en_out = en_out;
        }

        public string trace()
        {
            return "";
        }

    }
    public class l2d_s2_out : IStageSignals<l2d_s2_out>
    {
        public uint dadr;
        public void reset() { }
        public void copy(ref l2d_s2_out dout)
        {
            dout.dadr = dadr;
        }

        public string trace()
        {
            return "";
        }
    }
}
