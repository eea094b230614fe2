/*
 * Runs the Bluetooth LE side of a page that opens an access reader with a stored credential. The
 * constructor checks permission, sets up the shared adapter for a short scan filtered by service,
 * and keeps BluetoothIcon and BluetoothOpacity in step with the adapter state. CheckForScan leads
 * to OnScan, which fills DeviceList and passes it to ConectBlueToothDevice. ConectBlueToot runs
 * the same exchange with SelectedDevice, and UseBlueToot with the reader id saved in the
 * credential, falling back to a scan in several failure cases. Each path writes the UIDA, reads a
 * challenge, writes BleProtocol's response and reads again, sharing the Opening flag and the
 * token-source fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using BLEExample.Helpers;
using BLEExample.Models;
using BLEExample.Services;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading;
using Plugin.BLE.Abstractions.Exceptions;
using Xamarin.Forms;

namespace BLEExample.ViewModels {
    public class AccessTagHandlePageViewModel : BaseViewModel
    {
        public double BluetoothOpacity
        {
            get { return bluetoothOpacity; }
            set { SetProperty(ref bluetoothOpacity, value); }
        }
        public string BluetoothIcon
        {
            get { return bluetoothIcon; }
            set { SetProperty(ref bluetoothIcon, value); }
        }
        public string QrCode {
            get { return qrCode; }
            set { SetProperty(ref qrCode, value); }
        }
        public Boolean Opening {
            get { return opening; }
            set { SetProperty(ref opening, value); }
        }
        public string ColorFrame {
            get { return colorFrame; }
            set { SetProperty(ref colorFrame, value); }
        }
        /// <summary>
        /// Filled by the DeviceDiscovered handler during a scan and replaced by an RSSI-sorted copy
        /// when the scan times out. ConectBlueToothDevice walks it in list order.
        /// </summary>
        public List<IDevice> DeviceList {
            get { return deviceList; }
            set { SetProperty(ref deviceList, value); }
        }
        public List<IDevice> DeviceCollection {
            get { return _deviceCollection; }
            set { SetProperty(ref _deviceCollection, value); }
        }
        /// <summary>
        /// Only ConectBlueToot reads this, and a null value makes that method skip the whole
        /// exchange.
        /// </summary>
        public IDevice SelectedDevice {
            get; set;
        }
        public CredentialModel Credential {
            get; set;
        }
        public ICommand OnScanCommand
        {
            get;
            set;
        }
        public ICommand UseBlueTootCommand {
            get; set;
        }
        public ICommand ConnectBlueTootCommand {
            get; set;
        }
        public IDialogService Dialog {
            get;set;
        }

        /// <summary>
        /// Number of one-second ticks TimeOut's timer waits before its timeout branch runs. With
        /// _timeCount starting at 1, the branch runs on the fifth tick.
        /// </summary>
        private int _timeOut = 5; 
        private BleProtocol bleProtocol;
        private int _timeCount;
        private bool _allowTimer;
        private string _state;
        /// <summary>
        /// Each handshake step gets its own token source, and all three connection methods share
        /// these fields. A step creates a new source before it starts, and the catch and finally
        /// blocks cancel whichever sources were created last.
        /// </summary>
        private CancellationTokenSource cancellationTokenConnect;
        private CancellationTokenSource cancellationToken_S;
        private CancellationTokenSource cancellationToken_ID;
        private CancellationTokenSource cancellationToken_RX;
        private CancellationTokenSource cancellationToken_TX;
        /// <summary>
        /// The service UUID serves both as the scan filter and as the service looked up after
        /// connecting. The ID, RX and TX values identify characteristics inside that service.
        /// </summary>
        private const string UUID_S = "87b1de8d-e7cb-4ea8-a8e4-290209522c83";
        private const string UUID_ID = "e68a5c09-aef8-4447-8f10-f3339898dee9";
        private const string UUID_RX = "540810C2-D573-11E5-AB30-625662870761";
        private const string UUID_TX = "54080BD6-D573-11E5-AB30-625662870761";
        private IAdapter Adapter;
        private IBluetoothLE Ble;
        private List<IDevice> deviceList;
        private List<IDevice> _deviceCollection;
        private ScanFilterOptions _scanFilterOptions;
        private string qrCode;
        private Boolean opening;
        private string colorFrame;
        private string bluetoothIcon;
        /// <summary>
        /// Holds the permission check result from the constructor. Only CheckForScan refreshes it,
        /// and only while it is false.
        /// </summary>
        private bool bluetoothPermission;
        private IPermissionsService permissionsService;
        private double bluetoothOpacity;
        /// <summary>
        /// Credential must not be null: the QR code line dereferences it, so a null credential
        /// makes construction throw.
        /// </summary>
        public AccessTagHandlePageViewModel(CredentialModel credential, IDialogService dialog)
        {
            Credential = credential;
            Dialog = dialog;
            QrCode = "MACE:" + Credential.UIDA;
            ColorFrame = "#ffffff";
            
            bleProtocol = new BleProtocol();
            Opening = false;
            _timeCount = 1;
            _allowTimer = false;
            DeviceList = new List<IDevice>();
            UseBlueTootCommand = new Command(CheckForScan);
            OnScanCommand = new Command(OnScan);
            ConnectBlueTootCommand = new Command(ConectBlueToot);
            // Resolved through DependencyService, so the platform project supplies the check. The
            // result is cached and not read again here.
            permissionsService = DependencyService.Get<IPermissionsService>();
            bluetoothPermission = permissionsService.CheckPermissions();
            // This must run before CheckForBluetoothState, which reads Ble and would fail while it
            // is still null.
            InitBluetooh();
            CheckForBluetoothState();
        }

        /// <summary>
        /// Binds the shared adapter and hooks its scan events. These handlers write into whatever
        /// list DeviceList holds at the time, so OnScan only has to swap in a new list before each
        /// scan.
        /// </summary>
        private void InitBluetooh() {

            _scanFilterOptions = new ScanFilterOptions();
            // Limits scan results to devices that advertise the reader service, so DeviceList
            // holds only candidate readers.
            _scanFilterOptions.ServiceUuids = new Guid[] { Guid.Parse(UUID_S) };

            Ble = CrossBluetoothLE.Current;
            Adapter = CrossBluetoothLE.Current.Adapter;

            // The timeout is in milliseconds, so each scan runs for about 1.5 seconds in the
            // low-power scan mode.
            Adapter.ScanTimeout = 1500;
            Adapter.ScanMode = ScanMode.LowPower;

            // Replaces DeviceList with a copy sorted strongest signal first. For example, a reader
            // at -40 comes before one at -75, so a loop that reads the list after this point tries
            // the nearer reader first.
            Adapter.ScanTimeoutElapsed += (object sender, EventArgs args) => {
                DeviceList = DeviceList.OrderByDescending(x => x.Rssi).ToList();
                Adapter.StopScanningForDevicesAsync();
            };

            Adapter.DeviceDiscovered += (s, a) => {
                // A device reported more than once during a scan is kept a single time.
                if (!DeviceList.Contains(a.Device))
                {
                    DeviceList.Add(a.Device);
                }
            };
        }
        /// <summary>
        /// Passes CheckForScan as the callback to run after the token check and error as the
        /// failure callback.
        /// </summary>
        public void RenovarToken()
        {
            App.Logout.CheckToken(CheckForScan,error);
        }
        /// <summary>
        /// Sets the initial icon and subscribes to adapter state changes. The constructor calls it
        /// once, and each further call would add another handler.
        /// </summary>
        public void CheckForBluetoothState()
        {

            // Only the adapter state counts here; permission is not re-checked. States other than
            // On and Off leave the icon as it was.
            Ble.StateChanged += (object sender, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs arg) => {
                switch (arg.NewState)
                {
                    case BluetoothState.On:
                        BluetoothIcon = "BlueIcon";
                        BluetoothOpacity = 1;
                        break;
                    case BluetoothState.Off:
                        BluetoothIcon = "DisabledBluetooth";
                        BluetoothOpacity = 0.6;
                        break;
                    default:
                        break;
                }

            };
            // The icon starts enabled only when the adapter is on and permission was granted;
            // either one missing shows the disabled icon at 0.6 opacity.
            if (Ble.IsOn && bluetoothPermission)
            {
                BluetoothIcon = "BlueIcon";
                BluetoothOpacity = 1;              
            }
            else
            {
                BluetoothIcon = "DisabledBluetooth";
                BluetoothOpacity = 0.6;
            }

        }
        /// <summary>
        /// Entry point for the scan button. It gets permission first, then checks the adapter, and
        /// scans only when both pass.
        /// </summary>
        public void CheckForScan()
        {
            if (!bluetoothPermission)
            {
                // Permission granted since the constructor ran is picked up here, and the icon is
                // switched on without waiting for a state change.
                bluetoothPermission = permissionsService.CheckPermissions();
                if (!bluetoothPermission)
                {
                    Dialog.ShowMessage("Para usar esta funcion es necesario conceder los permisos solicitados, vaya a las configuraciones de su equipo en la seccion de aplicaciones y active los permisos de bluetooth para esta aplicación", "Permisos denegados");
                    return;
                }
                BluetoothIcon = "BlueIcon";
                BluetoothOpacity = 1;
            }
            // An adapter that is off shows a message and does not scan, even though permission was
            // just confirmed.
            if(!Ble.IsOn)
            {
                Dialog.ShowMessage("Por favor active el bleutooh para poder usar esta función", "Bluetooth apagado");
            }
            else
            {
                // Marks the scan path for TimeOut's state switch, and turns off its countdown.
                _state = "scan";
                _allowTimer = false;
                OnScan();
            }



        }
        /// <summary>
        /// Ignores the code it receives, so a failed token renewal through RenovarToken shows
        /// nothing to the user.
        /// </summary>
        public void error(int error) { }
        /// <summary>
        /// Starts a filtered scan into a fresh DeviceList, then hands the results to
        /// ConectBlueToothDevice. When the adapter is not on, it does nothing.
        /// </summary>
        public async void OnScan()
        {
            try
            {

                // Opening is the guard against running scans or connections at the same time. It
                // stays true until ConectBlueToothDevice's finally, or a failed scan, resets it.
                if (Ble.State == BluetoothState.On && Opening == false)
                {
                    Opening = true;
                    // A new list replaces the old one, so results from an earlier scan are never
                    // reused.
                    DeviceList = new List<IDevice>();

                    // Passing null adds no predicate beyond the service filter. The await lets the
                    // scan run before the connection loop starts.
                    await Adapter.StartScanningForDevicesAsync(_scanFilterOptions, null, false);

                    //Conecta a los dispositivos
                    ConectBlueToothDevice();
                }

            }
            catch (Exception exception)
            {
                // Clearing the flag after a failed scan lets the next button press start a new
                // attempt.
                Opening = false;
                await this.Dialog.ShowMessage(exception.Message, "error");
            }
        }

        /// <summary>
        /// Tries each scanned reader in turn and stops at the first one that completes the full
        /// exchange. A reader missing the service, a characteristic or a needed permission is
        /// disconnected, and the loop moves on. Opening is cleared in the finally block only after
        /// the loop ends, so no new scan can start while readers are still being tried.
        /// </summary>
        public async void ConectBlueToothDevice()
        {
            try
            {
                if (DeviceList != null)
                {
                    // A scan that found nothing skips the loop, and the finally block just clears
                    // Opening.
                    if (DeviceList.Count >= 1)
                    {
                        

                        foreach (var d in DeviceList)
                        {

                            // A null credential makes every device be skipped without connecting.
                            if (Credential != null)
                            {
                                try
                                {
                                    // A new source for each device, so a cancel from an earlier
                                    // reader does not carry over to this connection.
                                    cancellationTokenConnect = new CancellationTokenSource();
                                    //Conecta a uno de la lista de los elementos del Scan Device
                                    var DispositivoConectado = await Plugin.BLE.CrossBluetoothLE.Current.Adapter.ConnectToKnownDeviceAsync(d.Id, default(ConnectParameters), cancellationTokenConnect.Token);

                                    // A null result skips the exchange for this device entirely;
                                    // there is nothing to disconnect.
                                    if (DispositivoConectado != null)
                                    {
                                        cancellationToken_S = new CancellationTokenSource();

                                        // The service lookup uses the same UUID as the scan
                                        // filter.
                                        var service = await DispositivoConectado.GetServiceAsync(Guid.Parse(UUID_S), cancellationToken_S.Token);

                                        if (service != null)
                                        {
                                            //Almacena las caracteristicas.
                                            ICharacteristic characteristicID = null;
                                            ICharacteristic characteristicRX = null;
                                            ICharacteristic characteristicTX = null;

                                            // Finds the three characteristics by id. Any that are
                                            // absent stay null and stop the exchange at the
                                            // matching check below.
                                            foreach (ICharacteristic characteristic in await service.GetCharacteristicsAsync())
                                            {

                                                // Guid.Parse makes the comparison independent of
                                                // letter case, so the upper-case RX and TX constants
                                                // match as well as the lower-case ones.
                                                if (characteristic.Id == Guid.Parse(UUID_ID))
                                                {
                                                    characteristicID = characteristic;
                                                }

                                                if (characteristic.Id == Guid.Parse(UUID_RX))
                                                {
                                                    characteristicRX = characteristic;
                                                }

                                                if (characteristic.Id == Guid.Parse(UUID_TX))
                                                {
                                                    characteristicTX = characteristic;
                                                }
                                            }

                                            // The order is: write the UIDA to ID, read the
                                            // challenge from RX, write the response to TX, read RX
                                            // again. Each step needs the previous one to have
                                            // finished.
                                            if (characteristicID != null && characteristicID.CanWrite)
                                            {
                                                cancellationToken_ID = new CancellationTokenSource();

                                                // write UIDA
                                                await characteristicID.WriteAsync(bleProtocol.StringToBytes(Credential.UIDA), cancellationToken_ID.Token);


                                                // The challenge read from RX and the credential's
                                                // UIDA are the two inputs
                                                // BleProtocol.GenerateResponse uses to build the
                                                // reply.
                                                if (characteristicRX != null && characteristicRX.CanRead)
                                                {
                                                    cancellationToken_RX = new CancellationTokenSource();

                                                    //Read Challenge
                                                    var challenge = await characteristicRX.ReadAsync(cancellationToken_RX.Token);


                                                    //Generamos respuesta 
                                                    byte[] Answer = bleProtocol.GenerateResponse(challenge, Credential.UIDA);


                                                    // A reader without a writable TX gets no answer, and
                                                    // the flow drops to the disconnect below.
                                                    if (characteristicTX != null && characteristicTX.CanWrite)
                                                    {
                                                        cancellationToken_TX = new CancellationTokenSource();
                                                        //Write Answer
                                                        await characteristicTX.WriteAsync(Answer);
                                                    
                                                        // A new source for the second RX read; the challenge
                                                        // read's source is replaced in the same field.
                                                        cancellationToken_RX = new CancellationTokenSource();
                                                        await characteristicRX.ReadAsync(cancellationToken_RX.Token);

                                                        // Disconnects the reader that completed the
                                                        // exchange. The return then ends the loop, so no
                                                        // later reader in DeviceList is contacted.
                                                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(DispositivoConectado);
                                                        return;
                                                    }


                                                }

                                            }
                                        }
                                        // Reached when the service or a characteristic is missing
                                        // or lacks the needed property. The reader is
                                        // disconnected, and the loop tries the next device.
                                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(DispositivoConectado);
                                    }

                                }
                                catch
                                {
                                    // A reader that fails mid-handshake is disconnected, and
                                    // the next one is tried.
                                    await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(d);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Reached only for exceptions outside the per-device try, which already catches
                // every failure inside the loop. It clears Opening and cancels the last token
                // sources.
                Opening = false;
                
                if (cancellationTokenConnect != null)
                {
                    cancellationTokenConnect.Cancel();
                }

                if (cancellationToken_S != null)
                {
                    cancellationToken_S.Cancel();
                }

                if (cancellationToken_ID != null)
                {
                    cancellationToken_ID.Cancel();
                }

                if (cancellationToken_RX != null)
                {
                    cancellationToken_RX.Cancel();
                }

                if (cancellationToken_TX != null)
                {
                    cancellationToken_TX.Cancel();
                }
            }
            finally
            {
                // Runs after success, after a failure, and after an empty list alike, so Opening
                // never stays set once this method ends.
                Opening = false;
                
                if (cancellationTokenConnect != null)
                {
                    cancellationTokenConnect.Cancel();
                }

                if (cancellationToken_S != null)
                {
                    cancellationToken_S.Cancel();
                }

                if (cancellationToken_ID != null)
                {
                    cancellationToken_ID.Cancel();
                }

                if (cancellationToken_RX != null)
                {
                    cancellationToken_RX.Cancel();
                }

                if (cancellationToken_TX != null)
                {
                    cancellationToken_TX.Cancel();
                }
            }

        }

        /// <summary>
        /// Runs the same exchange as the scan loop, but against the device the user picked, and
        /// shows any error. Every connection that succeeds ends at the disconnect below, whether or
        /// not the exchange finished.
        /// </summary>
        public async void ConectBlueToot()
        {
            try
            {
                // A missing selection or credential makes the method do nothing; the finally block
                // still clears Opening.
                if (SelectedDevice != null && Credential!=null)
                {
                    cancellationTokenConnect = new CancellationTokenSource();
                    //Conecta a uno de la lista de los elementos del Scan Device
                    var DispositivoConectado = await Plugin.BLE.CrossBluetoothLE.Current.Adapter.ConnectToKnownDeviceAsync(SelectedDevice.Id, default(ConnectParameters), cancellationTokenConnect.Token);

                    if (DispositivoConectado != null)
                    {
                        cancellationToken_S = new CancellationTokenSource();

                        var service = await DispositivoConectado.GetServiceAsync(Guid.Parse(UUID_S), cancellationToken_S.Token);

                        if (service != null)
                        {
                            //Almacena las caracteristicas.
                            ICharacteristic characteristicID = null;
                            ICharacteristic characteristicRX = null;
                            ICharacteristic characteristicTX = null;

                            foreach (ICharacteristic characteristic in await service.GetCharacteristicsAsync())
                            {

                                if (characteristic.Id == Guid.Parse(UUID_ID))
                                {
                                    characteristicID = characteristic;
                                }

                                if (characteristic.Id == Guid.Parse(UUID_RX))
                                {
                                    characteristicRX = characteristic;
                                }

                                if (characteristic.Id == Guid.Parse(UUID_TX))
                                {
                                    characteristicTX = characteristic;
                                }
                            }

                            // The step order matches the scan loop: ID write, RX challenge read,
                            // TX answer write, second RX read.
                            if (characteristicID != null && characteristicID.CanWrite)
                            {
                                cancellationToken_ID = new CancellationTokenSource();

                                // write UIDA
                                await characteristicID.WriteAsync(bleProtocol.StringToBytes(Credential.UIDA), cancellationToken_ID.Token);


                                if (characteristicRX != null && characteristicRX.CanRead)
                                {
                                    cancellationToken_RX = new CancellationTokenSource();

                                    //Read Challenge
                                    var challenge = await characteristicRX.ReadAsync(cancellationToken_RX.Token);


                                    //Generamos respuesta 
                                    byte[] Answer = bleProtocol.GenerateResponse(challenge, Credential.UIDA);


                                    // Unlike the scan loop, the TX write here passes its own
                                    // token.
                                    if (characteristicTX != null && characteristicTX.CanWrite)
                                    {
                                        cancellationToken_TX = new CancellationTokenSource();
                                        //Write Answer
                                        await characteristicTX.WriteAsync(Answer, cancellationToken_TX.Token);
                                        
                                        cancellationToken_RX = new CancellationTokenSource();
                                        await characteristicRX.ReadAsync(cancellationToken_RX.Token);


                                       
                                    }


                                }

                            }

                             

                        }
                        // Covers both a finished exchange and one that stopped on a missing
                        // service or characteristic.
                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(DispositivoConectado);
                    }
                }
            }
            catch (Exception exception)
            {
                // On any failure the last token sources are cancelled and the selected device is
                // disconnected before the message is shown.
                Opening = false;
                
                if (cancellationTokenConnect != null)
                {
                    cancellationTokenConnect.Cancel();
                }

                if (cancellationToken_S != null)
                {
                    cancellationToken_S.Cancel();
                }

                if (cancellationToken_ID != null)
                {
                    cancellationToken_ID.Cancel();
                }

                if (cancellationToken_RX != null)
                {
                    cancellationToken_RX.Cancel();
                }

                if (cancellationToken_TX != null)
                {
                    cancellationToken_TX.Cancel();
                }
                // Disconnects by SelectedDevice rather than the connected instance, because the
                // connected one is scoped to the try block.
                await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(SelectedDevice);
                await Dialog.ShowMessage(exception.Message, "error");
            }
            finally
            {
                // Opening is cleared whether the exchange succeeded, stopped early, or threw.
                Opening = false;
                
                if (cancellationTokenConnect != null)
                {
                    cancellationTokenConnect.Cancel();
                }

                if (cancellationToken_S != null)
                {
                    cancellationToken_S.Cancel();
                }

                if (cancellationToken_ID != null)
                {
                    cancellationToken_ID.Cancel();
                }

                if (cancellationToken_RX != null)
                {
                    cancellationToken_RX.Cancel();
                }

                if (cancellationToken_TX != null)
                {
                    cancellationToken_TX.Cancel();
                }
            }

        }

        /// <summary>
        /// Connects straight to the reader id saved in the credential and runs the exchange. It
        /// falls back to OnScan when the connection returns null, when the reader lacks the
        /// service, or when a DeviceConnectionException is thrown.
        /// </summary>
        public async void UseBlueToot()
        {
            try
            {

                if (Credential != null)
                {
                    // Set before connecting, so OnScan or another direct attempt started meanwhile
                    // does not overlap this one.
                    Opening = true;
                    //Conecta a uno de la lista de los elementos del Scan Device
                    cancellationTokenConnect = new CancellationTokenSource();

                    // Credential.DeviceId must be a GUID string. Anything else makes Guid.Parse
                    // throw, which lands in the general catch and does not fall back to scanning.
                    var DispositivoConectado = await Plugin.BLE.CrossBluetoothLE.Current.Adapter.ConnectToKnownDeviceAsync(Guid.Parse(Credential.DeviceId), default(ConnectParameters), cancellationTokenConnect.Token);

                    if (DispositivoConectado != null)
                    {
                        cancellationToken_S = new CancellationTokenSource();

                        var service = await DispositivoConectado.GetServiceAsync(Guid.Parse(UUID_S), cancellationToken_S.Token);

                        if (service != null)
                        {
                            //Almacena las caracteristicas.
                            ICharacteristic characteristicID = null;
                            ICharacteristic characteristicRX = null;
                            ICharacteristic characteristicTX = null;

                            foreach (ICharacteristic characteristic in await service.GetCharacteristicsAsync())
                            {
                                if (characteristic.Id == Guid.Parse(UUID_ID))
                                {
                                    characteristicID = characteristic;
                                }

                                if (characteristic.Id == Guid.Parse(UUID_RX))
                                {
                                    characteristicRX = characteristic;
                                }

                                if (characteristic.Id == Guid.Parse(UUID_TX))
                                {
                                    characteristicTX = characteristic;
                                }
                            }

                            if (characteristicID != null && characteristicID.CanWrite)
                            {
                                cancellationToken_ID = new CancellationTokenSource();

                                // write UIDA
                                await characteristicID.WriteAsync(bleProtocol.StringToBytes(Credential.UIDA), cancellationToken_ID.Token);


                                if (characteristicRX != null && characteristicRX.CanRead)
                                {
                                    cancellationToken_RX = new CancellationTokenSource();

                                    //Read Challenge
                                    var challenge = await characteristicRX.ReadAsync(cancellationToken_RX.Token);


                                    //Generamos respuesta 
                                    byte[] Answer = bleProtocol.GenerateResponse(challenge, Credential.UIDA);


                                    if (characteristicTX != null && characteristicTX.CanWrite)
                                    {
                                        cancellationToken_TX = new CancellationTokenSource();
                                        //Write Answer
                                        await characteristicTX.WriteAsync(Answer, cancellationToken_TX.Token);
                                    
                                        cancellationToken_RX = new CancellationTokenSource();
                                        await characteristicRX.ReadAsync(cancellationToken_RX.Token);

                                        
                                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(DispositivoConectado);
                                        return;
                                    }


                                }

                            }
                            // Reached when a characteristic is missing or lacks the needed
                            // property. Unlike a missing service, this case disconnects without
                            // starting a scan.
                            await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(DispositivoConectado);

                        }
                        else
                        {
                            await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(DispositivoConectado);
                            // Falls back to scanning when the saved reader lacks the service.
                            // Opening is cleared first, or that scan would return at once.
                            Opening = false;
                            OnScan();
                            return;
                        }

                    }                  
                    else
                    {
                        // A null connection falls back to scanning, just like a missing service.
                        await CrossBluetoothLE.Current.Adapter.DisconnectDeviceAsync(DispositivoConectado);
                        Opening = false;
                        OnScan();
                    }
                }
            }
            catch (DeviceConnectionException)
            {
                // A connection that fails to open cancels its own token source and scans instead.
                // Only the connect source is cancelled on this path.
                if (cancellationTokenConnect != null)
                {
                    cancellationTokenConnect.Cancel();
                }
                Opening = false;
                OnScan();
            }
            catch (Exception)
            {
                // Any other exception, a bad DeviceId included, just cancels the connect source
                // and clears the flag, with no message and no scan.
                if (cancellationTokenConnect != null)
                {
                    cancellationTokenConnect.Cancel();
                }
                Opening = false;
            }
            finally
            {
                // Runs after every path, including those that just called OnScan.
                Opening = false;                
            }

        }

        //Timeout
        private void TimeOut() {
            // Ticks once a second on the UI thread. Counting happens only while _allowTimer is
            // true, and the timeout branch then runs once _timeCount reaches _timeOut.
            Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                // While _allowTimer is false the tick does nothing, so _timeCount keeps its value
                // until counting resumes.
                if(_allowTimer) {
                    //time out logic
                    if (_timeCount == _timeOut)
                    {

                        // Resets the count and stops counting, so the timeout branch runs once per
                        // countdown. Starting from 1 with _timeOut 5, ticks raise the count to 2,
                        // 3, 4 and 5, and the fifth tick lands here.
                        _timeCount = 1;
                        _allowTimer = false;

                        switch (_state)
                        {

                            // The scan path needs no action at timeout.
                            case "scan":

                                break;
                            case "directBlue":
                                // For the direct path, the pending connection is cancelled and
                                // OnScan is called, but only if an attempt is still marked in
                                // progress and a connect source exists.
                                if (Opening && cancellationTokenConnect!=null)
                                {
                                    //Cancelar la operacion anterior
                                    cancellationTokenConnect.Cancel();

                                    Opening = true;
                                    OnScan();

                                }
                                break;

                        }

                    }
                    else
                    {
                        _timeCount++;
                    }
                }
                

                // Returning true keeps Device.StartTimer repeating, so the timer runs for as long
                // as the app lets it.
                return true;
            });

        }

    }
}
