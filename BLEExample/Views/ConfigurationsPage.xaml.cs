/*
 * Loads the page's XAML layout, then binds it to a view model.
 */
using BLEExample.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BLEExample.Views
{
    public partial class ConfigurationsPage : ContentPage
    {
        public ConfigurationsPage()
        {
            InitializeComponent();
            // The view model receives this page's Navigation object.
            BindingContext = new ConfigurationsPageViewModel (Navigation);
        }
    }
}
