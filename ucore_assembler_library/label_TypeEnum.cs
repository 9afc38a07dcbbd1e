/*
 * Lists the kinds a label can take: an opcode or unknown.
 */
namespace ucore_assembler_library
{
    public enum label_TypeEnum
    {
        OPCODE,
        UNKNOWN,
    }

}
