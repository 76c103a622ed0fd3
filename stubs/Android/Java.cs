// Stand-in for the Java types of Xamarin.Android that the Android head calls.
using System;
using System.IO;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// IntPtr.Zero in this stub, unlike Xamarin.Android, where it refers to the Java object.
        /// </summary>
        public IntPtr Handle { get { return IntPtr.Zero; } }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public static class Thread
    {
        public static void Sleep(long millis)
        {
            System.Threading.Thread.Sleep((int)millis);
        }
    }
}

namespace Java.IO
{
    public class IOException : System.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Reads the Bluetooth socket's stream; Available throws IOException once the link is closed.
    /// </summary>
    public class BufferedInputStream
    {
        private readonly Android.Bluetooth.BluetoothSocket.RfcommStream stream;

        public BufferedInputStream(Stream stream, int size)
        {
            // Accepts only the stub's socket stream and ignores size.
            this.stream = (Android.Bluetooth.BluetoothSocket.RfcommStream)stream;
        }

        public int Available()
        {
            return stream.Available();
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return stream.Read(buffer, offset, count);
        }
    }

    public class BufferedReader
    {
    }
}

namespace Java.Util
{
    public class UUID
    {
        private readonly Guid value;

        private UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string text)
        {
            return new UUID(Guid.Parse(text));
        }

        public override string ToString()
        {
            return value.ToString();
        }
    }
}
