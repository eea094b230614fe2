/*
 * Provides the harness every UI test derives from. Its constructor starts a private AccessServer
 * and resets the static app state, Start launches App on Platform, and text-based helpers drive
 * the drawn Screen. Tap and Type both go through Find, which polls Screen.Draw for a numbered line
 * and sends that number to Screen.Run; Shows and the Wait helpers poll the same drawing or
 * Platform.Alerts. Because this state is static and reset for every test, tests cannot run in
 * parallel. Dispose stops the server at the end of each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using BLEExample.Data;
using BLEExample.Host;
using BLEExample.Server;
using BLEExample.Services;
using Microsoft.AspNetCore.Builder;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Xamarin.Forms;
using Xunit;

namespace BLEExample.Tests
{
    /// <summary>
    /// One run of the app as the stand-in head starts it, against a server stand-in of its own on
    /// a free loopback port with a fresh data file, and a fresh local database.
    /// </summary>
    public abstract class Session : IDisposable
    {
        /// <summary>
        /// The static constructor runs Platform.Init once per process, before the first test
        /// instance is built.
        /// </summary>
        static Session() => Platform.Init();

        readonly WebApplication server;
        protected readonly string DataFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        protected Screen Screen;

        protected Session()
        {
            // Port 0 lets the system choose a free loopback port, so the real address is read back
            // from server.Urls after the start.
            server = AccessServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", DataFile });
            server.StartAsync().GetAwaiter().GetResult();
            // The trailing slash lets callers append paths such as account/login directly.
            HttpService.BaseAddress = server.Urls.First() + "/";
            // Each test gets its own database file, so stored users and cards never carry over.
            LocalDatabase.DatabasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3");
            CrossBluetoothLE.Radio.Readers.Clear();
            CrossBluetoothLE.Radio.State = BluetoothState.On;
            // Permission starts ungranted with a yes answer pending, and the radio on with no
            // readers; tests change these before signing in.
            Platform.Permissions.Granted = false;
            Platform.Permissions.AnswerYes = true;
            // Locked on the same object that WaitForAlert locks while reading.
            lock (Platform.Alerts)
                Platform.Alerts.Clear();
        }

        public void Dispose() => StopServer();

        protected void StopServer() => server.StopAsync().GetAwaiter().GetResult();

        protected void Start()
        {
            // Each Start builds a new App and Screen, so calling it twice in one test restarts the
            // app against the same server and database.
            var app = new App();
            Screen = new Screen(app);
            Platform.Run(app);
        }

        /// <summary>
        /// Screen is null until Start runs, so reading Shown earlier throws a
        /// NullReferenceException.
        /// </summary>
        protected Page Shown => Screen.ShownPage;

        protected void SignIn(string user = "ana@example.com", string password = "secreto1")
        {
            Type("Usuario", user);
            Type("Contraseña", password);
            Tap("<Iniciar sesión>");
        }

        protected void SignedInWithCards()
        {
            Start();
            SignIn();
            WaitForPage<MainPage>();
            WaitFor(() => Shows("OFICINA CENTRAL"), "the cards");
        }

        protected T ViewModel<T>() => (T)Shown.BindingContext;

        /// <summary>
        /// Taps the first element whose text holds the given text.
        /// </summary>
        protected void Tap(string text) => Screen.Run(Find(text).ToString());

        /// <summary>
        /// Finds the element whose line holds "[placeholder:" and sends its number, a space and the
        /// text, e.g. "4 secreto1" for an element numbered 4.
        /// </summary>
        protected void Type(string placeholder, string text) => Screen.Run(Find("[" + placeholder + ":") + " " + text);

        protected bool Shows(string text) => Screen.Draw().Contains(text);

        int Find(string text)
        {
            int number = 0;
            WaitFor(() =>
            {
                // Expects lines such as "3. <Iniciar sesión>": the text after the first ". " is
                // searched and the number before the first dot is parsed; the first matching line
                // wins, and polling goes on until one parses.
                var line = Screen.Draw().Split('\n').FirstOrDefault(l => l.Contains(". ") && l.Substring(l.IndexOf(". ") + 2).Contains(text));
                return line != null && int.TryParse(line.Substring(0, line.IndexOf('.')), out number);
            }, "an element " + text);
            return number;
        }

        protected static void WaitFor(Func<bool> done, string what)
        {
            // done is checked before each 50 ms sleep, so a condition already true returns at
            // once, and one that stays false throws after a little more than 10 s.
            for (var waited = 0; !done(); waited += 50)
            {
                if (waited > 10000)
                    throw new TimeoutException("waited for " + what);
                Thread.Sleep(50);
            }
        }

        protected void WaitForPage<T>() where T : Page => WaitFor(() => Shown is T, typeof(T).Name);

        protected void WaitForAlert(string text)
        {
            WaitFor(() => { lock (Platform.Alerts) return Platform.Alerts.Contains(text); }, text);
        }

        /// <summary>
        /// Deserialises the data file anew on each read, so it shows what the file holds at that
        /// moment.
        /// </summary>
        protected Store ServerData => JsonSerializer.Deserialize<Store>(File.ReadAllText(DataFile));

        /// <summary>
        /// Changes the server's data file as an administrator would.
        /// </summary>
        protected void EditServer(Action<Store> edit)
        {
            // The whole store is read, edited and written back in one go.
            var store = ServerData;
            edit(store);
            File.WriteAllText(DataFile, JsonSerializer.Serialize(store));
        }
    }
}
