/*
 * Drives the app through the failure paths of sign-in, session renewal and Bluetooth opening, each
 * test starting from the fresh server, database, radio and permission state that Session's
 * constructor sets up. The tests act through Tap, Type and the Wait helpers. They also change
 * shared state directly where a failure has to be caused: the fake radio's readers and state, the
 * platform permission switches, the server's data file, or the server's own login endpoint. Every
 * wait is polled, so a missing dialog or page fails as a TimeoutException after about ten seconds
 * rather than as an assertion.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using BLEExample.Data;
using BLEExample.Server;
using BLEExample.Host;
using BLEExample.Services;
using BLEExample.ViewModels;
using BLEExample.Views;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Xunit;

namespace BLEExample.Tests
{
    /// <summary>
    /// The failures the jobs rest on, each answered as the app sets out to.
    /// </summary>
    public class ErrorPathTests : Session
    {
        [Fact]
        public void SignInFailuresAnswerWithTheirDialogs()
        {
            // With an empty local database Start shows the sign-in page, so tapping its button
            // with both fields empty gives the missing-data alert.
            Start();
            Tap("<Iniciar sesión>");
            WaitForAlert("[faltan datos] Por favor especifique usuario y contraseña");

            // SignIn's default user name with a wrong password reaches the server and comes back
            // as the rejected-credentials alert.
            SignIn(password: "incorrecta");
            WaitForAlert("[Aviso] Usuario o contraseña incorrectos");

            // Stopping the server makes the next request fail to connect; the app must answer with
            // the connection alert and stay on LoginPage.
            StopServer();
            SignIn();
            WaitForAlert("[Aviso] Por favor compruebe su conexión a Internet");
            Assert.IsType<LoginPage>(Shown);
        }

        [Fact]
        public void ExpiredTokenIsRenewedAndTheListRetried()
        {
            SignedInWithCards();
            // The token is read before the server edit so it can be compared with the one stored
            // after the renewal.
            var token = App.CurrenUser.Token;
            EditServer(s =>
            {
                // Dating the expiry a second in the past makes the next list request need a
                // renewal, and card 104 proves that the retried request, not a cached list,
                // reached the screen.
                s.Users[0].TokenExpires = DateTime.UtcNow.AddSeconds(-1);
                s.Users[0].Credentials.Add(new Card { Id = 104, Name = "GIMNASIO", UIDA = "04A2B3C4D5E6FA", State = 1, ModifiedDate = DateTime.Now });
            });
            Tap("pull to refresh");
            WaitFor(() => Shows("GIMNASIO"), "the list after the renewal");
            // A fresh AppUserManager reads the user from the local database, so this checks that
            // the renewed token was stored, not only held in App.CurrenUser.
            Assert.NotEqual(token, new AppUserManager().GetUserData().Token);
        }

        [Fact]
        public void ReplacedDeviceCodeSignsOut()
        {
            SignedInWithCards();
            // Signing the same user in from outside the app with another DeviceLoginCode replaces
            // the code the app holds; BaseAddress already ends in a slash, so the path is appended
            // directly.
            var body = "{\"UserName\":\"ana@example.com\",\"Password\":\"secreto1\",\"DeviceLoginCode\":\"otro\"}";
            new HttpClient().PostAsync(HttpService.BaseAddress + "account/login", new StringContent(body, Encoding.UTF8, "application/json")).Wait();
            // The next refresh must treat the replaced code as a sign-out: back to LoginPage with
            // the stored user removed.
            Tap("pull to refresh");
            WaitForPage<LoginPage>();
            Assert.Null(new AppUserManager().GetUserData());
        }

        [Fact]
        public void BluetoothRefusedWithoutPermissionOrRadio()
        {
            // The reader is added before sign-in so it is present for any scan; Session leaves
            // Granted false, and AnswerYes false makes the permission request be refused.
            CrossBluetoothLE.Radio.Readers.Add(new Reader("Lector 1", -60));
            Platform.Permissions.AnswerYes = false;
            SignedInWithCards();
            Tap("OFICINA CENTRAL");
            WaitForPage<AccessTagHandlePage>();
            // With the request refused the card page shows the disabled icon even though the radio
            // is on; JobTests sees BlueIcon with AnswerYes left true.
            Assert.Equal("DisabledBluetooth", ViewModel<AccessTagHandlePageViewModel>().BluetoothIcon);
            Tap("Usar Bluethooth");
            WaitFor(() => Platform.Alerts.Any(a => a.StartsWith("[Permisos denegados]")), "the permission dialog");

            // Granting the permission and switching the radio off moves the refusal to the radio
            // check, so the second tap gets the Bluetooth-off dialog.
            Platform.Permissions.Granted = true;
            CrossBluetoothLE.Radio.State = BluetoothState.Off;
            Tap("Usar Bluethooth");
            WaitFor(() => Platform.Alerts.Any(a => a.StartsWith("[Bluetooth apagado]")), "the radio dialog");
            // Neither refusal may reach the reader: no UIDA was sent to it.
            Assert.Empty(CrossBluetoothLE.Radio.Readers[0].Openings);
        }

        [Fact]
        public void ReaderWithoutTheServiceIsSkipped()
        {
            // The reader built with false has the stronger signal (-40 against -70), so opening
            // the weaker one shows it was skipped rather than outranked.
            var reader = new Reader("Lector 1", -70);
            CrossBluetoothLE.Radio.Readers.AddRange(new[] { new Reader("Otro equipo", -40, false), reader });
            SignedInWithCards();
            Tap("ESTACIONAMIENTO");
            WaitForPage<AccessTagHandlePage>();
            Tap("Usar Bluethooth");
            // The UIDA checked here is the ESTACIONAMIENTO card's, not the OFICINA CENTRAL value
            // used elsewhere.
            WaitFor(() => reader.Openings.Contains("04A2B3C4D5E6F8"), "the reader with the service opened");
        }

        [Fact]
        public void FailedScanOrReaderLeavesTheNextTryWorking()
        {
            // The failing reader has the stronger signal (-40), so it is tried before the working
            // one.
            var broken = new Reader("Lector 2", -40) { Fails = true };
            var reader = new Reader("Lector 1", -60);
            CrossBluetoothLE.Radio.Readers.AddRange(new[] { broken, reader });
            SignedInWithCards();
            Tap("OFICINA CENTRAL");
            WaitForPage<AccessTagHandlePage>();
            Tap("Usar Bluethooth");
            // Turning the radio off right after the tap stops the scan that the tap started, which
            // must end in the error alert rather than leave the page waiting.
            CrossBluetoothLE.Radio.State = BluetoothState.Off;
            WaitForAlert("[error] The scan stopped: Bluetooth was turned off");

            // Once the radio is back, a new tap must work again: it gets past the failing reader
            // and opens the -60 one.
            CrossBluetoothLE.Radio.State = BluetoothState.On;
            Tap("Usar Bluethooth");
            WaitFor(() => reader.Openings.Contains("04A2B3C4D5E6F7"), "the reader after the failing one opened");
            WaitFor(() => !ViewModel<AccessTagHandlePageViewModel>().Opening, "the end of the handshake");
            // No connection may stay open once the handshake has ended.
            Assert.Empty(CrossBluetoothLE.Radio.ConnectedDevices);
        }

        [Fact]
        public void SavedReaderThatCannotServeFallsBackToAScan()
        {
            var other = new Reader("Otro equipo", -40, false);
            var reader = new Reader("Lector 1", -60);
            CrossBluetoothLE.Radio.Readers.AddRange(new[] { other, reader });
            SignedInWithCards();
            Tap("OFICINA CENTRAL");
            WaitForPage<AccessTagHandlePage>();
            // The view model is driven directly so DeviceId can be set before each UseBlueToot
            // call, which a tap could not do.
            var card = ViewModel<AccessTagHandlePageViewModel>();

            // Pointing the saved device at the reader without the service makes a direct
            // connection useless; the other reader must still be opened through a scan, with no
            // connection left open afterwards.
            card.Credential.DeviceId = other.Id.ToString();
            card.UseBlueToot();
            WaitFor(() => reader.Openings.Count == 1 && CrossBluetoothLE.Radio.ConnectedDevices.Count == 0, "the scanned reader opened");

            // A random Guid names no known device, the second fallback case; a count of two proves
            // a new opening rather than the first one seen again.
            card.Credential.DeviceId = Guid.NewGuid().ToString();
            card.UseBlueToot();
            WaitFor(() => reader.Openings.Count == 2, "the scanned reader opened again");
        }
    }
}
