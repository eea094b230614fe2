/*
 * Code-behind for a Xamarin.Forms view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BLEExample.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CredentiaEmptyTemplate : ContentView
    {
        public CredentiaEmptyTemplate()
        {
            // Builds the XAML-declared elements; they exist only after this call.
            InitializeComponent();
        }
    }
}
