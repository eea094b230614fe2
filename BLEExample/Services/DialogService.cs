using System.Threading.Tasks;
using Xamarin.Forms;

namespace BLEExample.Services
{
    /// <summary>
    /// Shows messages as an alert of the application's main page.
    /// </summary>
    public class DialogService : IDialogService
    {
        public Task ShowMessage(string message, string title)
        {
            return Application.Current.MainPage.DisplayAlert(title, message, "Aceptar");
        }
    }
}
