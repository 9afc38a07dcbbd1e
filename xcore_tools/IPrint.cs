/*
 * Declares print and dprint, two text output methods that implementers must supply.
 */
namespace xcore_tools
{
	public interface IPrint
	{
        void print(string txt);
		void dprint(string txt);
	}
}
