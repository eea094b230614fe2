using Xamarin.Forms;

namespace BLEExample.Renders
{
    /// <summary>
    /// An Entry that the Android renderer draws without its underline.
    /// </summary>
    public class CustomEntryBorderless : Entry
    {
    }
}
