/*
 * Lets an option tab report whether it has unsaved changes, and save them.
 */
namespace GUI.OptionWindow
{
    public interface OptionScreenTab
    {
        void SaveChanges();
        bool SaveNeeded();
    }
}
