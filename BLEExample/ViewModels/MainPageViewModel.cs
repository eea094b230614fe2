/*
 * Drives the credential list on the main page. On construction it subscribes to card-removal
 * messages, checks platform permissions and starts LoadData. LoadData merges server credentials
 * into the locally stored list, saves the result and binds it to Credentials. The local store
 * serves both as the list shown when the server has nothing new and as the source of the timestamp
 * used to ask only for newer changes. Refresh reuses LoadData, while item selection and the
 * settings command push other pages on the given INavigation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Input;
using BLEExample.Data;
using BLEExample.Helpers;
using BLEExample.Models;
using BLEExample.Services;
using BLEExample.Views;
using BLEExample.Views.Templates;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BLEExample.ViewModels
{
    public class MainPageViewModel : BaseViewModel
    {
        //Multiple Credentials paginated
        CrdentialManager CredentialRepositiry;

        ObservableCollection<CredentialModel> credentials;

        //Data binding credential
        bool showEmptyState;

        bool isloading;

        bool isRefreshing;

        public bool Isloading
        {
            get => isloading;
            set => SetProperty(ref isloading, value);
        }
        public bool ShowEmptyState
        {
            get => showEmptyState;
            set => SetProperty(ref showEmptyState, value);
        }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }
        /// <summary>
        /// Read by ItemSelected; a null selection does nothing.
        /// </summary>
        public CredentialModel SelectedItem { get; set; }

        public ObservableCollection<CredentialModel> Credentials
        {
            get => credentials;
            set => SetProperty(ref credentials, value);
        }

        public ICommand ItemSelectedCommand { get; set; }

        public ICommand RefreshCommand { get; }

        public ICommand NavigateToConfigPageCommand { get; set; }
        public ICommand GetCardsCommand { get; set; }
        public INavigation Navigation { get; set; }

        public IDialogService Dialog { get; set; }
        public MainPageViewModel(INavigation navigation, IDialogService dialog)
        {
            Navigation = navigation;
            Dialog = dialog;
            Credentials = new ObservableCollection<CredentialModel>();
            CredentialRepositiry = new CrdentialManager();

            ItemSelectedCommand = new Command(ItemSelected);
            RefreshCommand = new Command(Refresh);
            NavigateToConfigPageCommand = new Command(NavigateToConfigPage);

            // Messages come from CredentialItemTemplate and carry the card Id as a long. The first
            // matching item is deleted from storage and from the bound collection. The break is
            // needed because removing from the collection while enumerating it would throw on the
            // next iteration. An Id that is not in the list changes nothing.
            MessagingCenter.Subscribe<CredentialItemTemplate, long>(this, "RemoveCard", (sender, arg) => {
                if (Credentials != null)
                {
                    if (Credentials.Count > 0)
                    {
                        foreach (var item in Credentials)
                        {
                            if (item.Id == arg)
                            {
                                CredentialRepositiry.Delete(item.Id);
                                Credentials.Remove(item);
                                break;
                            }
                        }
                    }
                }
            });
            // Both run from the constructor. LoadData is async void, so construction finishes
            // before the request does, and the permission request is not awaited before loading
            // starts.
            CheckPermissions();
            LoadData();
        }

        public void Refresh()
        {
            LoadData();
        }

        public void GetCards()
        {

        }
        public async void ItemSelected()
        {
            if (SelectedItem != null)
            {
                await Navigation.PushAsync(new AccessTagHandlePage(SelectedItem));
            }
        }
        public async void NavigateToConfigPage()
        {
            await Navigation.PushAsync(new ConfigurationsPage());
        }

        /// <summary>
        /// Exceptions land in the catch and show the list error, including one thrown when
        /// App.CurrenUser is missing. The finally block clears both indicators on every path,
        /// including the Unauthorized branch that hands the retry to CheckToken.
        /// </summary>
        public async void LoadData()
        {
            try
            {
                ShowEmptyState = false;
                //Loading page
                if (!IsRefreshing)
                {
                    // Skipped when IsRefreshing is already true, so a pull-to-refresh does not
                    // also show the full loading indicator.
                    Isloading = true;
                }

                HttpService<HomeModel> service = new HttpService<HomeModel>();

                //Get local Credentials
                List<CredentialModel> localCredentials = CredentialRepositiry.GetCredentailsData();
                string url = "";
                if (localCredentials != null && localCredentials.Count > 0)
                {
                    // When rows are stored, only changes after the first row's ModifiedDate are
                    // requested. One second is added so a row stamped exactly at that time is not
                    // sent again; for example, a stamp of 10:15:30 asks from 10:15:31. With no
                    // rows, the full list is requested and localCredentials becomes an empty list
                    // so the merge below can add to it.
                    string Date = ServerDateConverter.ConvertDateToServerString(localCredentials.FirstOrDefault().ModifiedDate.AddSeconds(1));
                    url = "credentials/new/" + App.CurrenUser.DeviceLoginCode + "/" + Date;
                }
                else
                {
                    url = "credentials/" + App.CurrenUser.DeviceLoginCode;
                    localCredentials = new List<CredentialModel>();
                }

                //get clouds Credentials
                DataModel response = await service.GetRestServiceDataAsync(url);

                if (service.StatusServer.StatusCode == HttpStatusCode.OK)
                {
                    if (!response.Error)
                    {
                        var homeModel = JsonConvert.DeserializeObject<HomeModel>(response.Data.ToString());
                        // When the reply's IsDeviceLoginCodeOk is false, the user is logged out
                        // and nothing is merged or stored.
                        if (homeModel.IsDeviceLoginCodeOk)
                        {
                            //Cloud
                            foreach (var credential in homeModel.Credentials)
                            {
                                // A State 2 card is kept or added locally with State 2, and then a
                                // DELETE is sent to credentials/enroll/{id}. An existing local row
                                // only has its State changed; its other fields stay as stored.
                                if (credential.State == 2)
                                {
                                    CredentialModel localCredential = localCredentials.Where(t => t.Id == credential.Id).FirstOrDefault();
                                    if (localCredential != null)
                                    {
                                        localCredential.State = 2;
                                        await service.DeleteRestServiceDataAsync(string.Format("credentials/enroll/{0}", credential.Id));
                                    }
                                    else
                                    {
                                        localCredentials.Add(new CredentialModel
                                        {
                                            AddedDate = credential.AddedDate,
                                            ModifiedDate = credential.ModifiedDate,
                                            Name = credential.Name,
                                            State = credential.State,
                                            NumberId = credential.NumberId,
                                            UIDA = credential.UIDA,
                                            Id = credential.Id
                                        });
                                        await service.DeleteRestServiceDataAsync(string.Format("credentials/enroll/{0}", credential.Id));
                                    }
                                }
                                else
                                {
                                    // Cards in any other state replace the stored row with the
                                    // same Id, or are added as new local rows.
                                    localCredentials.RemoveAll(t => t.Id == credential.Id);
                                    localCredentials.Add(new CredentialModel
                                    {
                                        AddedDate = credential.AddedDate,
                                        ModifiedDate = credential.ModifiedDate,
                                        Name = credential.Name,
                                        State = credential.State,
                                        NumberId = credential.NumberId,
                                        UIDA = credential.UIDA,
                                        Id = credential.Id
                                    });
                                }

                            }

                            //Newer than older
                            ObservableCollection<CredentialModel> mergedCredentials = new ObservableCollection<CredentialModel>(localCredentials.OrderByDescending(x => x.ModifiedDate).ToList());
                            // The merged list is sorted newest ModifiedDate first. The table is
                            // cleared and rewritten with the whole list, so storage matches what
                            // is bound to the page.
                            CredentialRepositiry.ClearTable();
                            CredentialRepositiry.SaveAllData(mergedCredentials);

                            Credentials = mergedCredentials;
                        }
                        else
                        {
                            App.Logout.LogOut();
                        }

                    }
                }
                else if (service.StatusServer.StatusCode == HttpStatusCode.NoContent)
                {
                    // NoContent means there are no newer changes. localCredentials cannot be null
                    // here, because a null or empty result was replaced with a new list, so an
                    // empty list shows the empty state.
                    if (localCredentials != null)
                    {
                        if (localCredentials.Count > 0)
                        {
                            Credentials = new ObservableCollection<CredentialModel>(localCredentials);
                        }
                        else
                        {
                            ShowEmptyState = true;
                        }
                    }
                }
                else if (service.StatusServer.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // CheckToken receives LoadData as the retry action and ErrorToken as the
                    // failure handler, which gets the state code.
                    App.Logout.CheckToken(() => { LoadData(); }, (state) => { ErrorToken(state); });
                }
            }
            catch
            {
                ErrorToken(2);
            }
            finally
            {
                Isloading = false;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// State 1 shows a connection message and state 2 a list-loading error; any other value
        /// shows nothing.
        /// </summary>
        public async void ErrorToken(int state)
        {
            switch (state)
            {
                case 1:
                    await Dialog.ShowMessage("Por favor compruebe su conexión a Internet", "Aviso");
                    break;
                case 2:
                    await Dialog.ShowMessage("Error obteniendo la lista de tarjetas, por favor inténtelo más tarde", "Error");
                    break;
            }
        }

        /// <summary>
        /// Gets the platform implementation through DependencyService and requests permissions only
        /// when the check fails. The callback is empty, so nothing reloads after the user answers.
        /// </summary>
        public void CheckPermissions()
        {
            IPermissionsService Permissions = DependencyService.Get<IPermissionsService>();
            if (!Permissions.CheckPermissions())
            {
                Permissions.RequestPermissions(() =>
                {

                });
            }
        }
    }
}
