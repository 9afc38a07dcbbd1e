/*
 * Declares a class with no fields and no behavior beyond an empty parameterless constructor.
 */
namespace ucore_emulator.core
{
    class hcore_definitions
    {
        public hcore_definitions()
        {
        }        
    }
}
