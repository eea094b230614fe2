/*
 * Walks each user job end to end through App: sign-in and stored sessions, account creation,
 * password reset and change, the card list's merge with server changes, the card page's QR code
 * and Bluetooth opening, settings and sign-out. Each test inherits a fresh server, database and
 * radio from Session, and most start through SignedInWithCards. The tests check both what the
 * screen shows and what the local store or the server's data file holds afterwards. Fake readers
 * are added to CrossBluetoothLE.Radio before sign-in, and their Openings lists record each UIDA
 * sent to them.
 */
using System;
using System.Linq;
using BLEExample.Data;
using BLEExample.Server;
using BLEExample.ViewModels;
using BLEExample.Views;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace BLEExample.Tests
{
    /// <summary>
    /// One test a job of shared/DESIGN.md, through App on the stand-in head.
    /// </summary>
    public class JobTests : Session
    {
        /// <summary>
        /// The UIDA of the OFICINA CENTRAL card, both sent to a reader and put into that card's QR
        /// code.
        /// </summary>
        const string Uida = "04A2B3C4D5E6F7";

        [Fact]
        public void StartShowsSignInThenStoredUsersCards()
        {
            // The first Start has no stored user, so it has to wait for the sign-in page.
            Start();
            WaitForPage<LoginPage>();
            SignIn();
            WaitForPage<MainPage>();

            // A second Start with the same local database must show MainPage at once, asserted
            // without waiting, and then fill it from the stored cards.
            Start();
            Assert.IsType<MainPage>(Shown);
            WaitFor(() => Shows("ESTACIONAMIENTO"), "the stored cards");
        }

        [Fact]
        public void SignInShowsTheCardList()
        {
            SignedInWithCards();
            // A fresh AppUserManager reads back what sign-in stored, not App.CurrenUser.
            Assert.Equal("ana@example.com", new AppUserManager().GetUserData().UserName);
        }

        [Fact]
        public void CreateAccountThenSignInWithIt()
        {
            Start();
            Tap("<Crear cuenta>");
            WaitForPage<RegisterPage>();
            // Accepting the empty form must show field errors instead of registering.
            Tap("<Aceptar>");
            WaitFor(() => Shows("Falta nombre") && Shows("Falta el correo"), "the field errors");
            Type("Nombre", "Luis");
            Type("Apellidos", "Mora");
            Type("Correo", "luis@example.com");
            Type("Contraseña", "clave123");
            Type("Confirmar contraseña", "clave123");
            Tap("<Aceptar>");
            WaitForAlert("[Aviso] Registro correcto");
            WaitForPage<LoginPage>();

            // The new account has no cards, so the list shows its empty-state text.
            SignIn("luis@example.com", "clave123");
            WaitForPage<MainPage>();
            WaitFor(() => Shows("No se encontraron tarjetas"), "the empty state");
        }

        [Fact]
        public void ForgotPasswordSendsTheRequest()
        {
            Start();
            Tap("¿Olvidaste tu contraseña?");
            WaitForPage<ForgotPassPage>();
            Tap("<Enviar>");
            WaitFor(() => Shows("Falta el correo"), "the missing e-mail text");
            // An unknown address gets the not-found alert and the stored user's address the sent
            // alert, both on the same page.
            Type("Ingresa tu correo", "nadie@example.com");
            Tap("<Enviar>");
            WaitForAlert("[Aviso] Correo no encontrado");
            Type("Ingresa tu correo", "ana@example.com");
            Tap("<Enviar>");
            WaitForAlert("[Aviso] Correo enviado correctamente");
        }

        [Fact]
        public void CardListMergesServerChanges()
        {
            SignedInWithCards();
            var list = ViewModel<MainPageViewModel>();
            // Card 103 leads with State 2, and the wait below expects the app to delete it on the
            // server after the list loads.
            Assert.Equal(new long[] { 103, 102, 101 }, list.Credentials.Select(c => c.Id));
            Assert.Equal(2, list.Credentials[0].State);
            WaitFor(() => ServerData.Users[0].Credentials.All(c => c.Id != 103), "the revoked card's DELETE");

            EditServer(s =>
            {
                s.Users[0].Credentials.Add(new Card { Id = 104, Name = "GIMNASIO", NumberId = "0001-2348", UIDA = "04A2B3C4D5E6FA", State = 1, AddedDate = DateTime.Now, ModifiedDate = DateTime.Now });
                var changed = s.Users[0].Credentials.Single(c => c.Id == 101);
                changed.Name = "OFICINA NORTE";
                // Card 101 is dated a second before card 104 so the two changed cards sort in a
                // fixed order.
                changed.ModifiedDate = DateTime.Now.AddSeconds(-1);
            });
            Tap("pull to refresh");
            WaitFor(() => list.Credentials.Any(c => c.Name == "OFICINA NORTE"), "the new and the changed card");
            // Trace: 104 (now) and 101 (now minus 1 s) come before the unchanged 103 and 102; 103
            // stays locally although the server no longer has it, so the store holds 3 + 1 = 4
            // cards.
            Assert.Equal(new long[] { 104, 101, 103, 102 }, list.Credentials.Select(c => c.Id));
            Assert.Equal(4, new CrdentialManager().GetCredentailsData().Count);
        }

        [Fact]
        public void RemoveRevokedCardFromTheList()
        {
            SignedInWithCards();
            // LABORATORIO is card 103, the revoked one; the button must remove it from the screen
            // and from the local store.
            Tap("<Remove of list>");
            WaitFor(() => !Shows("LABORATORIO"), "the card removed");
            Assert.DoesNotContain(new CrdentialManager().GetCredentailsData(), c => c.Id == 103);
        }

        [Fact]
        public void CardPageShowsItsQrCode()
        {
            SignedInWithCards();
            Tap("OFICINA CENTRAL");
            WaitForPage<AccessTagHandlePage>();
            // Reaches the QR view through the page's fixed layout: the second child of the root
            // Grid is a Frame whose StackLayout holds exactly one barcode view, so a layout change
            // breaks this path.
            var qr = ((StackLayout)((Frame)((Grid)((ContentPage)Shown).Content).Children[1]).Content).Children.OfType<ZXingBarcodeImageView>().Single();
            // The encoded value is the card's UIDA after a MACE: prefix; a non-null Matrix shows
            // that the view encoded it.
            Assert.Equal("MACE:" + Uida, qr.BarcodeValue);
            Assert.NotNull(qr.Matrix);
        }

        [Fact]
        public void BluetoothOpensTheStrongestReader()
        {
            // An RSSI of -50 is stronger than -70, so the app must choose Lector 2.
            var weak = new Reader("Lector 1", -70);
            var strong = new Reader("Lector 2", -50);
            CrossBluetoothLE.Radio.Readers.AddRange(new[] { weak, strong });
            SignedInWithCards();
            Tap("OFICINA CENTRAL");
            WaitForPage<AccessTagHandlePage>();
            var card = ViewModel<AccessTagHandlePageViewModel>();
            // The icon is read before any tap, with the radio on and the permission answered yes
            // by Session's defaults.
            Assert.Equal("BlueIcon", card.BluetoothIcon);

            Tap("Usar Bluethooth");
            WaitFor(() => strong.Openings.Contains(Uida), "the door opened");
            WaitFor(() => !card.Opening, "the end of the handshake");
            Assert.Empty(weak.Openings);

            // This is asserted without waiting, so the icon must follow the radio state as soon as
            // it changes.
            CrossBluetoothLE.Radio.State = BluetoothState.Off;
            Assert.Equal("DisabledBluetooth", card.BluetoothIcon);
        }

        [Fact]
        public void SettingsShowTheUser()
        {
            SignedInWithCards();
            Tap("(Configurations)");
            WaitForPage<ConfigurationsPage>();
            Assert.True(Shows("Ana") && Shows("ana@example.com"));
        }

        [Fact]
        public void ChangePasswordThenSignInWithIt()
        {
            SignedInWithCards();
            Tap("(Configurations)");
            Tap("Cambiar contraseña");
            WaitForPage<ChangePassPage>();
            Type("Contraseña actual", "secreto1");
            Type("Nueva contraseña", "nueva123");
            Type("Confirmar nueva contraseña", "nueva123");
            Tap("<Aceptar>");
            WaitForAlert("[Aviso] Contraseña cambiada correctamente");
            WaitForPage<ConfigurationsPage>();
            // The new password is checked in the server's data file, which ServerData reads
            // afresh.
            Assert.Equal("nueva123", ServerData.Users[0].Password);
        }

        [Fact]
        public void SignOutClearsTheStoredUserAndCards()
        {
            SignedInWithCards();
            Tap("(Configurations)");
            Tap("Cerrar sesión");
            WaitForPage<LoginPage>();
            // Sign-out must clear the in-memory user, the stored user and the stored cards.
            Assert.Null(App.CurrenUser);
            Assert.Null(new AppUserManager().GetUserData());
            Assert.Empty(new CrdentialManager().GetCredentailsData());
        }

        [Fact]
        public void DevicesPageConnectsToThePickedReader()
        {
            var weak = new Reader("Lector 1", -70);
            var strong = new Reader("Lector 2", -50);
            CrossBluetoothLE.Radio.Readers.AddRange(new[] { weak, strong });
            SignedInWithCards();
            // The page is pushed directly rather than through a tap, on the main thread as
            // Xamarin.Forms navigation requires.
            Device.BeginInvokeOnMainThread(() => Shown.Navigation.PushAsync(new DevicesPage()));
            WaitForPage<DevicesPage>();
            Tap("<Escanear>");
            WaitFor(() => Shows("Lector 1") && Shows("Lector 2"), "the readers listed");
            // ViewModel<T> casts the binding context, so this expects DevicesPage to be bound to
            // an AccessTagHandlePageViewModel.
            WaitFor(() => !ViewModel<AccessTagHandlePageViewModel>().Opening, "the end of the scan");
            // The openings are cleared so the counts below see only what the connect button does.
            weak.Openings.Clear();
            strong.Openings.Clear();

            // Picking the weaker reader gives the check its point: the strongest-reader rule would
            // have opened Lector 2 instead.
            Tap("Lector 1");
            Tap("<Conectar con el primero>");
            WaitFor(() => weak.Openings.Count == 1, "the picked reader opened");
            Assert.Empty(strong.Openings);
        }
    }
}
