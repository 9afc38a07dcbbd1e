/*
 * Declares a converter contract with type names and a single call, plus the text output interface.
 */
namespace gfx_convert_library.converter
{
    interface IDataConvert
    {
        string type { get; }
        string subType { get; }
        void convertAndStore(); 

    }
    public interface IGFXConvertPrint
    {
        void printd(string txt);
        void print(string txt);

    }
}
