/*
 * Declares one callback with no arguments that a notifier calls on the object implementing it.
 */
namespace GfxConvert
{
    public interface ISelectionAreaChange
    {
        void changed();
    }
}
