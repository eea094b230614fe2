// Stand-in for the access-control web API that the app calls (the real server can't be had
// here). Users, cards, device codes and tokens live in one JSON file (--data), read at each
// request and written after each change; a missing file is created from seed.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace BLEExample.Server
{
    public class Card
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string NumberId { get; set; }
        public string UIDA { get; set; }
        public int State { get; set; }
        public DateTime AddedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
    }

    public class User
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Lastname { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DeviceLoginCode { get; set; }
        public string Token { get; set; }
        public DateTime TokenExpires { get; set; }
        public List<Card> Credentials { get; set; } = new List<Card>();
    }

    public class Store
    {
        public List<User> Users { get; set; } = new List<User>();
    }

    /// <summary>
    /// Request body of the account calls.
    /// </summary>
    public class Account
    {
        public string Name { get; set; }
        public string Lastname { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public string DeviceLoginCode { get; set; }
    }

    public static class AccessServer
    {
        static readonly JsonSerializerOptions FileJson = new JsonSerializerOptions { WriteIndented = true };
        static readonly object FileLock = new object();

        public static void Main(string[] args) => Build(args).Run();

        /// <summary>
        /// The server with its settings: --urls, --data FILE, --token-seconds N.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            if (app.Urls.Count == 0 && builder.Configuration["urls"] == null)
                app.Urls.Add("http://127.0.0.1:5000");
            var dataFile = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
            var tokenSeconds = int.Parse(builder.Configuration["token-seconds"] ?? "3600");

            // Runs change on the state read from the file and writes it back when it returns true.
            IResult WithStore(Func<Store, (bool Changed, IResult Result)> change)
            {
                lock (FileLock)
                {
                    if (!File.Exists(dataFile))
                        File.Copy(Path.Combine(AppContext.BaseDirectory, "seed.json"), dataFile);
                    var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(dataFile));
                    var (changed, result) = change(store);
                    if (changed)
                        File.WriteAllText(dataFile, JsonSerializer.Serialize(store, FileJson));
                    return result;
                }
            }

            IResult Reply(object data = null, bool error = false, string message = null, int status = 200)
                => Results.Json(new { Error = error, Message = message, Data = data }, statusCode: status);

            string NewToken(User user)
            {
                user.Token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                user.TokenExpires = DateTime.UtcNow.AddSeconds(tokenSeconds);
                return user.Token;
            }

            // Like WithStore, for the user whose token the request carries; 401 without one.
            IResult WithUser(HttpRequest request, Func<Store, User, (bool Changed, IResult Result)> change) => WithStore(store =>
            {
                var header = request.Headers.Authorization.ToString();
                var token = header.StartsWith("Bearer ") ? header.Substring(7) : null;
                var user = store.Users.FirstOrDefault(u => token != null && u.Token == token && u.TokenExpires > DateTime.UtcNow);
                return user == null ? (false, Reply(error: true, message: "Sesión no válida", status: 401)) : change(store, user);
            });

            IResult Cards(HttpRequest request, string code, DateTime from) => WithUser(request, (store, user) =>
            {
                if (user.DeviceLoginCode != code)
                    return (false, Reply(new { IsDeviceLoginCodeOk = false }));
                var cards = user.Credentials.Where(c => c.ModifiedDate >= from).ToList();
                return (false, cards.Count == 0 ? Results.NoContent() : Reply(new { IsDeviceLoginCodeOk = true, Credentials = cards }));
            });

            app.MapPost("account/login", (Account body) => WithStore(store =>
            {
                var user = store.Users.FirstOrDefault(u => u.UserName == body.UserName && u.Password == body.Password);
                if (user == null)
                    return (false, Reply(error: true, message: "Usuario o contraseña incorrectos"));
                user.DeviceLoginCode = body.DeviceLoginCode;
                NewToken(user);
                return (true, Reply(new { user.Id, user.Name, user.UserName, user.Token, user.DeviceLoginCode }));
            }));

            app.MapPost("account/pre-register", (Account body) => WithStore(store =>
            {
                if (store.Users.Any(u => u.UserName == body.Email))
                    return (false, Reply(error: true, message: "El correo ya está registrado"));
                store.Users.Add(new User
                {
                    Id = store.Users.Select(u => u.Id).DefaultIfEmpty(0).Max() + 1,
                    Name = body.Name,
                    Lastname = body.Lastname,
                    UserName = body.Email,
                    Password = body.Password,
                });
                return (true, Reply());
            }));

            app.MapPost("account/forgot-pass", (Account body, HttpRequest request) => WithStore(store =>
            {
                if (!store.Users.Any(u => u.UserName == body.Email))
                    return (false, Reply(error: true, message: "Correo no encontrado", status: 404));
                var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                Console.WriteLine($"Enlace para restablecer la contraseña de {body.Email}: {request.Scheme}://{request.Host}/account/reset/{code}");
                return (false, Reply());
            }));

            app.MapPost("account/restore-pass", (Account body, HttpRequest request) => WithUser(request, (store, user) =>
            {
                if (user.Password != body.Password)
                    return (false, Reply(error: true, message: "La contraseña actual no es correcta"));
                if (body.NewPassword != body.ConfirmPassword)
                    return (false, Reply(error: true, message: "La contraseña no coincide"));
                user.Password = body.NewPassword;
                return (true, Reply());
            }));

            app.MapPost("account/renew-token", (Account body) => WithStore(store =>
            {
                var user = store.Users.FirstOrDefault(u => u.UserName == body.UserName && u.DeviceLoginCode != null && u.DeviceLoginCode == body.DeviceLoginCode);
                if (user == null)
                    return (false, Reply(error: true, message: "El dispositivo ya no es válido"));
                return (true, Reply(new { Token = NewToken(user) }));
            }));

            app.MapGet("credentials/{code}", (string code, HttpRequest request) => Cards(request, code, DateTime.MinValue));

            app.MapGet("credentials/new/{code}/{date}", (string code, string date, HttpRequest request) =>
                Cards(request, code, DateTime.ParseExact(date, "yyyyMMddHHmmss", CultureInfo.InvariantCulture)));

            app.MapDelete("credentials/enroll/{id}", (long id, HttpRequest request) => WithUser(request, (store, user) =>
            {
                var removed = user.Credentials.RemoveAll(c => c.Id == id && c.State == 2);
                return (removed > 0, removed > 0 ? Reply() : Reply(error: true, message: "Tarjeta no encontrada", status: 404));
            }));

            return app;
        }
    }
}
