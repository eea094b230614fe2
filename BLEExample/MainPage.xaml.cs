/*
 * Code-behind that creates and binds the main page's view model, adds a toolbar button running its
 * config-navigation command, and refreshes the view model on each reappearance after the first.
 */
using BLEExample.Services;
using BLEExample.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.BLE.Abstractions.Exceptions;

namespace BLEExample
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Stays false through the first OnAppearing, so Refresh runs only when the page shows
        /// again.
        /// </summary>
        bool LoadedPage;
        MainPageViewModel mainPageViewModel;
        public MainPage()
        {
            InitializeComponent();

            mainPageViewModel = new MainPageViewModel(Navigation, new DialogService());
            BindingContext = mainPageViewModel;

            ToolbarItems.Add(new ToolbarItem() { IconImageSource = "Configurations", Command = mainPageViewModel.NavigateToConfigPageCommand, Priority = 1 });
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (LoadedPage)
            {
                mainPageViewModel.Refresh();
            }
            LoadedPage = true;
        }
    }
}
