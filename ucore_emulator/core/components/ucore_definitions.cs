/*
 * Declares ucore_definitions, a public class with no members.
 */
using xcore_tools.Common;

namespace ucore_emulator.core.components  
{
    public class ucore_definitions
    {
    }
}
