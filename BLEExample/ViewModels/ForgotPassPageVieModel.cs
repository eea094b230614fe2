/*
 * Backs a password-reset page. The bound command runs SendEmail, which checks Email locally
 * through IsValidEmail. Only if that check passes does it post the address to the
 * account/forgot-pass endpoint and turn the HTTP status and response flag into a dialog message.
 * IsLoading is raised for the request and cleared in finally whatever the outcome. IsValidEmail
 * also writes a numeric code into TypeError, which the bound page can read to choose how to show
 * the error.
 */
using System;
using System.Net.Mail;
using System.Windows.Input;
using BLEExample.Data;
using BLEExample.Models;
using BLEExample.Services;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BLEExample.ViewModels
{
    public class ForgotPassPageVieModel : BaseViewModel
    {
        bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        string _email;

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        /// <summary>
        /// Set by IsValidEmail: 1 for an unparseable address or a rejected host, 2 for an empty or
        /// null entry when no earlier code was set, and 3 once the host passes its checks.
        /// </summary>
        int _typeError;

        public int TypeError
        {
            get => _typeError;
            set => SetProperty(ref _typeError, value);
        }

        bool _showEmailError;

        public bool ShowEmailError
        {
            get => _showEmailError;
            set => SetProperty(ref _showEmailError, value);
        }
        public ICommand SendEmailCommand { get; set; }

        public IDialogService Dialog { get; set; }
        public ForgotPassPageVieModel(IDialogService dialog)
        {
            Dialog = dialog;
            SendEmailCommand = new Command(() =>
            {
                SendEmail();
            });
        }
        /// <summary>
        /// Declared async void so the parameterless Command can call it. Every await is inside the
        /// try, so a failed request or dialog ends in the catch message instead of escaping. An
        /// address that fails IsValidEmail shows no dialog here, and no request is sent.
        /// </summary>
        public async void SendEmail()
        {
            try
            {
                //Validation
                if (IsValidEmail(Email))
                {
                    IsLoading = true;
                    HttpService<AppUserModel> service = new HttpService<AppUserModel>();
                    var response = await service.PostServiceDataAsync("account/forgot-pass", new AppUserModel { Email = Email });

                    // Only an OK status looks at the body, where Error picks between the fixed
                    // success text and the server's own Message. A status code of zero is treated
                    // as having no network connection.
                    if (service.StatusServer.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        if (!response.Error)
                        {
                            await Dialog.ShowMessage("Correo enviado correctamente", "Aviso");
                        }
                        else
                        {
                            await Dialog.ShowMessage(response.Message, "Aviso");
                        }
                    }
                    else if(service.StatusServer.StatusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        await Dialog.ShowMessage("Correo no encontrado", "Aviso");
                    }
                    else if (service.StatusServer.StatusCode == 0)
                    {
                        await Dialog.ShowMessage("Por favor compruebe su conexión a Internet", "Aviso");
                    }
                    else
                    {
                        await Dialog.ShowMessage("Ocurrió un error inesperado, por favor inténtelo más tarde", "Aviso");
                    }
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
        bool IsValidEmail(string email)
        {
            try
            {
                // reponsable de verificar que email sea un correo valido
                MailAddress address = new MailAddress(email);
                // nos ayudara con validacion extra
                string[] host = address.Host.Split('.');
                // Si el host tiene longitud 1 quiere decir que solo contiene '.com' o algo asi
                // por lo que no es valido
                if (host.Length == 1)
                {
                    TypeError = 1;
                    return false;
                }
                // aqui validacion si el host tiene longitud > 1
                else if (host.Length > 1)
                {
                    // si el ultimo caracter de host tiene 1 caracter no es valido
                    // por que deberia ser al menos 2, ejemplo .tk
                    if (host[host.Length - 1].Length < 2)
                    {
                        TypeError = 1;
                        return false;
                    }
                    TypeError = 3;
                }
                // else host length es menor que 1
                else
                {
                    TypeError = 1;
                    return false;
                }
                // aqui si pasa las validaciones simplemente retorna true
                return address.Address == email;
            }
            catch
            {
                // si entra aqui es porque email nisiquiera es un correo
                if ((email == "" || email == null) && _typeError == 0)
                {
                    // Code 2 for an empty or null entry is set only while TypeError is still 0.
                    // Once another code has been set, an empty entry reports 1 instead.
                    TypeError = 2;
                }
                else
                {
                    TypeError = 1;
                }
                return false;
            }
        }
    }
}
