/*
 * Runs a 50 ms send loop that takes one command at a time from commandOrder, builds it into a
 * single 8-byte frame and waits up to 1 s for the answer. When the queue is empty, it queues a
 * poll of the operating data plus the active source's data, at most every 500 ms. Incoming frames
 * arrive through checkIncomingData, are reassembled and decoded by identifier, and are shown
 * through the main thread; each answer or timeout frees the loop for the next command. A 1 s loop
 * handles a lost link and retries the connection every 5 s.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using App2.Helpers;
using App2.Pages;

namespace App2
{
    /// <summary>
    /// Talks to the box: UDS requests in ISO-TP frames over the Bluetooth link, one request at a
    /// time from a command queue, polling of the active source, and the box's answers handed to
    /// the pages on the main thread.
    /// </summary>
    public class MMUInterface
    {
        /// <summary>
        /// Seconds until the next connectivity check; platform events set it to 1.
        /// </summary>
        public static int connectivityTimer = 1;

        // Values the pages set before they queue a command; read when the request is built.
        public sbyte setVolumeToValue;
        public byte callFMStationNumber;
        public byte callAMStationNumber;
        /// <summary>
        /// While no write of a field is pending, showEQData overwrites it with the box's value, so
        /// a write sends either the page's value or the last value read.
        /// </summary>
        public sbyte deviceDataEQ_BASS, deviceDataEQ_MIDDLE, deviceDataEQ_HIGH, deviceDataEQ_LOUD, deviceDataEQ_FADER, deviceDataEQ_BALANCE;

        // Set by a page when it writes a control; the box's value is kept out until it acknowledges.
        public bool disableVolUpdate, disableBassUpdate, disableMiddleUpdate, disableHighUpdate, disableLoudUpdate;
        /// <summary>
        /// finishRequest clears the flag of the command in flight, both when its answer arrives and
        /// on the 1 s timeout; a balance/fader write clears both of its flags.
        /// </summary>
        public bool disableFaderUpdate, disableBalanceUpdate, disableMP3ShuffleUpdate, disableMP3RepeatUpdate;

        /// <summary>
        /// Each field holds the last reported state; the show methods pass it to the pages together
        /// with the new state and store the new state afterwards.
        /// </summary>
        public bool mp3IsPlaying, BTIsPlaying, deviceDataMp3ShuffleActive, deviceDataMp3RepeatActive;
        /// <summary>
        /// BT answers counted since the user toggled play; the box's state shows from the second.
        /// </summary>
        public int SetBTPlayState;

        /// <summary>
        /// Updated from every operating-data answer and from acknowledged source writes. It picks
        /// the extra poll request; NOSource polls the operating data alone.
        /// </summary>
        private AudioSourceSelection deviceDataSource = AudioSourceSelection.NOSource;
        /// <summary>
        /// While this is waitForResponse, the send loop sends nothing else until an answer or the
        /// timeout sets it back to idle.
        /// </summary>
        private MMU_DataSendStat sendStat = MMU_DataSendStat.idle;
        private bool deviceDataMuteActive;
        private App currentApp;
        private BluetoothDep bluetooth;
        /// <summary>
        /// Also the lock object, held for every queue change and every change of sendStat and
        /// readOutQueued.
        /// </summary>
        private List<MMMU_Command_t> commandOrder = new List<MMMU_Command_t>();
        /// <summary>
        /// The last command sent. With only one request outstanding, handleMessage attributes each
        /// answer to it.
        /// </summary>
        private MMMU_Command_t actualCommand;
        /// <summary>
        /// sentAt times the 1 s answer timeout; lastPoll keeps idle polls at least 500 ms apart.
        /// </summary>
        private DateTime sentAt, lastPoll;
        /// <summary>
        /// linkWasUp makes a lost link be handled only once per connection, startupPending lets the
        /// first operating data switch the startup screen, and readOutQueued gates all sending.
        /// </summary>
        private bool linkWasUp, startupPending, readOutQueued;
        /// <summary>
        /// Replaced as a whole and not edited in place, so a list already handed to the main thread
        /// does not change under it.
        /// </summary>
        private List<string> fmStationNames = new List<string>();

        // ISO-TP reassembly of a multi-frame answer.
        private byte[] rxData;
        /// <summary>
        /// rxCount counts the bytes of rxData filled so far, rxSeq is the sequence number the next
        /// consecutive frame must carry, and rxData is null while no message is being assembled.
        /// </summary>
        private int rxCount, rxSeq;

        /// <summary>
        /// Both timer callbacks return true on every path, so the two loops keep running once
        /// started.
        /// </summary>
        public MMUInterface()
        {
            currentApp = (App)Application.Current;
            bluetooth = DependencyService.Get<BluetoothDep>();
            Device.StartTimer(TimeSpan.FromMilliseconds(50), sendTimer_Tick);
            Device.StartTimer(TimeSpan.FromSeconds(1), connectivityTimer_Tick);
        }

        /// <summary>
        /// atHead puts cmd first, else last; without allowDouble it is not added while the same
        /// command already waits.
        /// </summary>
        public void addItemToCommandOrder(MMMU_Command_t cmd, bool atHead, bool allowDouble)
        {
            lock (commandOrder)
            {
                // Contains checks only the waiting commands, not the one in flight: a second names
                // request queued while the first still waits is dropped, but one queued while the
                // first is being answered is kept.
                if (!allowDouble && commandOrder.Contains(cmd))
                    return;
                if (atHead)
                    commandOrder.Insert(0, cmd);
                else
                    commandOrder.Add(cmd);
            }
        }

        public void initialReadOut()
        {
            // Call this only while BTconnected is true; on any tick where it is false, the send
            // loop clears readOutQueued and all sending stays held back.
            startupPending = true;
            linkWasUp = true;
            // The session request goes first. FM names come before FM frequencies, so the
            // frequency answer is paired with fresh names. Commands already waiting are not queued
            // again and keep their place.
            MMMU_Command_t[] readOut = {
                MMMU_Command_t.MMU_ExtDiagSession, MMMU_Command_t.MMU_GetVersionData, MMMU_Command_t.MMU_GetOpData,
                MMMU_Command_t.MMU_GetEQ_BASS, MMMU_Command_t.MMU_GetEQ_MIDDLE, MMMU_Command_t.MMU_GetEQ_HIGH,
                MMMU_Command_t.MMU_GetEQ_LOUD, MMMU_Command_t.MMU_GetEQ_BALANCE_FADER,
                MMMU_Command_t.MMU_GetPresentFMStationNames, MMMU_Command_t.MMU_GetPresentFMStationFrequencies,
                MMMU_Command_t.MMU_GetPresentAMStationFrequencies };
            foreach (MMMU_Command_t cmd in readOut)
                addItemToCommandOrder(cmd, false, false);
            // Set last and under the lock, so the send loop never starts on a half-filled
            // read-out.
            lock (commandOrder)
                readOutQueued = true;
        }

        public void checkAndRunRecTask()
        {
            // A new reader task starts only when none exists or the last one has ended;
            // LongRunning asks the scheduler for a dedicated thread.
            if (App.recTask == null || App.recTask.IsCompleted)
                App.recTask = Task.Factory.StartNew(() => bluetooth.BluetoothReadData(), TaskCreationOptions.LongRunning);
        }

        private bool sendTimer_Tick()
        {
            MMMU_Command_t cmd;
            lock (commandOrder)
            {
                // After a connect nothing is sent until initialReadOut has queued the whole read-out.
                readOutQueued &= currentApp.BTconnected;
                if (!readOutQueued)
                    return true;
                // For the first second nothing new is sent. After that, finishRequest also
                // releases the held-back box values of a dropped write, and this same tick goes on
                // to send the next command.
                if (sendStat == MMU_DataSendStat.waitForResponse)
                {
                    if (DateTime.Now - sentAt < TimeSpan.FromSeconds(1))
                        return true;
                    // No answer in 1 s: the request is dropped.
                    finishRequest();
                }
                // Example: with FM active and an empty queue, GetOpData and GetFMRDSData are
                // queued and sent one after the other, each after the previous answer. The next
                // pair is queued no sooner than 500 ms after this one.
                if (commandOrder.Count == 0)
                {
                    if (DateTime.Now - lastPoll < TimeSpan.FromMilliseconds(500))
                        return true;
                    lastPoll = DateTime.Now;
                    commandOrder.Add(MMMU_Command_t.MMU_GetOpData);
                    switch (deviceDataSource)
                    {
                        case AudioSourceSelection.FMMode: commandOrder.Add(MMMU_Command_t.MMU_GetFMRDSData); break;
                        case AudioSourceSelection.AMMode: commandOrder.Add(MMMU_Command_t.MMU_GetAMRDSData); break;
                        case AudioSourceSelection.MP3: commandOrder.Add(MMMU_Command_t.MMU_GetMP3Data); break;
                        case AudioSourceSelection.Bluetooth: commandOrder.Add(MMMU_Command_t.MMU_GetBTData); break;
                    }
                }
                // The command leaves the queue before it is sent, so nothing is resent after a
                // timeout unless it is queued again.
                cmd = commandOrder[0];
                commandOrder.RemoveAt(0);
                actualCommand = cmd;
                sendStat = MMU_DataSendStat.waitForResponse;
                sentAt = DateTime.Now;
            }
            // Sent outside the lock, so a slow Bluetooth write does not block queueing or answer
            // handling; buildRequest reads the page values at this moment.
            sendFrame(buildRequest(cmd));
            return true;
        }

        private bool connectivityTimer_Tick()
        {
            // ShowDisconnectedScreen forces the same handling even while connected. linkWasUp
            // stays false until the next initialReadOut, so one lost link is handled only once.
            if ((linkWasUp && !currentApp.BTconnected) || currentApp.ShowDisconnectedScreen)
            {
                linkWasUp = false;
                currentApp.ShowDisconnectedScreen = false;
                lock (commandOrder)
                {
                    // Waiting commands and the in-flight state are dropped, so nothing from the
                    // old link is sent after a reconnect.
                    commandOrder.Clear();
                    sendStat = MMU_DataSendStat.idle;
                }
                // The loading page is pushed only over the main navigation page and only when no
                // modal page is open, so repeated ticks do not stack it.
                if (currentApp.MainPage == currentApp.navPage && currentApp._TabPageHolder.Navigation.ModalStack.Count == 0)
                    currentApp._TabPageHolder.Navigation.PushModalAsync(new Loading_Page());
            }
            // Example: after a platform event sets 1, the next tick reaches 0 and tries to connect
            // at once; later attempts come every 5 ticks, that is every 5 s.
            if (--connectivityTimer <= 0)
            {
                connectivityTimer = 5;
                if (!currentApp.BTconnected && !currentApp.BTTryToConnect)
                {
                    // Set before ConnectRfComm, so later ticks start no second attempt while the
                    // flag stays true.
                    currentApp.BTTryToConnect = true;
                    currentApp.ConnectRfComm();
                }
            }
            return true;
        }

        private void finishRequest()
        {
            // Runs for an answer and for a timeout alike. Only the writes that hold back box
            // values have a case; any other command just frees the loop.
            switch (actualCommand)
            {
                case MMMU_Command_t.MMU_Volume_SetValue: disableVolUpdate = false; break;
                case MMMU_Command_t.MMU_SetEQ_BASS: disableBassUpdate = false; break;
                case MMMU_Command_t.MMU_SetEQ_MIDDLE: disableMiddleUpdate = false; break;
                case MMMU_Command_t.MMU_SetEQ_HIGH: disableHighUpdate = false; break;
                case MMMU_Command_t.MMU_SetEQ_LOUD: disableLoudUpdate = false; break;
                case MMMU_Command_t.MMU_SetEQ_BALANCE_FADER: disableFaderUpdate = false; disableBalanceUpdate = false; break;
                case MMMU_Command_t.MMU_MP3_shuffle_on:
                case MMMU_Command_t.MMU_MP3_shuffle_off: disableMP3ShuffleUpdate = false; break;
                case MMMU_Command_t.MMU_MP3_repeat_on:
                case MMMU_Command_t.MMU_MP3_repeat_off: disableMP3RepeatUpdate = false; break;
            }
            sendStat = MMU_DataSendStat.idle;
        }

        private static byte[] readRequest(MMU_MsgIDs id)
        {
            // UDS ReadDataByIdentifier (0x22) with the 16-bit identifier in big-endian order:
            // identifier 0x0102 gives 22 01 02.
            return new byte[] { 0x22, (byte)((int)id >> 8), (byte)id };
        }

        private static byte[] writeRequest(MMU_MsgIDs id, params byte[] data)
        {
            // UDS WriteDataByIdentifier (0x2E). With the one or two data bytes used here, requests
            // are 4 or 5 bytes long, within the 7 a single frame carries.
            byte[] request = new byte[3 + data.Length];
            request[0] = 0x2E;
            request[1] = (byte)((int)id >> 8);
            request[2] = (byte)id;
            data.CopyTo(request, 3);
            return request;
        }

        /// <summary>
        /// Signed volume and EQ values are cast to byte as two's complement, so -3 is sent as 0xFD.
        /// </summary>
        private byte[] buildRequest(MMMU_Command_t cmd)
        {
            switch (cmd)
            {
                // 0x3E 0x00 is UDS TesterPresent; 0x10 0x03 is DiagnosticSessionControl for the
                // extended session.
                case MMMU_Command_t.MMU_DUMMY: return new byte[] { 0x3E, 0x00 };
                case MMMU_Command_t.MMU_ExtDiagSession: return new byte[] { 0x10, 0x03 };
                case MMMU_Command_t.MMU_SOURCE_AM: return writeRequest(MMU_MsgIDs.AudioSourceControl, (byte)AudioSourceSelection.AMMode);
                case MMMU_Command_t.MMU_SOURCE_FM: return writeRequest(MMU_MsgIDs.AudioSourceControl, (byte)AudioSourceSelection.FMMode);
                case MMMU_Command_t.MMU_SOURCE_MP3: return writeRequest(MMU_MsgIDs.AudioSourceControl, (byte)AudioSourceSelection.MP3);
                case MMMU_Command_t.MMU_SOURCE_BT: return writeRequest(MMU_MsgIDs.AudioSourceControl, (byte)AudioSourceSelection.Bluetooth);
                case MMMU_Command_t.MMU_Volume_Up: return writeRequest(MMU_MsgIDs.VolumeControl, 1);
                case MMMU_Command_t.MMU_Volume_Down: return writeRequest(MMU_MsgIDs.VolumeControl, 2);
                case MMMU_Command_t.MMU_Volume_Mute: return writeRequest(MMU_MsgIDs.VolumeControl, 3);
                case MMMU_Command_t.MMU_Volume_SetValue: return writeRequest(MMU_MsgIDs.VolumeControl, 4, (byte)setVolumeToValue);
                case MMMU_Command_t.MMU_FM_tuneUp: return writeRequest(MMU_MsgIDs.FMTunerControl, 1);
                case MMMU_Command_t.MMU_FM_tuneDown: return writeRequest(MMU_MsgIDs.FMTunerControl, 2);
                case MMMU_Command_t.MMU_AM_tuneUp: return writeRequest(MMU_MsgIDs.AMTunerControl, 1);
                case MMMU_Command_t.MMU_AM_tuneDown: return writeRequest(MMU_MsgIDs.AMTunerControl, 2);
                case MMMU_Command_t.MMU_StoreFMPresetStation: return writeRequest(MMU_MsgIDs.FMTunerControl, 3, callFMStationNumber);
                case MMMU_Command_t.MMU_RemoveFMPresetStation: return writeRequest(MMU_MsgIDs.FMTunerControl, 4, callFMStationNumber);
                case MMMU_Command_t.MMU_StoreAMPresetStation: return writeRequest(MMU_MsgIDs.AMTunerControl, 3, callAMStationNumber);
                case MMMU_Command_t.MMU_RemoveAMPresetStation: return writeRequest(MMU_MsgIDs.AMTunerControl, 4, callAMStationNumber);
                case MMMU_Command_t.MMU_CallFMPresetStation: return writeRequest(MMU_MsgIDs.CallFMPresetStation, callFMStationNumber);
                case MMMU_Command_t.MMU_CallAMPresetStation: return writeRequest(MMU_MsgIDs.CallAMPresetStation, callAMStationNumber);
                case MMMU_Command_t.MMU_SetEQ_LOUD: return writeRequest(MMU_MsgIDs.EQ_LOUD, (byte)deviceDataEQ_LOUD);
                case MMMU_Command_t.MMU_SetEQ_BASS: return writeRequest(MMU_MsgIDs.EQ_BASS, (byte)deviceDataEQ_BASS);
                case MMMU_Command_t.MMU_SetEQ_MIDDLE: return writeRequest(MMU_MsgIDs.EQ_MIDDLE, (byte)deviceDataEQ_MIDDLE);
                case MMMU_Command_t.MMU_SetEQ_HIGH: return writeRequest(MMU_MsgIDs.EQ_HIGH, (byte)deviceDataEQ_HIGH);
                case MMMU_Command_t.MMU_SetEQ_BALANCE_FADER: return writeRequest(MMU_MsgIDs.Balance_Fader, (byte)deviceDataEQ_BALANCE, (byte)deviceDataEQ_FADER);
                case MMMU_Command_t.MMU_GetVersionData: return readRequest(MMU_MsgIDs.VersionData);
                case MMMU_Command_t.MMU_GetOpData: return readRequest(MMU_MsgIDs.MainOPData);
                // FM and AM RDS read the same identifier; handleData tells the two answers apart
                // by the command in flight.
                case MMMU_Command_t.MMU_GetFMRDSData:
                case MMMU_Command_t.MMU_GetAMRDSData: return readRequest(MMU_MsgIDs.RDSStationName);
                case MMMU_Command_t.MMU_GetMP3Data: return readRequest(MMU_MsgIDs.MP3PlayerData);
                case MMMU_Command_t.MMU_GetBTData: return readRequest(MMU_MsgIDs.BTPlayerData);
                case MMMU_Command_t.MMU_GetPresentFMStationNames: return readRequest(MMU_MsgIDs.PresentFMStationNames);
                case MMMU_Command_t.MMU_GetPresentFMStationFrequencies: return readRequest(MMU_MsgIDs.PresentFMStationFrequencies);
                case MMMU_Command_t.MMU_GetPresentAMStationFrequencies: return readRequest(MMU_MsgIDs.PresentAMStationFrequencies);
                case MMMU_Command_t.MMU_GetEQ_LOUD: return readRequest(MMU_MsgIDs.EQ_LOUD);
                case MMMU_Command_t.MMU_GetEQ_BASS: return readRequest(MMU_MsgIDs.EQ_BASS);
                case MMMU_Command_t.MMU_GetEQ_MIDDLE: return readRequest(MMU_MsgIDs.EQ_MIDDLE);
                case MMMU_Command_t.MMU_GetEQ_HIGH: return readRequest(MMU_MsgIDs.EQ_HIGH);
                case MMMU_Command_t.MMU_GetEQ_BALANCE_FADER: return readRequest(MMU_MsgIDs.Balance_Fader);
            }
            // Any command not matched above is sent as a player control whose data byte is its
            // 1-based offset in the enum. MMU_BT_Play gives 1 and the next command gives 2;
            // commands before MMU_BT_Play count from MMU_MP3_Play.
            if (cmd >= MMMU_Command_t.MMU_BT_Play)
                return writeRequest(MMU_MsgIDs.BTPlayerControl, (byte)(cmd - MMMU_Command_t.MMU_BT_Play + 1));
            return writeRequest(MMU_MsgIDs.MP3PlayerControl, (byte)(cmd - MMMU_Command_t.MMU_MP3_Play + 1));
        }

        /// <summary>
        /// Sends payload as one single frame (payloads of 1 to 7 bytes).
        /// </summary>
        private void sendFrame(byte[] payload)
        {
            // The frame is always 8 bytes. Bytes after the payload stay 0 as padding, and CopyTo
            // throws for a payload longer than 7 bytes.
            byte[] frame = new byte[8];
            frame[0] = (byte)((int)UDS_Frame_t.UDS_SingleFrame | payload.Length);
            payload.CopyTo(frame, 1);
            bluetooth.BluetoothSendData(frame, 8);
        }

        /// <summary>
        /// Handles every whole frame in buffer[0..len) and returns false; returns true without
        /// consuming anything while a frame is still coming.
        /// </summary>
        public bool checkIncomingData(byte[] buffer, byte len)
        {
            // len is a byte, so one call handles at most 248 bytes, 31 frames. Example: 16 handles
            // frames at 0 and 8; 12 handles nothing and returns true.
            if (len % 8 != 0)
                return true;
            for (int i = 0; i < len; i += 8)
                handleFrame(buffer, i);
            return false;
        }

        private void handleFrame(byte[] b, int o)
        {
            // The frame type is the high nibble of the first byte; any type without a case, such
            // as a flow control frame from the box, is ignored.
            switch ((UDS_Frame_t)(b[o] & 0xF0))
            {
                case UDS_Frame_t.UDS_SingleFrame:
                    int length = b[o] & 0x0F;
                    // A length of 0 or more than 7 is not a valid single frame, so the frame is
                    // dropped.
                    if (length >= 1 && length <= 7)
                        handleMessage(copyOf(b, o + 1, length));
                    break;
                case UDS_Frame_t.UDS_FirstFrame:
                    // The length has 12 bits: the low nibble of byte 0, then byte 1. Example:
                    // nibble 0 and byte 0x14 give 20 bytes. A new first frame discards any message
                    // still being assembled.
                    rxData = new byte[((b[o] & 0x0F) << 8) | b[o + 1]];
                    rxCount = Math.Min(6, rxData.Length);
                    Array.Copy(b, o + 2, rxData, 0, rxCount);
                    rxSeq = 1;
                    // Flow control with block size 0 and separation time 0 lets the box send all
                    // remaining consecutive frames without waiting.
                    bluetooth.BluetoothSendData(new byte[] { (byte)UDS_Frame_t.UDS_FlowControl, 0, 0, 0, 0, 0, 0, 0 }, 8);
                    break;
                case UDS_Frame_t.UDS_ConsecutiveFrame:
                    // Through the nibble mask, sequence numbers run from 1 to 15 and then wrap to
                    // 0. An out-of-order frame, or one with no first frame before it, discards the
                    // whole message, and the request then ends by the 1 s timeout.
                    if (rxData == null || (b[o] & 0x0F) != (rxSeq & 0x0F))
                    {
                        rxData = null;
                        break;
                    }
                    // Example for 20 bytes: 6 bytes come from the first frame, 7 from frame 1 (13
                    // in total), and 7 from frame 2 (20), which completes the message. Padding
                    // beyond the length is not copied.
                    int count = Math.Min(7, rxData.Length - rxCount);
                    Array.Copy(b, o + 1, rxData, rxCount, count);
                    rxCount += count;
                    rxSeq++;
                    if (rxCount >= rxData.Length)
                    {
                        // Cleared before dispatch, so stray consecutive frames after a complete
                        // message are dropped.
                        byte[] message = rxData;
                        rxData = null;
                        handleMessage(message);
                    }
                    break;
            }
        }

        private static byte[] copyOf(byte[] b, int offset, int count)
        {
            byte[] part = new byte[count];
            Array.Copy(b, offset, part, 0, count);
            return part;
        }

        private void handleMessage(byte[] m)
        {
            MMMU_Command_t cmd = actualCommand;
            // 0x62 and 0x6E are the UDS positive answers to 0x22 and 0x2E (the service plus 0x40).
            // The answer echoes the identifier, so the data starts at byte 3.
            if (m[0] == 0x62 && m.Length >= 3)
                handleData((MMU_MsgIDs)((m[1] << 8) | m[2]), copyOf(m, 3, m.Length - 3), cmd);
            else if (m[0] == 0x6E)
                handleWriteAnswer(m, cmd);
            // Every complete message ends the request, whatever its content, so a negative or
            // unknown answer frees the loop at once instead of after the timeout.
            lock (commandOrder)
                finishRequest();
        }

        private void handleWriteAnswer(byte[] m, MMMU_Command_t cmd)
        {
            TabPageHolder tabs = currentApp._TabPageHolder;
            switch (cmd)
            {
                // The source the user chose is the box's source once acknowledged.
                case MMMU_Command_t.MMU_SOURCE_AM: deviceDataSource = AudioSourceSelection.AMMode; break;
                case MMMU_Command_t.MMU_SOURCE_FM: deviceDataSource = AudioSourceSelection.FMMode; break;
                case MMMU_Command_t.MMU_SOURCE_MP3: deviceDataSource = AudioSourceSelection.MP3; break;
                case MMMU_Command_t.MMU_SOURCE_BT: deviceDataSource = AudioSourceSelection.Bluetooth; break;
                case MMMU_Command_t.MMU_StoreFMPresetStation:
                case MMMU_Command_t.MMU_RemoveFMPresetStation:
                    // Only a store answer releases the station screen, passing true when the byte
                    // after the echoed identifier is 0. Store and remove both queue a re-read of
                    // the presets, names before frequencies.
                    if (cmd == MMMU_Command_t.MMU_StoreFMPresetStation && m.Length > 3 && tabs._FMStationPage != null)
                        tabs._FMStationPage.releaseFMStatonScreen(m[3] == 0);
                    addItemToCommandOrder(MMMU_Command_t.MMU_GetPresentFMStationNames, false, false);
                    addItemToCommandOrder(MMMU_Command_t.MMU_GetPresentFMStationFrequencies, false, false);
                    break;
                case MMMU_Command_t.MMU_StoreAMPresetStation:
                case MMMU_Command_t.MMU_RemoveAMPresetStation:
                    if (cmd == MMMU_Command_t.MMU_StoreAMPresetStation && m.Length > 3 && tabs._AMStationPage != null)
                        tabs._AMStationPage.releaseAMStatonScreen(m[3] == 0);
                    // AM presets carry no names, so only their frequencies are read again.
                    addItemToCommandOrder(MMMU_Command_t.MMU_GetPresentAMStationFrequencies, false, false);
                    break;
            }
        }

        private void handleData(MMU_MsgIDs id, byte[] d, MMMU_Command_t cmd)
        {
            // Each case posts its UI work with BeginInvokeOnMainThread, so it runs later on the
            // main thread; each posted closure captures arrays or lists made for it alone.
            switch (id)
            {
                case MMU_MsgIDs.MainOPData:
                    // showOpData reads bytes 0 to 8, so shorter answers are ignored.
                    if (d.Length >= 9)
                        Device.BeginInvokeOnMainThread(() => showOpData(d));
                    break;
                case MMU_MsgIDs.RDSStationName:
                    string rdsText = Encoding.ASCII.GetString(d);
                    // The answer to the AM RDS request is decoded but shown nowhere.
                    if (cmd != MMMU_Command_t.MMU_GetAMRDSData)
                        Device.BeginInvokeOnMainThread(() => FM_Page._FMViewModel.RDSText = rdsText);
                    break;
                case MMU_MsgIDs.MP3PlayerData:
                case MMU_MsgIDs.BTPlayerData:
                    if (d.Length >= 5)
                        Device.BeginInvokeOnMainThread(() => showPlayerData(id == MMU_MsgIDs.MP3PlayerData, d));
                    break;
                case MMU_MsgIDs.VersionData:
                    // The versions are separated by NUL; the first two parts are shown and any
                    // further parts are ignored.
                    string[] versions = Encoding.UTF8.GetString(d).Split('\0');
                    if (versions.Length >= 2)
                        Device.BeginInvokeOnMainThread(() => currentApp._TabPageHolder._ExtSettings_Page.updateVersionData(versions[0], versions[1]));
                    break;
                case MMU_MsgIDs.PresentFMStationNames:
                    List<string> names = new List<string>();
                    // Names are fixed 8-byte slots, and a trailing part shorter than 8 is dropped:
                    // 20 bytes give 2 names. The names are only stored here and are shown with the
                    // next frequency answer.
                    for (int i = 0; i + 8 <= d.Length; i += 8)
                        names.Add(Encoding.ASCII.GetString(d, i, 8));
                    fmStationNames = names;
                    break;
                case MMU_MsgIDs.PresentFMStationFrequencies:
                case MMU_MsgIDs.PresentAMStationFrequencies:
                    List<int> frequencies = new List<int>();
                    for (int i = 0; i + 2 <= d.Length; i += 2)
                        frequencies.Add((d[i] << 8) | d[i + 1]);
                    // Taken now, so the closure keeps the names that were current at this answer;
                    // the AM page ignores them.
                    List<string> stationNames = fmStationNames;
                    Device.BeginInvokeOnMainThread(() => showStations(id == MMU_MsgIDs.PresentFMStationFrequencies, stationNames, frequencies));
                    break;
                case MMU_MsgIDs.EQ_BASS:
                case MMU_MsgIDs.EQ_MIDDLE:
                case MMU_MsgIDs.EQ_HIGH:
                case MMU_MsgIDs.EQ_LOUD:
                case MMU_MsgIDs.Balance_Fader:
                    // Balance_Fader needs a second byte, which showEQData checks.
                    if (d.Length >= 1)
                        Device.BeginInvokeOnMainThread(() => showEQData(id, d));
                    break;
            }
        }

        private static int tabOfSource(AudioSourceSelection source)
        {
            switch (source)
            {
                case AudioSourceSelection.AMMode: return 0;
                case AudioSourceSelection.FMMode: return 1;
                case AudioSourceSelection.MP3: return 2;
                case AudioSourceSelection.Bluetooth: return 3;
            }
            // Any other source gets -1, for which showOpData leaves the tab unchanged.
            return -1;
        }

        private void showOpData(byte[] d)
        {
            TabPageHolder tabs = currentApp._TabPageHolder;
            // Layout: source, signed volume, flags (bit 0 mute, bit 1 USB), FM and AM frequency as
            // big-endian 16-bit values, then the FM and AM preset numbers.
            AudioSourceSelection source = (AudioSourceSelection)d[0];
            sbyte volume = (sbyte)d[1];
            bool mute = (d[2] & 0x01) != 0;
            int fmFrequency = (d[3] << 8) | d[4];
            int amFrequency = (d[5] << 8) | d[6];

            tabs.setUSBState((d[2] & 0x02) != 0);
            // The tab follows the box only when the source changes, so a tab the user picks stays
            // until the box reports a different source.
            if (source != deviceDataSource && tabOfSource(source) >= 0)
                tabs.selectTab(tabOfSource(source));
            deviceDataSource = source;

            // While a volume write waits for its answer, the sliders keep the user's value.
            if (!disableVolUpdate)
            {
                setFromBox(tabs._FM_Page.fmVolSlider, tabs._FM_Page.OnFMvolSliderValueChanged, () => FM_Page._FMViewModel.MasterVolume = volume);
                setFromBox(tabs._AM_Page.amVolSlider, tabs._AM_Page.OnAMvolSliderValueChanged, () => tabs._AM_Page.amVolSlider.Value = volume);
                setFromBox(tabs._USB_Page.mp3VolSlider, tabs._USB_Page.OnMp3volSliderValueChanged, () => tabs._USB_Page.mp3VolSliderUpdateValue(volume));
                setFromBox(tabs._BT_Page.BTVolSlider, tabs._BT_Page.OnbtvolSliderValueChanged, () => tabs._BT_Page.btVolSliderUpdateValue(volume));
            }
            // Each page gets the new and the previous mute state; the stored state is updated only
            // afterwards.
            tabs._FM_Page.changeVolMuteIcon(mute, deviceDataMuteActive);
            tabs._AM_Page.changeVolMuteIcon(mute, deviceDataMuteActive);
            tabs._USB_Page.changeVolMuteIcon(mute, deviceDataMuteActive);
            tabs._BT_Page.changeVolMuteIcon(mute, deviceDataMuteActive);
            deviceDataMuteActive = mute;

            FM_Page._FMViewModel.FrequencyText = GUI_Utilities.calculateFrequency(fmFrequency) + " MHz";
            // The slider value is a percentage of the FM band: a raw 9850 becomes 98.50 and maps
            // to (98.50 - FM_LOWER_FREQ) * 100 / (FM_UPPER_FREQ - FM_LOWER_FREQ).
            FM_Page._FMViewModel.FrequencySliderValue = (fmFrequency / 100.0 - AppConstants.FM_LOWER_FREQ) * 100 / (AppConstants.FM_UPPER_FREQ - AppConstants.FM_LOWER_FREQ);
            tabs._AM_Page.updateAMTuningFrequency(amFrequency * 100);
            if (tabs._FMStationPage != null)
                tabs._FMStationPage.setActualPreset(d[7]);
            if (tabs._AMStationPage != null)
                tabs._AMStationPage.setActualPreset(d[8]);

            // Only the first operating-data answer after initialReadOut switches the startup
            // screen.
            if (startupPending)
            {
                startupPending = false;
                currentApp.switchStartupScreen();
            }
        }

        /// <summary>
        /// Sets a control to the box's value with the page's handler detached, so that the value
        /// is not sent back to the box.
        /// </summary>
        private static void setFromBox(Slider slider, EventHandler<ValueChangedEventArgs> handler, Action set)
        {
            // -= removes the handler only when it is the same method on the same page instance
            // that was attached, as every caller here passes.
            slider.ValueChanged -= handler;
            set();
            slider.ValueChanged += handler;
        }

        private static string formatTime(int seconds)
        {
            // Example: 125 gives 2:05. Minutes are not capped, so 3725 gives 62:05.
            return (seconds / 60) + ":" + (seconds % 60).ToString("00");
        }

        private void showPlayerData(bool isMP3, byte[] d)
        {
            // Byte 0 holds play (bit 0), shuffle (bit 1) and repeat (bit 2). Position and length
            // are big-endian values shown as seconds, followed by artist, album and title
            // separated by NUL.
            bool isPlaying = (d[0] & 0x01) != 0;
            bool shuffle = (d[0] & 0x02) != 0;
            bool repeat = (d[0] & 0x04) != 0;
            int position = (d[1] << 8) | d[2];
            int length = (d[3] << 8) | d[4];
            string[] texts = Encoding.UTF8.GetString(d, 5, d.Length - 5).Split('\0');
            // Split always yields at least one part, so artist exists even when the text is empty;
            // a missing album or title becomes empty.
            string artist = texts[0];
            string album = texts.Length > 1 ? texts[1] : "";
            string title = texts.Length > 2 ? texts[2] : "";
            // Example: position 30 of 120 gives 25. A length of 0 gives 0 instead of dividing by
            // zero.
            double progress = length > 0 ? position * 100.0 / length : 0;
            TabPageHolder tabs = currentApp._TabPageHolder;

            if (isMP3)
            {
                tabs._USB_Page.updateMP3Data(artist, album, title);
                tabs._USB_Page.updateMP3TrackData(formatTime(position), formatTime(length), progress, isPlaying, mp3IsPlaying);
                mp3IsPlaying = isPlaying;
                // While a shuffle or repeat write is pending, both the icon and the stored state
                // stay as they were.
                if (!disableMP3ShuffleUpdate)
                {
                    tabs._USB_Page.changeShuffleIcon(shuffle, deviceDataMp3ShuffleActive);
                    deviceDataMp3ShuffleActive = shuffle;
                }
                if (!disableMP3RepeatUpdate)
                {
                    tabs._USB_Page.changeRepeatIcon(repeat, deviceDataMp3RepeatActive);
                    deviceDataMp3RepeatActive = repeat;
                }
            }
            else
            {
                tabs._BT_Page.updateBTData(artist, album, title);
                tabs._BT_Page.updateBTTrackData(formatTime(position), formatTime(length), progress, isPlaying, BTIsPlaying);
                // The counter stops at 2, so it does not grow further while polling continues;
                // BTIsPlaying is updated even on answers where the page is not told.
                if (SetBTPlayState < 2)
                    SetBTPlayState++;
                if (SetBTPlayState >= 2)
                    tabs._BT_Page.updateBTPlayState(isPlaying, BTIsPlaying);
                BTIsPlaying = isPlaying;
            }
        }

        private void showStations(bool isFM, List<string> names, List<int> frequencies)
        {
            TabPageHolder tabs = currentApp._TabPageHolder;
            IReadOnlyList<Page> stack = tabs.Navigation.NavigationStack;
            // Stations are drawn only while the station page is on the navigation stack; an answer
            // that arrives while the page is closed is dropped.
            if (isFM && tabs._FMStationPage != null && stack.Contains(tabs._FMStationPage))
                tabs._FMStationPage.drawStations(names, frequencies);
            if (!isFM && tabs._AMStationPage != null && stack.Contains(tabs._AMStationPage))
                tabs._AMStationPage.drawStations(frequencies);
        }

        private void showEQData(MMU_MsgIDs id, byte[] d)
        {
            EqualizerPage eq = currentApp._TabPageHolder._EqualizerPage;
            // Levels are signed, so 0xFD reads as -3.
            sbyte value = (sbyte)d[0];
            switch (id)
            {
                case MMU_MsgIDs.EQ_BASS:
                    // A pending write holds back both the slider and the stored value; otherwise
                    // the stored value follows the box, and a later write starts from it.
                    if (disableBassUpdate) return;
                    deviceDataEQ_BASS = value;
                    setFromBox(eq.sld_Bass, eq.OnBassSliderValueChanged, () => eq.sld_Bass.Value = value);
                    break;
                case MMU_MsgIDs.EQ_MIDDLE:
                    if (disableMiddleUpdate) return;
                    deviceDataEQ_MIDDLE = value;
                    setFromBox(eq.sld_Middle, eq.OnMiddleSliderValueChanged, () => eq.sld_Middle.Value = value);
                    break;
                case MMU_MsgIDs.EQ_HIGH:
                    if (disableHighUpdate) return;
                    deviceDataEQ_HIGH = value;
                    setFromBox(eq.sld_High, eq.OnHighSliderValueChanged, () => eq.sld_High.Value = value);
                    break;
                case MMU_MsgIDs.EQ_LOUD:
                    if (disableLoudUpdate) return;
                    deviceDataEQ_LOUD = value;
                    // The switch is on when the box reports 0; its handler is detached so that
                    // setting the switch sends no write.
                    eq.swt_Loud.Toggled -= eq.OnLoudSwitchValueChanged;
                    eq.swt_Loud.IsToggled = value == 0;
                    eq.swt_Loud.Toggled += eq.OnLoudSwitchValueChanged;
                    break;
                case MMU_MsgIDs.Balance_Fader:
                    // Byte 0 is balance and byte 1 is fader. Each is held back by its own flag,
                    // though one balance/fader write clears both flags.
                    if (d.Length < 2) return;
                    if (!disableBalanceUpdate)
                    {
                        deviceDataEQ_BALANCE = value;
                        setFromBox(eq.sld_Balance, eq.OnBalanceSliderValueChanged, () => eq.sld_Balance.Value = value);
                    }
                    if (!disableFaderUpdate)
                    {
                        deviceDataEQ_FADER = (sbyte)d[1];
                        setFromBox(eq.sld_Fader, eq.OnFaderSliderValueChanged, () => eq.sld_Fader.Value = deviceDataEQ_FADER);
                    }
                    break;
            }
        }
    }
}
