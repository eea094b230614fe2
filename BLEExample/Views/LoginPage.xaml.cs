/*
 * Builds a compiled-XAML login page and binds its XAML to a view model given the page's navigation
 * and dialogs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BLEExample.ViewModels;
using BLEExample.Services;

namespace BLEExample.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
            // Set after InitializeComponent, so bindings declared in the XAML pick up this view
            // model.
            BindingContext = new LoginPageViewModel(Navigation, new DialogService());
        }
    }
}
