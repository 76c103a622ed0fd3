/*
 * Registers, through the Forms DependencyService, the Android implementation of BluetoothDep. It
 * forwards each call to one BluetoothFunctionality and one receiver, both created in the
 * constructor. BluetoothInit has to run before the connect, send and read calls.
 */
using Xamarin.Forms;

[assembly: Dependency(typeof(App2.Droid.BluetoothDependency))]

namespace App2.Droid
{
    public class BluetoothDependency : BluetoothDep
    {
        private BluetoothFunctionality BTFunc;
        private BluetoothReciever BTRec;

        public BluetoothDependency()
        {
            BTFunc = new BluetoothFunctionality();
            BTRec = new BluetoothReciever();
        }
        public void BluetoothSearch()
        {
            
        }

        public void BluetoothInit()
        {
            BTFunc.BT_init(BTRec);
        }

        public void BluetoothStartInquiry()
        {
            
        }

        /// <summary>
        /// The address argument is ignored; pairing targets BluetoothFunctionality.actualDevice.
        /// </summary>
        public void BluetoothStartPairing(byte[] address)
        {
            BTFunc.BT_StartPairing();
        }

        public void BluetoothConnectRfComm()
        {
            // Returns before the connection attempts finish, because checkBT is async void.
            BTFunc.checkBT();
        }

        public void BluetoothSendData(byte[] data, byte len)
        {
            BTFunc.sendDateOverBT(data, len);
        }


        public void BluetoothReadData()
        {
            // Blocks the calling thread until the read loop gives up.
            BTFunc.readDataOverBT();
        }
    }
}
