/*
 * Builds the page's XAML-defined content, then binds it to a view model that receives this page's
 * navigation and a dialog service.
 */
using BLEExample.Services;
using BLEExample.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BLEExample.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterPage : ContentPage
    {
        public RegisterPage()
        {
            InitializeComponent();

            // Set after InitializeComponent, so the XAML-created elements exist when the binding
            // context is applied.
            this.BindingContext = new RegisterPageViewModel(Navigation, new DialogService());
        }
    }
}
