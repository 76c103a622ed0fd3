// Stand-in for Android's Bluetooth API. The adapter is on or off from a setting, its bonded
// devices are the boxes named in a setting, and an RFCOMM socket is a TCP connection to the box
// stand-in at the device's address.
//   STUB_BT_ON     "0" starts with Bluetooth off (default on)
//   STUB_BT_NAME   the bonded boxes' name (default: the name the app looks for)
//   STUB_BT_BOXES  address=host:port[,address=host:port...] (default 00:1A:7D:00:00:01=127.0.0.1:7001)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Content;
using Android.Runtime;

namespace Android.Bluetooth
{
    public enum State
    {
        Disconnected = 0,
        Connected = 2,
        Off = 10,
        On = 12,
    }

    public enum Bond
    {
        Bonded = 12,
    }

    public enum ProfileType
    {
        A2dp = 2,
    }

    public interface IBluetoothProfile
    {
    }

    public interface IBluetoothProfileServiceListener : IDisposable
    {
        IntPtr Handle { get; }
        void OnServiceConnected([GeneratedEnum] ProfileType profile, IBluetoothProfile proxy);
        void OnServiceDisconnected([GeneratedEnum] ProfileType profile);
    }

    public class BluetoothAdapter
    {
        public const string ActionRequestEnable = "android.bluetooth.adapter.action.REQUEST_ENABLE";
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ActionConnectionStateChanged = "android.bluetooth.adapter.action.CONNECTION_STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";
        public const string ExtraPreviousState = "android.bluetooth.adapter.extra.PREVIOUS_STATE";
        public const string ExtraConnectionState = "android.bluetooth.adapter.extra.CONNECTION_STATE";
        public const string ExtraPreviousConnectionState = "android.bluetooth.adapter.extra.PREVIOUS_CONNECTION_STATE";

        private static BluetoothAdapter defaultAdapter;

        public static BluetoothAdapter DefaultAdapter
        {
            get
            {
                if (defaultAdapter == null)
                    defaultAdapter = new BluetoothAdapter(Environment.GetEnvironmentVariable("STUB_BT_ON") != "0");
                return defaultAdapter;
            }
        }

        private BluetoothAdapter(bool on)
        {
            State = on ? State.On : State.Off;
            string name = Environment.GetEnvironmentVariable("STUB_BT_NAME") ?? "QUARIREX MediaBox";
            string boxes = Environment.GetEnvironmentVariable("STUB_BT_BOXES") ?? "00:1A:7D:00:00:01=127.0.0.1:7001";
            BondedDevices = boxes.Split(',').Select(b => b.Split('='))
                .Select(b => new BluetoothDevice(name, b[0], b[1])).ToList();
        }

        public State State { get; private set; }

        public bool IsEnabled
        {
            get { return State == State.On; }
        }

        public ICollection<BluetoothDevice> BondedDevices { get; private set; }

        /// <summary>
        /// Switches State at once and broadcasts a single change, while Android enables Bluetooth
        /// asynchronously and passes through a turning-on state first. Disable does the same toward
        /// Off.
        /// </summary>
        public bool Enable()
        {
            setState(State.On);
            return true;
        }

        public bool Disable()
        {
            setState(State.Off);
            return true;
        }

        private void setState(State state)
        {
            if (state == State)
                return;
            Intent intent = new Intent(ActionStateChanged);
            intent.PutExtra(ExtraPreviousState, (int)State);
            intent.PutExtra(ExtraState, (int)state);
            State = state;
            Context.broadcast(intent);
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        public const string ActionFound = "android.bluetooth.device.action.FOUND";
        public const string ActionBondStateChanged = "android.bluetooth.device.action.BOND_STATE_CHANGED";
        public const string ActionUuid = "android.bluetooth.device.action.UUID";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";
        public const string ExtraBondState = "android.bluetooth.device.extra.BOND_STATE";
        public const string ExtraPreviousBondState = "android.bluetooth.device.extra.PREVIOUS_BOND_STATE";

        private readonly string endpoint;

        public BluetoothDevice(string name, string address, string endpoint)
        {
            Name = name;
            Address = address;
            this.endpoint = endpoint;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }

        public bool CreateBond()
        {
            // Starts nothing and always returns false, while Android begins bonding in the
            // background and returns true once bonding has started.
            return false;
        }

        public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            // The uuid is ignored: the socket reaches the device's TCP endpoint whatever service
            // is asked for, while Android looks up that service record on the device.
            return new BluetoothSocket(endpoint);
        }
    }

    public class BluetoothSocket
    {
        private readonly string endpoint;
        private TcpClient client;
        private RfcommStream stream;
        private bool closed;

        public BluetoothSocket(string endpoint)
        {
            this.endpoint = endpoint;
        }

        public bool IsConnected
        {
            get { return !closed && client != null && client.Connected; }
        }

        public Stream InputStream
        {
            get { return stream; }
        }

        public Stream OutputStream
        {
            get { return stream; }
        }

        public async Task ConnectAsync()
        {
            int colon = endpoint.LastIndexOf(':');
            client = new TcpClient();
            try
            {
                await client.ConnectAsync(endpoint.Substring(0, colon), int.Parse(endpoint.Substring(colon + 1)));
                client.NoDelay = true;
                stream = new RfcommStream(this);
            }
            catch (Exception e)
            {
                client.Dispose();
                throw new Java.IO.IOException("read failed, socket might closed or timeout: " + e.Message);
            }
        }

        public void Close()
        {
            closed = true;
            if (client != null)
                client.Close();
        }

        /// <summary>
        /// The socket's stream: Available throws once the link is closed, a failed write throws
        /// "Broken pipe".
        /// </summary>
        public class RfcommStream : Stream
        {
            private readonly BluetoothSocket socket;

            public RfcommStream(BluetoothSocket socket)
            {
                this.socket = socket;
            }

            public int Available()
            {
                try
                {
                    Socket s = socket.client.Client;
                    if (socket.closed || (s.Poll(0, SelectMode.SelectRead) && s.Available == 0))
                        throw new Java.IO.IOException("bt socket closed, read return: -1");
                    return s.Available;
                }
                catch (Exception e) when (!(e is Java.IO.IOException))
                {
                    throw new Java.IO.IOException(e.Message);
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                try
                {
                    return socket.client.GetStream().Read(buffer, offset, count);
                }
                catch (Exception e)
                {
                    throw new Java.IO.IOException(e.Message);
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                try
                {
                    if (socket.closed)
                        throw new ObjectDisposedException("socket");
                    socket.client.GetStream().Write(buffer, offset, count);
                }
                catch (Exception)
                {
                    throw new Java.IO.IOException("Broken pipe");
                }
            }

            public override bool CanRead { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }
}
