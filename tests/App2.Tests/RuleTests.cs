/*
 * Checks the rules the app's jobs rest on, against the app that the shared "app" collection starts
 * once. The rules cover how incoming bytes are split into frames, how the command queue orders,
 * drops and fills commands, surviving a refused request, how update flags hold box values back,
 * how presets, frequencies and covers are shown, and how the Bluetooth link is chosen and
 * restored. Several tests change the box's state with box(...), act on the UI thread with
 * main(...) and poll with waitFor(...). The link test instead launches a separate process against
 * its own listener. All tests share one running app and box, so state one test leaves behind can
 * be seen by later ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using App2.Droid;
using App2.Helpers;
using App2.Pages;
using Android.Bluetooth;
using WebServices;
using Xamarin.Forms;
using Xunit;
using static App2.Tests.Running;

namespace App2.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: frames, the command queue, refusals, the update flags,
    /// the presets' count rule, frequencies, covers and the Bluetooth link.
    /// </summary>
    [Collection("app")]
    public class RuleTests
    {
        /// <summary>
        /// Pads the given bytes with zeros to an eight-byte frame, so a three-byte call compares
        /// equal to what the app writes; more than eight bytes makes CopyTo throw.
        /// </summary>
        private static byte[] frame(params byte[] bytes)
        {
            byte[] f = new byte[8];
            bytes.CopyTo(f, 0);
            return f;
        }

        /// <summary>
        /// Blocks until exactly eight bytes arrive; ReadExactly throws EndOfStreamException if the
        /// peer closes first, and the client's ReceiveTimeout bounds the wait.
        /// </summary>
        private static byte[] readFrame(NetworkStream stream)
        {
            byte[] f = new byte[8];
            stream.ReadExactly(f, 0, 8);
            return f;
        }

        [Fact]
        public void Frames_a_partial_frame_is_kept_and_whole_frames_are_consumed()
        {
            // With a 24-byte buffer, 13 bytes are one whole 8-byte frame plus 5 left over, and
            // true is expected; 16 bytes are exactly two frames, and false is expected.
            Assert.True(Mmu.checkIncomingData(new byte[24], 13));
            Assert.False(Mmu.checkIncomingData(new byte[24], 16));
        }

        [Fact]
        public void Link_one_request_at_a_time_an_unanswered_one_dropped_and_a_first_frame_answered_with_flow_control()
        {
            // Port 0 lets the OS choose a free port, whose number goes into STUB_BT_BOXES so that
            // the launched app's box address resolves to this listener.
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            using (Process app = launch(new Dictionary<string, string> { { "STUB_BT_BOXES", "00:1A:7D:00:00:04=127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port } }))
            {
                // The launched app connects here as if to the box; the 30-second timeout makes a
                // silent app fail the read instead of hanging the test.
                TcpClient box = peer.AcceptTcpClient();
                box.ReceiveTimeout = 30000;
                NetworkStream stream = box.GetStream();
                Assert.Equal(frame(0x02, 0x10, 0x03), readFrame(stream));
                // The first request goes unanswered, so the next frame should come only after the
                // app gives up on it; 900 to 5000 ms checks that it waited but did not stall.
                Stopwatch unanswered = Stopwatch.StartNew();
                Assert.Equal(frame(0x03, 0x22, 0x02, 0x12), readFrame(stream));
                Assert.InRange(unanswered.ElapsedMilliseconds, 900, 5000);

                // Sends the first frame of a longer reply; the app must answer with the 0x30 frame
                // before the rest is written on the next lines.
                stream.Write(frame(0x10, 0x0A, 0x62, 0x02, 0x12, (byte)'H', (byte)'W', 0x00));
                Assert.Equal(frame(0x30), readFrame(stream));
                stream.Write(frame(0x21, (byte)'S', (byte)'W', 0x00));
                // Once the rest of the reply arrives, the app is expected to move on to its next
                // request.
                Assert.Equal(frame(0x03, 0x22, 0x02, 0xA0), readFrame(stream));
                // The process is killed inside the using block, so Dispose only releases the
                // handle; the listener is stopped afterwards.
                app.Kill();
            }
            peer.Stop();
        }

        [Fact]
        public void Queue_puts_a_command_at_the_head_drops_a_waiting_double_and_takes_values_at_send_time()
        {
            // Volume starts at 0 so that each step can be counted.
            box(s => s.Volume = 0);
            main(() =>
            {
                // With the third argument false, the second identical command is expected to be
                // dropped while the first still waits, giving one step only.
                Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Up, false, false);
                Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Up, false, false);
            });
            waitFor(() => box(s => s.Volume) == 1, "one volume step");
            // The pause gives a second step time to appear if the double had been sent.
            Thread.Sleep(1000);
            Assert.Equal(1, box(s => s.Volume));

            main(() =>
            {
                // With the third argument true, both commands run, taking the volume from 1 to 3.
                Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Up, false, true);
                Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Up, false, true);
            });
            waitFor(() => box(s => s.Volume) == 3, "two volume steps");

            main(() =>
            {
                // The up command, queued with the second argument true, goes to the head and runs
                // first (3 to 4). The set runs after it and sends -9, the value at send time, not
                // the -5 present when it was queued. The wait therefore excludes both 3 and 4.
                Mmu.setVolumeToValue = -5;
                Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_SetValue, false, false);
                Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_Volume_Up, true, true);
                Mmu.setVolumeToValue = -9;
            });
            waitFor(() => box(s => s.Volume) != 3 && box(s => s.Volume) != 4, "the volume set");
            Thread.Sleep(1000);
            Assert.Equal(-9, box(s => s.Volume));
        }

        [Fact]
        public void Refusal_of_an_empty_preset_changes_nothing_and_the_link_goes_on()
        {
            // Preset 7 is empty and the preset marker starts at 0xFF, so any change to FmPreset
            // would show that the refused call took effect.
            box(s => { s.FmPresets[7] = new Box.Preset { Name = "", Frequency = 0 }; s.FmFrequency = 9500; s.FmPreset = 0xFF; });
            main(() =>
            {
                Mmu.callFMStationNumber = 7;
                Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_CallFMPresetStation, true, true);
                // The tune queued behind the refused call proves the link goes on, taking 9500 to
                // 9510.
                Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_FM_tuneUp, false, true);
            });
            waitFor(() => box(s => s.FmFrequency) == 9510, "the tune after the refusal");
            Assert.Equal(0xFF, box(s => s.FmPreset));
        }

        [Fact]
        public void Update_flag_keeps_the_box_value_out_until_the_write_is_acknowledged_and_box_values_are_not_sent_back()
        {
            EqualizerPage eq = Tabs._EqualizerPage;
            // Picks a value that differs from the slider's current one, so setting it causes a
            // write.
            int first = main(() => eq.sld_Bass.Value == 1 ? 2 : 1);
            main(() => eq.sld_Bass.Value = first);
            waitFor(() => box(s => s.Eq.Bass) == first && !Mmu.disableBassUpdate, "the bass written and acknowledged");
            // Raising the flag by hand holds a write as pending; the box's 9, read while the flag
            // is set, must not reach the slider.
            main(() => Mmu.disableBassUpdate = true);
            box(s => s.Eq.Bass = 9);
            main(() => Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_GetEQ_BASS, false, false));
            Thread.Sleep(1500);
            Assert.Equal(first, main(() => eq.sld_Bass.Value));

            // After the acknowledgement clears the flag, the box's -3 reaches the slider, and the
            // pause checks that the box still holds -3 after the slider takes it.
            main(() => eq.sld_Bass.Value = 4);
            waitFor(() => box(s => s.Eq.Bass) == 4 && !Mmu.disableBassUpdate, "the write acknowledged");
            box(s => s.Eq.Bass = -3);
            main(() => Mmu.addItemToCommandOrder(MMMU_Command_t.MMU_GetEQ_BASS, false, false));
            waitFor(() => eq.sld_Bass.Value == -3, "the box's bass shown again");
            Thread.Sleep(1000);
            Assert.Equal(-3, box(s => s.Eq.Bass));
        }

        [Fact]
        public void Presets_are_drawn_only_from_twelve_names_and_twelve_frequencies()
        {
            // Code 2 with the FM tab selects the FM source, and the station list page is opened
            // after that.
            source(2, Tabs._FM_Page);
            main(() => Tabs.switchToFMStationPage(false));
            FMStationPage list = main(() => Tabs._FMStationPage);
            // Row frequencies read "0" until the box's presets arrive.
            waitFor(() => rows(list.table)[0].Frequency != "0", "the presets");
            string first = main(() => rows(list.table)[0].Frequency);
            // Eleven names and frequencies are ignored, leaving the first row unchanged. Twelve
            // are drawn, with 9000 shown as "90.00" and the name's trailing spaces trimmed.
            main(() => list.drawStations(Enumerable.Repeat("ELEVEN", 11).ToList(), Enumerable.Repeat(9000, 11).ToList()));
            Assert.Equal(first, main(() => rows(list.table)[0].Frequency));
            main(() => list.drawStations(Enumerable.Repeat("TWELVE  ", 12).ToList(), Enumerable.Repeat(9000, 12).ToList()));
            Assert.Equal("90.00", main(() => rows(list.table)[0].Frequency));
            Assert.Equal("TWELVE", main(() => rows(list.table)[11].RDSName));
            // Pops the list so that later tests start from the tabs.
            main(() => list.Navigation.PopAsync());
        }

        [Fact]
        public void Frequency_text_pads_the_hundredths()
        {
            // Values are in hundredths: 10105 gives "101.05", with the hundredths padded to two
            // digits, and 0 gives a plain "0".
            Assert.Equal("101.05", GUI_Utilities.calculateFrequency(10105));
            Assert.Equal("101.50", GUI_Utilities.calculateFrequency(10150));
            Assert.Equal("0", GUI_Utilities.calculateFrequency(0));
        }

        [Fact]
        public void Cover_lookup_that_fails_shows_the_placeholder_and_retries()
        {
            // Track index 1 shows the artist "Unknown Band"; playback stays off.
            box(s => { s.Usb.Index = 1; s.Usb.Playing = false; });
            source(6, Tabs._USB_Page);
            waitFor(() => Tabs._USB_Page.lab_deviceData_MP3ArtistName.Text == "Unknown Band", "the unknown track");
            // With the cover server stopped, the lookup for the known track fails, so the
            // placeholder image is expected.
            Web.Stop();
            box(s => s.Usb.Index = 0);
            waitFor(() => Tabs._USB_Page.lab_deviceData_MP3ArtistName.Text == "Miles Davis", "the known track");
            Thread.Sleep(1000);
            Assert.Equal("placeholder.png", main(() => file(Tabs._USB_Page.AlbumCover.Source)));
            // A new server on the same port, with the same answers, lets the app's retry load the
            // cover from a URI; it also replaces the fixture's Web for later tests.
            Web = new CoverServer(WebAnswers);
            Web.Start(WebPort);
            waitFor(() => Tabs._USB_Page.AlbumCover.Source is UriImageSource, "the cover after the retry");
        }

        [Fact]
        public void Bonded_boxes_are_tried_the_last_used_first()
        {
            BluetoothFunctionality bluetooth = new BluetoothFunctionality();
            main(() => bluetooth.BT_init(new BluetoothReciever()));
            // The fixture lists 02 before 01, yet 01, the box the app connected to at start, is
            // expected first.
            Assert.Equal(new[] { "00:1A:7D:00:00:01", "00:1A:7D:00:00:02" }, bluetooth.checkBondedDevice().Select(d => d.Address));
        }

        [Fact]
        public void Broken_pipe_marks_the_link_down_and_the_app_connects_again()
        {
            TcpListener peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            BluetoothFunctionality bluetooth = new BluetoothFunctionality();
            // The third argument maps the device onto the local listener; the UUID is the standard
            // Serial Port Profile service id.
            bluetooth.BT_RFSocket = new BluetoothDevice("peer", "00:1A:7D:00:00:05", "127.0.0.1:" + ((IPEndPoint)peer.LocalEndpoint).Port)
                .CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
            bluetooth.BT_RFSocket.ConnectAsync().Wait();
            // Closing the accepted socket breaks the pipe. Sends repeat, at most 40 times 50 ms
            // apart, until one fails and the app clears BTconnected.
            peer.AcceptTcpClient().Client.Close();
            for (int i = 0; i < 40 && CurrentApp.BTconnected; i++)
            {
                bluetooth.sendDateOverBT(frame(0x02, 0x3E, 0x00), 8);
                Thread.Sleep(50);
            }
            Assert.False(CurrentApp.BTconnected);
            peer.Stop();
            // With the listener gone, the app is expected to reconnect to the fixture's box and to
            // have no modal page open.
            waitFor(() => CurrentApp.BTconnected && Tabs.Navigation.ModalStack.Count == 0, "the app connected again");
        }

        [Fact]
        public void Long_text_scrolls_sideways_pausing_at_the_ends()
        {
            // Content 160 wide in a view 100 wide leaves 60 to scroll; the test expects the first
            // step at 3 and the twentieth at 60, then a return to 0.
            SlowScrollView scroll = main(() => new SlowScrollView { Orientation = ScrollOrientation.Horizontal, Content = new Label(), Speed = ScrollSpeedEnum.Fast });
            List<double> positions = new List<double>();
            main(() =>
            {
                scroll.Layout(new Rectangle(0, 0, 100, 40));
                scroll.Content.Layout(new Rectangle(0, 0, 160, 40));
                // The handler is attached before Enable so that the first position is caught.
                scroll.ScrollToRequested += (s, e) => positions.Add(e.ScrollX);
                scroll.Enable = true;
            });
            waitFor(() => positions.Contains(60) && positions.Last() == 0, "a pass to the end and back", 20);
            main(() => scroll.Enable = false);
            Assert.Equal(3, positions[0]);
            Assert.Equal(60, positions[19]);
        }
    }
}
