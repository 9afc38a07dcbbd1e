/*
 * Names four execution paths: inOrder as 0, then three out-of-order kinds.
 */
namespace hcore_assembler_library.Opcode{
    public enum HOpcodeExecutionPath_e
    {
	inOrder=0,
	memoryOutOfOrder,
	uctrlOutOfOrder,
	unknownOutOfOrder
    }
}
