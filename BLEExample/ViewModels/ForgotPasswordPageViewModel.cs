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
    /// <summary>
    /// Reset page variant whose SendEmail only validates the address. It sends no request.
    /// </summary>
    public class ForgotPasswordPageViewModel : BaseViewModel
    {
        string _email;

        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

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

        bool _isLoading;

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }
        public ICommand SendEmailCommand { get; set; }

        public ICommand TextChangedCommand { get; set; }

        public IDialogService Dialog { get; set; }
        public ForgotPasswordPageViewModel(IDialogService dialog)
        {
            Dialog = dialog;
            SendEmailCommand = new Command(() =>
            {
                SendEmail();
            });
            TextChangedCommand = new Command(() =>
            {
                TextChanged();
            });
        }
        public void TextChanged()
        {

        }
        /// <summary>
        /// ShowEmailError is cleared only on valid input, so invalid input leaves it unchanged.
        /// IsLoading is reset in finally even though it is never set here.
        /// </summary>
        public async void SendEmail()
        {
            try
            {
                // validamos correo
                if (IsValidEmail(Email))
                {
                    ShowEmailError = false;
                }
            }
            catch
            {
            }
            finally {
                IsLoading = false;
            }
        }
        /// <summary>
        /// Same host rules as the other reset page. Here a single-label host returns false without
        /// setting TypeError, and a valid address sets no code.
        /// </summary>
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
