using BLEExample.Data;
using BLEExample.Models;
using BLEExample.Services;
using BLEExample.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BLEExample
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static AppUserModel CurrenUser { get; set; }
        public static Logout Logout { get; } = new Logout();

        /// <summary>
        /// Opens the card list when a signed-in user is stored, else the sign-in page.
        /// </summary>
        public App()
        {
            InitializeComponent();

            CurrenUser = new AppUserManager().GetUserData();
            MainPage = CurrenUser == null ? new NavigationPage(new LoginPage()) : new NavigationPage(new MainPage());
        }
    }
}
