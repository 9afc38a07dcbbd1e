/*
 * Forwards print and debug text to another IGFXConvertPrint; its constructor is private, so only
 * code inside this class can create one.
 */
namespace gfx_convert_library.converter
{
    using gfx_convert_library.Store ;

    internal class DataConvertLinear : IGFXConvertPrint
    {
        private IGFXConvertPrint m_iprint;

        private DataConvertLinear(IGFXConvertPrint iprint)
        {
            m_iprint = iprint;
        }

        #region IGFXConvertPrint Members

        public void printd(string txt)
        {
            m_iprint.printd(txt);
        }

        public void print(string txt)
        {
            m_iprint.print(txt);
        }

        #endregion
    }
    
}
