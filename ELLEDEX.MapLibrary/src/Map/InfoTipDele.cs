/*
 * Delegate that returns a WPF Window built from an info string and a message.
 */
namespace ELLEDEX.MapLibrary.Map
{
    public delegate System.Windows.Window InfoTipDele_New(string info, string message);
}
