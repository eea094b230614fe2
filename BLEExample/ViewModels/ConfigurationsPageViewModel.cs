/*
 * Backs the settings page, showing the signed-in user's name and providing commands to open the
 * change-password page or log out.
 */
using System;
using System.Windows.Input;
using BLEExample.Models;
using BLEExample.Views;
using Xamarin.Forms;

namespace BLEExample.ViewModels {
    public class ConfigurationsPageViewModel {
        public String Name { get; set; }
        public String UserName { get; set; }
        public ICommand LogOutCommand { get; set; }
        public ICommand NavigateToChangePassCommand { get; set; }
        public INavigation Navigation { get; set; }
        public ConfigurationsPageViewModel(INavigation navigation) {
            this.Navigation = navigation;
            this.LogOutCommand = new Command(LogOut);
            this.NavigateToChangePassCommand = new Command(NavigateToChangePass);

            // Name and UserName are copied once here and stay null when no user is set. This class
            // raises no change notifications, so later updates to the user do not reach the page.
            if (App.CurrenUser != null) {
                this.Name = App.CurrenUser.Name;
                this.UserName = App.CurrenUser.UserName;

            }
        }
        public async void NavigateToChangePass() {
            await this.Navigation.PushAsync(new ChangePassPage());
        }
        public void LogOut() {
            App.Logout.LogOut();
        }
    }
}
