/*
 * Code-behind for a page of Bluetooth devices that passes the tapped device to a view model
 * command and then clears the selection.
 */
using BLEExample.Services;
using BLEExample.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BLEExample.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DevicesPage : ContentPage
    {
        DevicesViewModel _vm;

        public DevicesViewModel VM
        {
            get
            {
                // Each read builds a new DevicesViewModel for this page and stores it in _vm.
                return _vm = new DevicesViewModel(this);
            }
        }

        public DevicesPage()
        {
            InitializeComponent();
            // The page binds to a different view model from the one VM returns.
            BindingContext = new AccessTagHandlePageViewModel(new Models.CredentialModel(),new DialogService());
        }
        async void OnCollectionViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Null when nothing is selected or the item is not an IDevice; the command still
                // runs with that null.
                var currentSelection = e.CurrentSelection.FirstOrDefault() as Plugin.BLE.Abstractions.Contracts.IDevice;
                VM.DeviceSelectedCommand.Execute(currentSelection);
                ((CollectionView)sender).SelectedItem = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
