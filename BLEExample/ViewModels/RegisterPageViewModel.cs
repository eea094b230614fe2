/*
 * Collects a registration form in RegisterM, checks it locally and posts it to
 * "account/pre-register" only when every check passes. Register sets Isloading and calls
 * ValidateData. ValidateData resets each error flag, then raises the flag for each failing field
 * and, for email, password and confirmation, writes its message text. Email format goes through
 * IsValidEmail. The HTTP status and the reply's Error flag decide which dialog appears. RegisterM
 * is created once in the constructor and kept across attempts, so input from a failed attempt
 * stays in the form.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Windows.Input;
using BLEExample.Models;
using BLEExample.Services;
using Xamarin.Forms;

namespace BLEExample.ViewModels
{
    /// <summary>
    /// Registration form. Every field is checked on each attempt, so each error flag reflects the
    /// current input.
    /// </summary>
    public class RegisterPageViewModel : BaseViewModel
    {
        /// <summary>
        /// Name and last name have only a flag. Email, password and confirmation pair a flag with a
        /// text property that ValidateData fills.
        /// </summary>
        bool showNameTextError;

        bool showLastNameTextError;

        /// <summary>
        /// The text is not cleared when its flag resets. It keeps the last message until
        /// ValidateData writes a new one.
        /// </summary>
        string emailTextError;
        bool showEmailTextError;

        string passTextError;
        bool showPassTextError;

        string confirmPassTextError;
        bool showConfirmPassTextError;

        bool isloading;

        public bool Isloading
        {
            get => isloading;
            set => SetProperty(ref isloading, value);
        }
        public bool ShowNameTextError
        {
            get => showNameTextError;
            set => SetProperty(ref showNameTextError, value);
        }
        public bool ShowLastNameTextError
        {
            get => showLastNameTextError;
            set => SetProperty(ref showLastNameTextError, value);
        }

        public string EmailTextError
        {
            get => emailTextError;
            set => SetProperty(ref emailTextError, value);
        }

        public bool ShowEmailTextError
        {
            get => showEmailTextError;
            set => SetProperty(ref showEmailTextError, value);
        }

        public string PassTextError
        {
            get => passTextError;
            set => SetProperty(ref passTextError, value);
        }

        public bool ShowPassTextError
        {
            get => showPassTextError;
            set => SetProperty(ref showPassTextError, value);
        }
        public string ConfirmPassTextError
        {
            get => confirmPassTextError;
            set => SetProperty(ref confirmPassTextError, value);
        }

        public bool ShowConfirmPassTextError
        {
            get => showConfirmPassTextError;
            set => SetProperty(ref showConfirmPassTextError, value);
        }
        public AppUserModel RegisterM { get; set; }

        public ICommand RegisterCommand { get; set; }

        public IDialogService Dialog { get; set; }

        public INavigation Navigation { get; set; }
        public RegisterPageViewModel(INavigation navigation, IDialogService dialog)
        {
            Dialog = dialog;
            Navigation = navigation;
            // This same instance is posted by Register, so the fields it holds at submit time are
            // the ones sent to the server.
            RegisterM = new AppUserModel();

            RegisterCommand = new Command(() => {
                Register();
            });
        }

        /// <summary>
        /// Isloading is set before validation and reset in finally on every path. A non-OK status
        /// other than 0 shows no message, and an exception shows the general error.
        /// </summary>
        public async void Register()
        {
            try
            {
                //loading
                Isloading = true;
                //Validation
                if (ValidateData())
                {
                    HttpService<AppUserModel> service = new HttpService<AppUserModel>();
                    // The request is sent only after all local checks pass, so the server never
                    // receives a form with empty fields or mismatched passwords.
                    var response = await service.PostServiceDataAsync("account/pre-register", RegisterM);


                    if (service.StatusServer.StatusCode == HttpStatusCode.OK)
                    {
                        if (!response.Error)
                        {
                            await Dialog.ShowMessage("Registro correcto", "Aviso");
                            // After a successful pre-registration the page pops back to the one
                            // that pushed it.
                            await Navigation.PopAsync();
                        }
                        else
                        {
                            await Dialog.ShowMessage(response.Message, "Aviso");
                        }
                    }
                    else if (service.StatusServer.StatusCode == 0)
                    {
                        await Dialog.ShowMessage("Por favor compruebe su conexión a Internet", "Aviso");
                    }
                }
            }
            catch
            {
                await Dialog.ShowMessage("Ocurrió un error inesperado, por favor inténtelo más tarde", "Aviso");
            }
            finally
            {
                Isloading = false;
            }
        }

        //Validaciones
        public bool ValidateData()
        {
            // Flags are cleared first so errors fixed since the last attempt disappear. There is
            // no early return, so every failing field shows its own error at once.
            bool valid = true;
            ShowNameTextError = false;
            ShowLastNameTextError = false;
            ShowEmailTextError = false;
            ShowPassTextError = false;
            ShowConfirmPassTextError = false;

            // Only null and empty fail here, so a name made only of spaces passes.
            if (RegisterM.Name == null || RegisterM.Name == string.Empty)
            {
                valid = false;
                ShowNameTextError = true;
            }
            if (RegisterM.Lastname == null || RegisterM.Lastname == string.Empty)
            {
                valid = false;
                ShowLastNameTextError = true;
            }
            if (RegisterM.Email == null || RegisterM.Email == string.Empty)
            {
                valid = false;
                ShowEmailTextError = true;
                EmailTextError = "Falta el correo";
            }
            else if (!IsValidEmail(RegisterM.Email))
            {
                valid = false;
                ShowEmailTextError = true;
                EmailTextError = "Formato de correo incorrecto";
            }
            if (RegisterM.Password == null || RegisterM.Password == string.Empty)
            {
                valid = false;
                ShowPassTextError = true;
                PassTextError = "Falta la contraseña";
            }
            else if (RegisterM.Password.Length < 6)
            {
                valid = false;
                ShowPassTextError = true;
                PassTextError = "La contraseña debe ser mayor o igual a 6";
            }
            if (RegisterM.ConfirmPassword == null || RegisterM.ConfirmPassword == string.Empty)
            {
                valid = false;
                ShowConfirmPassTextError = true;
                ConfirmPassTextError = "Falta confirmar la contraseña";
            }
            else if (RegisterM.Password != RegisterM.ConfirmPassword)
            {
                valid = false;
                ShowConfirmPassTextError = true;
                ConfirmPassTextError = "La contraseña no coincide";
            }
            return valid;
        }
        bool IsValidEmail(string email)
        {
            string trimmedEmail = email.Trim();
            if (trimmedEmail.EndsWith("."))
            {
                return false;
            }
            try
            {
                var addr = new MailAddress(email);
                // Parses the raw input but compares with the trimmed text, so an address given
                // with a display name fails.
                return addr.Address == trimmedEmail;
            }
            catch
            {
                // Any parse exception, for example on "abc" with no '@', becomes false instead of
                // reaching Register.
                return false;
            }
        }
    }
}
