// Stand-in for the car media box: listens on loopback for one RFCOMM-like TCP connection at a
// time and answers the box protocol (shared/protocol.md) from the state it keeps, which starts
// from a data file (box.json). Settings: BOX_PORT (default 7001), BOX_DATA (default box.json
// beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Box
{
    public class Preset
    {
        public string Name { get; set; }
        public int Frequency { get; set; }
    }

    public class Track
    {
        public string Artist { get; set; }
        public string Album { get; set; }
        public string Title { get; set; }
        public int Length { get; set; }
    }

    public class Equalizer
    {
        public int Loudness { get; set; }
        public int Bass { get; set; }
        public int Middle { get; set; }
        public int High { get; set; }
        public int Balance { get; set; }
        public int Fader { get; set; }
    }

    public class Player
    {
        public List<Track> Tracks = new List<Track>();
        public int Index, Position;
        public bool Playing, Shuffle, Repeat;

        public void tick()
        {
            if (!Playing || Tracks.Count == 0)
                return;
            if (++Position >= Tracks[Index].Length)
                step(1);
        }

        public void step(int by)
        {
            Index = (Index + by + Tracks.Count) % Tracks.Count;
            Position = 0;
        }

        /// <summary>
        /// op 1 play, 2 pause, 3 next, 4 prev, 5/6 shuffle on/off, 7/8 repeat on/off.
        /// </summary>
        public bool control(byte op)
        {
            switch (op)
            {
                case 1: Playing = true; break;
                case 2: Playing = false; break;
                case 3: step(1); break;
                case 4: step(-1); break;
                case 5: case 6: Shuffle = op == 5; break;
                case 7: case 8: Repeat = op == 7; break;
                default: return false;
            }
            return true;
        }

        public byte[] data()
        {
            Track t = Tracks.Count > 0 ? Tracks[Index] : new Track { Artist = "", Album = "", Title = "" };
            List<byte> d = new List<byte> { (byte)((Playing ? 1 : 0) | (Shuffle ? 2 : 0) | (Repeat ? 4 : 0)),
                (byte)(Position >> 8), (byte)Position, (byte)(t.Length >> 8), (byte)t.Length };
            d.AddRange(Encoding.UTF8.GetBytes(t.Artist + "\0" + t.Album + "\0" + t.Title + "\0"));
            return d.ToArray();
        }
    }

    public class BoxState
    {
        public string HardwareVersion { get; set; }
        public string SoftwareVersion { get; set; }
        public int Source { get; set; }
        public int Volume { get; set; }
        public bool Mute { get; set; }
        public bool UsbStick { get; set; }
        public int FmFrequency { get; set; }
        public int AmFrequency { get; set; }
        public int FmPreset { get; set; } = 0xFF;
        public int AmPreset { get; set; } = 0xFF;
        public List<Preset> FmPresets { get; set; }
        public List<int> AmPresets { get; set; }
        public Dictionary<string, string> Rds { get; set; }
        public Equalizer Eq { get; set; }
        public List<Track> UsbTracks { get; set; }
        public List<Track> BtTracks { get; set; }
        public Player Usb = new Player();
        public Player Bt = new Player();

        public static BoxState load(string path)
        {
            BoxState state = JsonSerializer.Deserialize<BoxState>(File.ReadAllText(path));
            state.Usb.Tracks = state.UsbTracks;
            state.Bt.Tracks = state.BtTracks;
            return state;
        }
    }

    public class MediaBox
    {
        public readonly BoxState State;
        private TcpListener listener;
        private TcpClient client;
        private Timer clock;
        private byte[] pending;

        public MediaBox(BoxState state)
        {
            State = state;
        }

        public static void Main()
        {
            string data = Environment.GetEnvironmentVariable("BOX_DATA") ?? Path.Combine(AppContext.BaseDirectory, "box.json");
            int port = int.Parse(Environment.GetEnvironmentVariable("BOX_PORT") ?? "7001");
            new MediaBox(BoxState.load(data)).Start(port);
            Console.WriteLine("Box: listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            clock = new Timer(_ => { lock (State) { State.Usb.tick(); State.Bt.tick(); } }, null, 1000, 1000);
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            clock.Dispose();
            listener.Stop();
            client?.Close();
        }

        private void serve()
        {
            while (true)
            {
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                client.NoDelay = true;
                try
                {
                    NetworkStream stream = client.GetStream();
                    byte[] frame = new byte[8];
                    while (true)
                    {
                        stream.ReadExactly(frame, 0, 8);
                        byte[] answer = receive(frame);
                        if (answer != null)
                            stream.Write(answer, 0, answer.Length);
                    }
                }
                catch (Exception)
                {
                    client.Close();
                }
            }
        }

        /// <summary>
        /// Takes one frame from the app and gives the frames to send back, if any.
        /// </summary>
        public byte[] receive(byte[] frame)
        {
            // Block size and separation time in the app's flow-control frame are ignored here.
            // Every consecutive frame of the waiting answer goes out in one write, whereas an
            // ISO-TP sender waits for further flow control after each block.
            if ((frame[0] & 0xF0) == 0x30)
            {
                // Flow control: the consecutive frames of the waiting answer.
                if (pending == null)
                    return null;
                List<byte> frames = new List<byte>();
                for (int i = 6, seq = 1; i < pending.Length; i += 7, seq++)
                {
                    byte[] cf = new byte[8];
                    cf[0] = (byte)(0x20 | (seq & 0x0F));
                    Array.Copy(pending, i, cf, 1, Math.Min(7, pending.Length - i));
                    frames.AddRange(cf);
                }
                pending = null;
                return frames.ToArray();
            }
            int length = frame[0] & 0x0F;
            if ((frame[0] & 0xF0) != 0 || length == 0 || length > 7)
                return null;
            byte[] answer;
            lock (State)
                answer = handle(frame.Skip(1).Take(length).ToArray());
            byte[] first = new byte[8];
            if (answer.Length <= 7)
            {
                first[0] = (byte)answer.Length;
                answer.CopyTo(first, 1);
                return first;
            }
            pending = answer;
            first[0] = (byte)(0x10 | (answer.Length >> 8));
            first[1] = (byte)answer.Length;
            Array.Copy(answer, 0, first, 2, 6);
            return first;
        }

        private static byte[] refuse(byte sid, byte nrc)
        {
            return new byte[] { 0x7F, sid, nrc };
        }

        private byte[] handle(byte[] r)
        {
            switch (r[0])
            {
                case 0x10: return new byte[] { 0x50, r.Length > 1 ? r[1] : (byte)0 };
                case 0x3E: return new byte[] { 0x7E, 0x00 };
                case 0x22:
                    if (r.Length < 3)
                        return refuse(0x22, 0x31);
                    byte[] data = read((r[1] << 8) | r[2]);
                    return data == null ? refuse(0x22, 0x31) : new byte[] { 0x62, r[1], r[2] }.Concat(data).ToArray();
                case 0x2E:
                    if (r.Length < 4)
                        return refuse(0x2E, 0x31);
                    byte nrc = write((r[1] << 8) | r[2], r.Skip(3).ToArray(), out byte? status);
                    if (nrc != 0)
                        return refuse(0x2E, nrc);
                    return status == null ? new byte[] { 0x6E, r[1], r[2] } : new byte[] { 0x6E, r[1], r[2], status.Value };
            }
            return refuse(r[0], 0x31);
        }

        private byte[] read(int id)
        {
            BoxState s = State;
            switch (id)
            {
                case 0x0212: return Encoding.ASCII.GetBytes(s.HardwareVersion + "\0" + s.SoftwareVersion + "\0");
                case 0x02A0:
                    return new byte[] { (byte)s.Source, (byte)(sbyte)s.Volume, (byte)((s.Mute ? 1 : 0) | (s.UsbStick ? 2 : 0)),
                        (byte)(s.FmFrequency >> 8), (byte)s.FmFrequency, (byte)(s.AmFrequency >> 8), (byte)s.AmFrequency,
                        (byte)s.FmPreset, (byte)s.AmPreset };
                case 0x02A4:
                    string text;
                    s.Rds.TryGetValue((s.Source == 1 ? s.AmFrequency : s.FmFrequency).ToString(), out text);
                    return Encoding.ASCII.GetBytes(text ?? "");
                case 0x02B0: return s.Usb.data();
                case 0x02C0: return s.Bt.data();
                case 0x0140: return Encoding.ASCII.GetBytes(string.Concat(s.FmPresets.Select(p => (p.Name ?? "").PadRight(8).Substring(0, 8))));
                case 0x0145: return s.FmPresets.SelectMany(p => new[] { (byte)(p.Frequency >> 8), (byte)p.Frequency }).ToArray();
                case 0x0150: return s.AmPresets.SelectMany(f => new[] { (byte)(f >> 8), (byte)f }).ToArray();
                case 0xF100: return new[] { (byte)(sbyte)s.Eq.Balance, (byte)(sbyte)s.Eq.Fader };
                case 0xF101: return new[] { (byte)(sbyte)s.Eq.Loudness };
                case 0xF102: return new[] { (byte)(sbyte)s.Eq.Bass };
                case 0xF103: return new[] { (byte)(sbyte)s.Eq.Middle };
                case 0xF104: return new[] { (byte)(sbyte)s.Eq.High };
            }
            return null;
        }

        private static int wrap(int value, int low, int high)
        {
            return value > high ? low : value < low ? high : value;
        }

        /// <summary>
        /// Carries out a write; returns 0 or the refusal's nrc. status is set for a store.
        /// </summary>
        private byte write(int id, byte[] d, out byte? status)
        {
            BoxState s = State;
            status = null;
            switch (id)
            {
                case 0x1111:
                    if (d[0] != 1 && d[0] != 2 && d[0] != 6 && d[0] != 11)
                        return 0x31;
                    if (d[0] == 6 && !s.UsbStick)
                        return 0x22;
                    s.Source = d[0];
                    return 0;
                case 0x1112:
                    if (d[0] == 1 || d[0] == 2)
                        s.Volume = Math.Clamp(s.Volume + (d[0] == 1 ? 1 : -1), -30, 10);
                    else if (d[0] == 3)
                        s.Mute = !s.Mute;
                    else if (d[0] == 4 && d.Length > 1)
                        s.Volume = Math.Clamp((int)(sbyte)d[1], -30, 10);
                    else
                        return 0x31;
                    return 0;
                case 0x1114:
                    return s.Bt.control(d[0]) ? (byte)0 : (byte)0x31;
                case 0x1115:
                    if (!s.UsbStick)
                        return 0x22;
                    return s.Usb.control(d[0]) ? (byte)0 : (byte)0x31;
                case 0x1116:
                case 0x1117:
                    return tuner(id == 0x1116, d, out status);
                case 0x1630:
                    if (d[0] > 11 || s.FmPresets[d[0]].Frequency == 0)
                        return 0x31;
                    s.FmFrequency = s.FmPresets[d[0]].Frequency;
                    s.FmPreset = d[0];
                    return 0;
                case 0x1730:
                    if (d[0] > 11 || s.AmPresets[d[0]] == 0)
                        return 0x31;
                    s.AmFrequency = s.AmPresets[d[0]];
                    s.AmPreset = d[0];
                    return 0;
                case 0xF100:
                    if (d.Length < 2)
                        return 0x31;
                    s.Eq.Balance = (sbyte)d[0];
                    s.Eq.Fader = (sbyte)d[1];
                    return 0;
                case 0xF101: s.Eq.Loudness = (sbyte)d[0]; return 0;
                case 0xF102: s.Eq.Bass = (sbyte)d[0]; return 0;
                case 0xF103: s.Eq.Middle = (sbyte)d[0]; return 0;
                case 0xF104: s.Eq.High = (sbyte)d[0]; return 0;
            }
            return 0x31;
        }

        private byte tuner(bool fm, byte[] d, out byte? status)
        {
            BoxState s = State;
            status = null;
            int slot = d.Length > 1 ? d[1] & 0x0F : 0;
            switch (d[0])
            {
                case 1:
                case 2:
                    int step = d[0] == 1 ? 1 : -1;
                    if (fm)
                        s.FmFrequency = wrap(s.FmFrequency + 10 * step, 8750, 10800);
                    else
                        s.AmFrequency = wrap(s.AmFrequency + 9 * step, 522, 1620);
                    if (fm) s.FmPreset = 0xFF; else s.AmPreset = 0xFF;
                    return 0;
                case 3:
                    if (d.Length < 2 || slot > 11)
                        return 0x31;
                    bool taken = fm ? s.FmPresets[slot].Frequency != 0 : s.AmPresets[slot] != 0;
                    if (taken && (d[1] & 0x10) == 0)
                    {
                        status = 1;
                        return 0;
                    }
                    if (fm)
                    {
                        string name;
                        s.Rds.TryGetValue(s.FmFrequency.ToString(), out name);
                        s.FmPresets[slot] = new Preset { Name = name ?? "", Frequency = s.FmFrequency };
                        s.FmPreset = slot;
                    }
                    else
                    {
                        s.AmPresets[slot] = s.AmFrequency;
                        s.AmPreset = slot;
                    }
                    status = 0;
                    return 0;
                case 4:
                    if (d.Length < 2 || slot > 11)
                        return 0x31;
                    if (fm)
                    {
                        s.FmPresets[slot] = new Preset { Name = "", Frequency = 0 };
                        if (s.FmPreset == slot) s.FmPreset = 0xFF;
                    }
                    else
                    {
                        s.AmPresets[slot] = 0;
                        if (s.AmPreset == slot) s.AmPreset = 0xFF;
                    }
                    return 0;
            }
            return 0x31;
        }
    }
}
