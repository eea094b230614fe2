/*
 * Backs the change-password page. The command checks the three password fields locally, posts the
 * AppUserModel to the account endpoint, and then shows a message or leaves the page depending on
 * the reply. ValidateData sets the error-text and visibility properties for each field, and the
 * server is contacted only when it returns true. ErrorToken is the failure callback handed to the
 * token check, and it also handles unexpected exceptions.
 */
using System;
using System.Net;
using System.Windows.Input;
using BLEExample.Models;
using BLEExample.Services;
using Xamarin.Forms;

namespace BLEExample.ViewModels {
    public class ChangePassPageViewModel : BaseViewModel {

        public AppUserModel ChangePassword {
            get; set;
        }
        private string currentPasswordTextError;
        public string CurrentPasswordTextError {
            get { return currentPasswordTextError; }
            set { SetProperty(ref currentPasswordTextError, value); }
        }

        private bool showCurrentPasswordTextError;
        public bool ShowCurrentPasswordTextError {
            get { return showCurrentPasswordTextError; }
            set { SetProperty(ref showCurrentPasswordTextError, value); }
        }
        private string newPasswordTextError;
        public string NewPasswordTextError {
            get { return newPasswordTextError; }
            set { SetProperty(ref newPasswordTextError, value); }
        }

        private bool showNewPasswordTextError;
        public bool ShowNewPasswordTextError {
            get { return showNewPasswordTextError; }
            set { SetProperty(ref showNewPasswordTextError, value); }
        }
        private string confirmNewPasswordTextError;
        public string ConfirmNewPasswordTextError {
            get { return confirmNewPasswordTextError; }
            set { SetProperty(ref confirmNewPasswordTextError, value); }
        }

        private bool showConfirmNewPasswordTextError;
        public bool ShowConfirmNewPasswordTextError {
            get { return showConfirmNewPasswordTextError; }
            set { SetProperty(ref showConfirmNewPasswordTextError, value); }
        }
        private bool isLoading;
        public bool IsLoading {
            get { return isLoading; }
            set { SetProperty(ref isLoading, value); }
        }
        private string confirmNewPassword;
        public string ConfirmNewPassword {
            get { return confirmNewPassword; }
            set { SetProperty(ref confirmNewPassword, value); }
        }
        public ICommand ChangePassCommand { get; set; }
        public IDialogService Dialog { get; set; }
        public INavigation Navigation { get; set; }
        /// <summary>
        /// ChangePassword is created here, so ValidateData can read its fields without a null check
        /// on the model.
        /// </summary>
        public ChangePassPageViewModel(INavigation navigation, IDialogService dialog) {
            this.Dialog = dialog;
            this.Navigation = navigation;
            this.ChangePassword = new AppUserModel();
            this.ConfirmNewPassword = "";
            ChangePassCommand = new Command(ChangePass);
        }
        /// <summary>
        /// Sends the password change only after local validation passes. A 401 response renews the
        /// token and calls this method again. An exception shows the general error, and IsLoading is
        /// always cleared.
        /// </summary>
        public async void ChangePass() {
            try {
                IsLoading = true;

                // When validation fails, nothing is sent, and the field errors set by ValidateData
                // stay visible.
                if (this.ValidateData()) {

                    HttpService<AppUserModel> service = new HttpService<AppUserModel>();

                    //Realizamos la peticion web
                    var resultPost = await service.PostServiceDataAsync("account/restore-pass", ChangePassword);

                    //Validamos el estado de la respuesta
                    if (service.StatusServer.StatusCode == HttpStatusCode.OK) {

                        //Si accedio correctamente
                        if (!resultPost.Error) {

                            // Success needs both an OK status and no Error flag in the body. Only
                            // then is the page popped from the navigation stack.
                            await Dialog.ShowMessage("Contraseña cambiada correctamente", "Aviso");
                            await this.Navigation.PopAsync();
                        }
                        //De lo contrario se le notifica al usuario
                        else {

                            // An OK reply can still carry a failure; its server-supplied Message
                            // is shown as is.
                            await Dialog.ShowMessage(resultPost.Message, "Aviso");

                        }
                    }
                    else if (service.StatusServer.StatusCode == 0) {
                        // A status of 0 means no HTTP status came back, which is treated as a
                        // connection problem.
                        await Dialog.ShowMessage("No se pudo establecer comunicación con el servidor, Por favor compruebe su conexión a Internet", "Aviso");
                    }
                    else if (service.StatusServer.StatusCode == HttpStatusCode.Unauthorized) {
                        // ChangePass is the retry callback and ErrorToken the failure callback. A
                        // renewed token therefore reruns the whole method, validation and loading
                        // flag included.
                        App.Logout.CheckToken(ChangePass, ErrorToken);
                    }
                    else {
                        await Dialog.ShowMessage("Error cambiando contraseña, por favor inténtelo más tarde", "Error");
                    }

                }

            }
            catch {
                // Any exception, including a null reply whose Error flag cannot be read, ends in
                // the generic error message with code 2.
                ErrorToken(2);
            }
            finally {

                IsLoading = false;
            }
        }
        /// <summary>
        /// Maps a failure code to a message: 1 means a connection problem and 2 a general failure.
        /// Any other code shows nothing.
        /// </summary>
        public async void ErrorToken(int state) {

            switch (state) {
                case 1:
                    await Dialog.ShowMessage("Por favor compruebe su conexión a Internet", "Aviso");
                    break;
                case 2:
                    await Dialog.ShowMessage("Error cambiando contraseña, por favor inténtelo más tarde", "Error");
                    break;
            }


        }
        /// <summary>
        /// Checks every field even after one fails, so all problems appear together, and returns
        /// false if any check failed. For example, Password "abc", NewPassword "abcdef" and
        /// ConfirmPassword "abcdeg" give a length error on the current password, a mismatch on the
        /// confirmation, and no error on the new password.
        /// </summary>
        public bool ValidateData() {
            bool Result = true;

            //Limpiamos el estado de los errores
            ShowCurrentPasswordTextError = false;
            ShowNewPasswordTextError = false;
            ShowConfirmNewPasswordTextError = false;


            //Validamos campos de la vista
            if (this.ChangePassword.Password == null || this.ChangePassword.Password == String.Empty) {
                Result = false;
                ShowCurrentPasswordTextError = true;
                CurrentPasswordTextError = "Falta la contraseña";
            }
            else if (this.ChangePassword.Password.Length < 6) {
                Result = false;
                ShowCurrentPasswordTextError = true;
                CurrentPasswordTextError = "La contraseña debe ser mayor o igual a 6";
            }

            if (this.ChangePassword.NewPassword == null || this.ChangePassword.NewPassword == String.Empty) {
                Result = false;
                ShowNewPasswordTextError = true;
                NewPasswordTextError = "Falta la contraseña";
            }
            else if (this.ChangePassword.NewPassword.Length < 6) {
                Result = false;
                ShowNewPasswordTextError = true;
                NewPasswordTextError = "La contraseña debe ser mayor o igual a 6";
            }

            if (this.ChangePassword.ConfirmPassword == null || this.ChangePassword.ConfirmPassword == String.Empty) {
                Result = false;
                ShowConfirmNewPasswordTextError = true;
                ConfirmNewPasswordTextError = "Falta confirmar la contraseña";
            }
            else if (this.ChangePassword.ConfirmPassword != this.ChangePassword.NewPassword) {
                Result = false;
                ShowConfirmNewPasswordTextError = true;
                ConfirmNewPasswordTextError = "La contraseña no coincide";
            }

            return Result;


        }



    }
}
