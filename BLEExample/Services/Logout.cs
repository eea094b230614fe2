using System;
using System.Net;
using BLEExample.Data;
using BLEExample.Models;
using BLEExample.Views;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BLEExample.Services
{
    /// <summary>
    /// Ends the session, and renews the token of the stored user.
    /// </summary>
    public class Logout
    {
        public void LogOut()
        {
            new AppUserManager().ClearTable();
            new CrdentialManager().ClearTable();
            App.CurrenUser = null;
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }

        /// <summary>
        /// Asks for a new token and calls retry with it stored. No reply calls error(1), a
        /// replaced device code signs out, and any other failure calls error(2).
        /// </summary>
        public async void CheckToken(Action retry, Action<int> error)
        {
            var userManager = new AppUserManager();
            var user = userManager.GetUserData();
            var service = new HttpService<AppUserModel>();
            var response = await service.PostServiceDataAsync("account/renew-token", new AppUserModel { UserName = user.UserName, DeviceLoginCode = user.DeviceLoginCode });

            if (service.StatusServer.StatusCode == HttpStatusCode.OK && !response.Error)
            {
                user.Token = JsonConvert.DeserializeObject<AppUserModel>(response.Data.ToString()).Token;
                userManager.SaveUserData(user);
                App.CurrenUser = user;
                retry();
            }
            else if (service.StatusServer.StatusCode == 0)
            {
                error(1);
            }
            else if (service.StatusServer.StatusCode == HttpStatusCode.OK)
            {
                LogOut();
            }
            else
            {
                error(2);
            }
        }
    }
}
