// Stand-in for the phone's Bluetooth radio and the door readers in range (Plugin.BLE is not served
// and this machine has no radio). The head or a test sets State and Readers; each Reader answers
// the handshake of shared/DESIGN.md and records the doors it opened. The radio keeps the
// connected readers; a scan fails when the radio goes off during it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static Radio Radio { get; } = new Radio();
        public static IBluetoothLE Current => Radio;
    }

    public class Radio : IBluetoothLE, IAdapter
    {
        BluetoothState state = BluetoothState.On;
        CancellationTokenSource scan;

        public event EventHandler<BluetoothStateChangedArgs> StateChanged;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler ScanTimeoutElapsed;

        public List<Reader> Readers { get; } = new List<Reader>();
        public List<IDevice> ConnectedDevices { get; } = new List<IDevice>();
        public IAdapter Adapter => this;
        public bool IsOn => State == BluetoothState.On;
        public int ScanTimeout { get; set; } = 10000;
        public ScanMode ScanMode { get; set; }

        public BluetoothState State
        {
            get => state;
            set
            {
                var old = state;
                state = value;
                if (old != value)
                    StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, value));
            }
        }

        public async Task StartScanningForDevicesAsync(ScanFilterOptions scanFilterOptions, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            scan = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            var token = scan.Token;
            var services = scanFilterOptions?.ServiceUuids ?? new Guid[0];
            // Every matching reader is reported at once, before the wait, always with its fixed
            // Rssi. The package's adapter instead reports devices as advertisements arrive.
            // ScanMode and allowDuplicatesKey are ignored here.
            foreach (var reader in Readers.ToList())
            {
                if (IsOn && (services.Length == 0 || (reader.HasService && services.Contains(Reader.ServiceId)))
                    && (deviceFilter == null || deviceFilter(reader)))
                    DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = reader });
            }
            try
            {
                await Task.Delay(ScanTimeout, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            if (!IsOn)
                throw new InvalidOperationException("The scan stopped: Bluetooth was turned off");
            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        }

        public Task StopScanningForDevicesAsync()
        {
            scan?.Cancel();
            return Task.CompletedTask;
        }

        public Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            // The cancellation token and connect parameters are ignored, and the connection is
            // immediate. A missing reader throws before any task is returned, while the package's
            // async method fails through the awaited task.
            var reader = IsOn ? Readers.FirstOrDefault(r => r.Id == deviceGuid) : null;
            if (reader == null)
                throw new DeviceConnectionException("The device is not in range");
            lock (ConnectedDevices)
                if (!ConnectedDevices.Contains(reader))
                    ConnectedDevices.Add(reader);
            return Task.FromResult<IDevice>(reader);
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            // Only the list entry is removed and no disconnect event is raised, unlike the
            // package's adapter, which raises DeviceDisconnected.
            lock (ConnectedDevices)
                ConnectedDevices.Remove(device);
            return Task.CompletedTask;
        }
    }

    public class Reader : IDevice, IService
    {
        public static readonly Guid ServiceId = Guid.Parse("87b1de8d-e7cb-4ea8-a8e4-290209522c83");
        static readonly Guid IdCharacteristic = Guid.Parse("e68a5c09-aef8-4447-8f10-f3339898dee9");
        static readonly Guid RxCharacteristic = Guid.Parse("540810C2-D573-11E5-AB30-625662870761");
        static readonly Guid TxCharacteristic = Guid.Parse("54080BD6-D573-11E5-AB30-625662870761");

        string uida;
        byte[] challenge;
        byte[] result;

        public Reader(string name, int rssi, bool hasService = true)
        {
            Name = name;
            Rssi = rssi;
            HasService = hasService;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public int Rssi { get; }
        public bool HasService { get; }
        /// <summary>
        /// Set, the reader fails every read, as one that drops out mid-handshake.
        /// </summary>
        public bool Fails { get; set; }
        public List<string> Openings { get; } = new List<string>();

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
            => Task.FromResult<IService>(HasService && id == ServiceId ? this : null);

        public Task<IReadOnlyList<ICharacteristic>> GetCharacteristicsAsync()
            => Task.FromResult<IReadOnlyList<ICharacteristic>>(new ICharacteristic[]
            {
                new Characteristic(IdCharacteristic, false, data => { uida = Encoding.UTF8.GetString(data); result = null; }),
                new Characteristic(RxCharacteristic, true, null, Read),
                new Characteristic(TxCharacteristic, false, Answer),
            });

        byte[] Read()
        {
            if (Fails)
                throw new InvalidOperationException(Name + " did not answer the read");
            if (result != null)
            {
                var answer = result;
                result = null;
                return answer;
            }
            challenge = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(challenge);
            return challenge;
        }

        void Answer(byte[] data)
        {
            byte[] expected;
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(uida ?? "")))
                expected = hmac.ComputeHash(challenge ?? new byte[0]);
            var granted = uida != null && challenge != null && expected.SequenceEqual(data);
            challenge = null;
            result = new byte[] { (byte)(granted ? 1 : 0) };
            if (granted)
            {
                Console.WriteLine(Name + ": acceso concedido a " + uida);
                lock (Openings)
                    Openings.Add(uida);
            }
        }

        class Characteristic : ICharacteristic
        {
            readonly Action<byte[]> write;
            readonly Func<byte[]> read;

            public Characteristic(Guid id, bool canRead, Action<byte[]> write, Func<byte[]> read = null)
            {
                Id = id;
                CanRead = canRead;
                this.write = write;
                this.read = read;
            }

            public Guid Id { get; }
            public bool CanRead { get; }
            public bool CanWrite => write != null;

            /// <summary>
            /// The token is ignored and the read runs synchronously, so a failing reader's
            /// exception is thrown directly rather than through the returned task.
            /// </summary>
            public Task<byte[]> ReadAsync(CancellationToken cancellationToken = default) => Task.FromResult(read());

            public Task<bool> WriteAsync(byte[] data, CancellationToken cancellationToken = default)
            {
                write(data);
                return Task.FromResult(true);
            }
        }
    }
}
