/*
 * Shows one credential by loading the compiled XAML layout, then binding the page to a view model
 * built from that credential and a new dialog service.
 */
using BLEExample.Helpers;
using BLEExample.Models;
using BLEExample.Services;
using BLEExample.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace BLEExample.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccessTagHandlePage : ContentPage
	{
        public AccessTagHandlePage(CredentialModel credential)
		{
			InitializeComponent ();

            // Each page instance gets its own view model and dialog service, so nothing is shared
            // between pages.
            BindingContext = new AccessTagHandlePageViewModel(credential,new DialogService());
		}
	}
}
