// The start: stands in for the Android head's launch. Reads the settings from the environment,
// starts App on the platform stand-in and runs the text screen until the end of input.
using System;
using BLEExample.Host;
using BLEExample.Services;
using Plugin.BLE;
using Plugin.BLE.Abstractions;

HttpService.BaseAddress = Environment.GetEnvironmentVariable("BLEEXAMPLE_API") ?? "http://127.0.0.1:5000/";
var readers = Environment.GetEnvironmentVariable("BLE_READERS") ?? "Lector 1:-60";
foreach (var reader in readers.Split(';', StringSplitOptions.RemoveEmptyEntries))
{
    var parts = reader.Split(':');
    CrossBluetoothLE.Radio.Readers.Add(new Reader(parts[0], int.Parse(parts[1])));
}
if (Environment.GetEnvironmentVariable("BLE_OFF") == "1")
    CrossBluetoothLE.Radio.State = BluetoothState.Off;

Platform.Init();
var app = new BLEExample.App();
var screen = new Screen(app);
Platform.PageShown += () => Console.Write(screen.Draw());
Platform.Run(app);
string line;
while ((line = Console.ReadLine()) != null)
{
    screen.Run(line);
    Console.Write(screen.Draw());
}
