/*
 * Handles the sign-in page. LoginCommand checks that user and password are filled, then posts them
 * with a freshly generated device code to account/login. On success it stores the returned user as
 * the only local record, loads it into App.CurrenUser and replaces the root page with the main
 * page. The other commands push the register and forgot-password pages on the supplied
 * INavigation. HTTP failures, server errors and exceptions end in a dialog, and IsLoading is
 * cleared in finally.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using BLEExample.Data;
using BLEExample.Helpers;
using BLEExample.Models;
using BLEExample.Services;
using BLEExample.Views;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BLEExample.ViewModels
{
    public class LoginPageViewModel : BaseViewModel
    {
        AppUserManager appUserManager;

        bool isLoading;

        public bool IsLoading
        {
            get => isLoading;
            set => SetProperty(ref isLoading, value);
        }

        public string User { get; set; }
        public string Password { get; set; }

        public ICommand LoginCommand { get; set; }
        public ICommand RegisterCommand { get; set; }
        public ICommand ForgotPasswordCommand { get; set; }
        public INavigation Navigation { get; set; }
        public IDialogService Dialog { get; set; }

        public LoginPageViewModel(INavigation navigation, IDialogService dialog)
        {
            Dialog = dialog;
            Navigation = navigation;
            appUserManager = new AppUserManager();
            LoginCommand = new Command(OnLoginClicked);
            RegisterCommand = new Command(Register);
            ForgotPasswordCommand = new Command(ForgotPassword);
        }

        /// <summary>
        /// The push is not awaited, so the command returns before the page appears.
        /// </summary>
        void ForgotPassword()
        {
            Navigation.PushAsync(new ForgotPassPage());
        }

        /// <summary>
        /// Validation runs before IsLoading is set, so the missing-data dialog appears without the
        /// loading indicator. The early return still passes through finally.
        /// </summary>
        async void OnLoginClicked(object obj)
        {
            try
            {
                //Validate data

                if (!await ValidateData())
                {
                    return;
                }
                IsLoading = true;

                HttpService<AppUserModel> service = new HttpService<AppUserModel>();
                string deviceLoginCode = DeviceCode.GenerarNuevoCode();
                var response = await service.PostServiceDataAsync("account/login", new AppUserModel { UserName = User,Password=Password,DeviceLoginCode = deviceLoginCode});

                if (service.StatusServer.StatusCode == HttpStatusCode.OK)
                {
                    if (!response.Error)
                    {
                        if (response.Data != null)
                        {
                            // Data is turned into text with ToString and then deserialized as
                            // AppUserModel to read the token, name, Id and device code that the
                            // server sends back.
                            AppUserModel appUserModel = JsonConvert.DeserializeObject<AppUserModel>(response.Data.ToString());
                            // Clearing the table first leaves only this login in storage, so
                            // GetUserData afterwards reads back this user. UserName comes from the
                            // typed field and the other values come from the server reply.
                            appUserManager.ClearTable();
                            appUserManager.SaveUserData(new AppUserModel { DeviceLoginCode = appUserModel.DeviceLoginCode, Token = appUserModel.Token, UserName = User ,Name = appUserModel.Name, Id=appUserModel.Id});
                            App.CurrenUser = appUserManager.GetUserData();

                            // Replacing MainPage with a new NavigationPage discards the login
                            // stack, so back navigation cannot return to this page. If the server
                            // answers OK without an error but with null Data, nothing is shown.
                            Application.Current.MainPage = new NavigationPage(new MainPage());
                        }
                    }
                    else
                    {
                        await Dialog.ShowMessage(response.Message, "Aviso");
                    }
                }
                else if (service.StatusServer.StatusCode == 0)
                {
                    // A status code of zero is treated as having no connectivity.
                    await Dialog.ShowMessage("Por favor compruebe su conexión a Internet", "Aviso");
                }
                else
                {
                    await Dialog.ShowMessage("Ocurrió un error inesperado, por favor inténtelo más tarde","Aviso");
                }
            }
            catch
            {
                await Dialog.ShowMessage("Ocurrió un error inesperado, por favor inténtelo más tarde", "Aviso");
            }
            finally
            {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Returns false and shows a dialog when either field is null or empty. Values made only of
        /// whitespace pass.
        /// </summary>
        public async Task<bool> ValidateData()
        {
            bool valid = true;
            if (User == null || User == string.Empty || Password == null || Password == string.Empty)
            {
                valid = false;
                await Dialog.ShowMessage("Por favor especifique usuario y contraseña", "faltan datos");
            }
            return valid;
        }
        public async void Register()
        {
            await Navigation.PushAsync(new RegisterPage());
        }
    }
}
