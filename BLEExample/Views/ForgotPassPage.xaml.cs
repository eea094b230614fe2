/*
 * Loads the page's compiled XAML layout, then binds it to a new view model that receives a dialog
 * service.
 */
using BLEExample.Services;
using BLEExample.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BLEExample.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ForgotPassPage : ContentPage
	{
		public ForgotPassPage()
		{
            InitializeComponent();
            // Each page instance gets its own view model, which the XAML bindings read from.
            BindingContext = new ForgotPassPageVieModel(new DialogService());
        }
	}
}
