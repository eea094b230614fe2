using System.Windows.Input;
using Plugin.BLE.Abstractions.Contracts;
using Xamarin.Forms;

namespace BLEExample.ViewModels
{
    /// <summary>
    /// Hands the reader picked on DevicesPage to the page's AccessTagHandlePageViewModel, which
    /// connects to it.
    /// </summary>
    public class DevicesViewModel : ViewModelBase
    {
        public ICommand DeviceSelectedCommand { get; }

        public DevicesViewModel(Page page) : base(page)
        {
            DeviceSelectedCommand = new Command<IDevice>(device =>
            {
                if (device != null)
                {
                    ((AccessTagHandlePageViewModel)page.BindingContext).SelectedDevice = device;
                }
            });
        }
    }
}
