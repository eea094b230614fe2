/*
 * Loads the page's XAML layout, then binds it to a new view model built with a dialog service.
 */
using BLEExample.Services;
using BLEExample.ViewModels;
using BLEExample.Helpers.Converters;
using Xamarin.Forms;

namespace BLEExample.Views
{
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model and dialog service.
            BindingContext = new ForgotPasswordPageViewModel(new DialogService());
        }
    }
}
