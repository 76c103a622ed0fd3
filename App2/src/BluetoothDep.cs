/*
 * Bluetooth operations a platform implements: init, search, inquiry, pairing by address, RFCOMM
 * connect, send and read.
 */
namespace App2
{
    public interface BluetoothDep
    {
        void BluetoothInit();
        void BluetoothSearch();
        void BluetoothStartInquiry();
        void BluetoothStartPairing(byte[] address);
        void BluetoothConnectRfComm();
        void BluetoothSendData(byte[] data, byte len);
        void BluetoothReadData();
    }

}
