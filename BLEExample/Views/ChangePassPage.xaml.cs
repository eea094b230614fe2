using BLEExample.Services;
using BLEExample.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BLEExample.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePassPage : ContentPage
    {
        public ChangePassPage()
        {
            InitializeComponent();
            // BindingContext is set after InitializeComponent; the XAML bindings resolve against
            // this view model, including ChangePassword, error labels, IsLoading and
            // ChangePassCommand.
            BindingContext = new ChangePassPageViewModel(Navigation, new DialogService());
        }
    }
}
