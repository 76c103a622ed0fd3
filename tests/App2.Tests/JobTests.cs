using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using App2.Droid;
using App2.Helpers;
using App2.Pages;
using Android.Support.Design.Widget;
using Box;
using WebServices;
using Xamarin.Forms;
using Xunit;
using static App2.Tests.Running;

namespace App2.Tests
{
    /// <summary>
    /// One test a job of the app, through its pages on the box stand-in.
    /// </summary>
    [Collection("app")]
    public class JobTests
    {
        [Fact]
        public void Job01_start_connects_to_the_box_reads_it_out_and_shows_its_state()
        {
            // The preferences file must hold the address of the box the app connected to, which
            // shows that the connection was saved at start.
            Assert.Contains("LAST_CONN=00:1A:7D:00:00:01", File.ReadAllText(Prefs));
            int fm = box(s => s.FmFrequency);
            // The expected text is built from the box's current value through the same
            // calculateFrequency plus " MHz", so the check holds whatever frequency earlier tests
            // left behind.
            waitFor(() => FM_Page._FMViewModel.FrequencyText == GUI_Utilities.calculateFrequency(box(s => s.FmFrequency)) + " MHz", "the box's FM frequency");
            // Once connected, the tab page must be the root of the navigation page, not a loading
            // or search page.
            Assert.Same(Tabs, main(() => ((NavigationPage)CurrentApp.MainPage).RootPage));
        }

        [Fact]
        public void Job02_a_tab_chosen_selects_the_source_and_the_box_source_selects_the_tab()
        {
            // Across these tests the box's source codes go with the tabs as 1 AM, 2 FM, 6 USB and
            // 11 BT.
            source(2, Tabs._FM_Page);
            // Choosing a tab must send a source change, and the box then reports AM as 1.
            main(() => Tabs.CurrentPage = Tabs._AM_Page);
            waitFor(() => box(s => s.Source) == 1, "the box on AM");
            // The change is made on the box side, so the app must follow it and switch to the BT
            // tab.
            box(s => s.Source = 11);
            waitFor(() => Tabs.CurrentPage == Tabs._BT_Page, "the BT tab");
        }

        [Fact]
        public void Job02_without_a_USB_stick_the_USB_tab_can_not_be_chosen()
        {
            source(2, Tabs._FM_Page);
            // With the stick gone the app must mark the USB tab as disabled before the tap is
            // tried.
            box(s => s.UsbStick = false);
            waitFor(() => !Tabs.isUSBEnabled, "the USB tab disabled");
            main(() => Tabs.CurrentPage = Tabs._USB_Page);
            // Nothing can be polled for a change that must not happen, so a fixed wait gives the
            // app time to act before the tab and the box source are checked as unchanged.
            Thread.Sleep(1500);
            Assert.Same(Tabs._FM_Page, main(() => Tabs.CurrentPage));
            Assert.Equal(2, box(s => s.Source));
            // The stick is put back because later tests share this box and need the USB tab.
            box(s => s.UsbStick = true);
            waitFor(() => Tabs.isUSBEnabled, "the USB tab enabled");
        }

        [Fact]
        public void Job03_FM_shows_frequency_RDS_text_and_slider_and_tunes_up_and_down()
        {
            source(2, Tabs._FM_Page);
            // The slider formula below shows that the box holds FM in hundredths of a MHz over
            // 87.50 to 108.00. At 10800 a step up would leave the band, so the box is moved to
            // 10790 first. Any other value is kept as it is.
            int before = box(s => s.FmFrequency == 10800 ? (s.FmFrequency = 10790) : s.FmFrequency);
            tap(image(Tabs._FM_Page, "next_high"));
            waitFor(() => box(s => s.FmFrequency) == before + 10, "the box tuned up");
            // RDS texts are keyed by the frequency as a string, so this sets the text the app
            // should show after tuning up.
            box(s => s.Rds[(before + 10).ToString()] = "Tuned up");
            waitFor(() => FM_Page._FMViewModel.FrequencyText == GUI_Utilities.calculateFrequency(before + 10) + " MHz"
                && FM_Page._FMViewModel.RDSText == "Tuned up", "the new frequency and its RDS text");
            // The slider maps 87.5 to 108.0 MHz onto 0 to 100. Starting at 9990, for example, the
            // new frequency 10000 gives (100.0 - 87.5) * 100 / 20.5 ≈ 60.98.
            double expected = ((before + 10) / 100.0 - 87.5) * 100 / 20.5;
            waitFor(() => Math.Abs(Tabs._FM_Page.fmFreqSlider.Value - expected) < 0.01, "the frequency slider");
            // The tap on prev must bring the box back to the exact starting frequency, so up and
            // down each move by the same step.
            tap(image(Tabs._FM_Page, "prev_high.png"));
            waitFor(() => box(s => s.FmFrequency) == before, "the box tuned down");
        }

        [Fact]
        public void Job04_FM_presets_are_listed_called_stored_and_deleted()
        {
            source(2, Tabs._FM_Page);
            // Slots are counted from 0, so slot 1 appears as preset 2. The 8870 in it must show as
            // "88.70". Slot 3 is filled only so that it can be deleted below.
            box(s => { s.FmPresets[1] = new Preset { Name = "JAZZ FM", Frequency = 8870 }; s.FmPresets[3] = new Preset { Name = "GONE", Frequency = 9000 }; s.FmFrequency = 9990; s.FmPreset = 0xFF; });
            tap(image(Tabs._FM_Page, "showStationList.png"));
            waitFor(() => top() is FMStationPage, "the FM station list");
            FMStationPage list = (FMStationPage)main(() => top());
            // The names come as a multi-frame answer, reassembled after the flow control.
            waitFor(() => rows(list.table)[1].RDSName == "JAZZ FM" && rows(list.table)[1].Frequency == "88.70", "the presets");

            PresetItemLayout gone = main(() => rows(list.table)[3]);
            // A swipe opens the delete column by widening movingCol. Its single button then sends
            // the delete, and the list must read the slot again, now with frequency 0.
            main(() => gone.OnDeleteBtnSwiped(EventArgs.Empty));
            Assert.True(main(() => gone.movingCol.Width.Value) > 0);
            main(() => ((IButtonController)all(gone).OfType<Button>().Single()).SendClicked());
            waitFor(() => box(s => s.FmPresets[3].Frequency) == 0 && rows(list.table)[3].Frequency == "0", "the preset deleted and re-read");

            // In the list opened by showStationList a tap calls the preset. The box must move to
            // slot 1 at 8870, and the list must close.
            tap(main(() => rows(list.table)[1]));
            waitFor(() => box(s => s.FmPreset == 1 && s.FmFrequency == 8870), "preset 2 called");
            waitFor(() => top() is TabPageHolder, "the list closed");

            tap(image(Tabs._FM_Page, "showStationList.png"));
            waitFor(() => top() is FMStationPage && top() != list, "the FM station list again");
            list = (FMStationPage)main(() => top());
            // When the list is opened again, the row of the active preset must carry the marking
            // color.
            waitFor(() => rows(list.table)[1].BackgroundColor == Color.FromHex("#c6daff"), "the active row marked");
            main(() => list.Navigation.PopAsync());

            box(s => s.FmFrequency = 9990);
            // addToStationList opens the same page type, but in store mode, so a tap there stores
            // the box's current 9990 instead of calling a preset.
            tap(image(Tabs._FM_Page, "addToStationList.png"));
            waitFor(() => top() is FMStationPage && top() != list, "the store list");
            list = (FMStationPage)main(() => top());
            // The answer to the question about overwriting a taken slot is queued on standard
            // input before the tap that raises it.
            Console.SetIn(new StringReader("Yes\n"));
            tap(main(() => rows(list.table)[1]));
            waitFor(() => box(s => s.FmPresets[1].Frequency) == 9990, "the taken slot overwritten after the yes");
            waitFor(() => top() is TabPageHolder, "the store list closed");
        }

        [Fact]
        public void Job05_AM_tunes_and_its_presets_are_called_stored_and_deleted()
        {
            source(1, Tabs._AM_Page);
            // AM is held in kHz. Slot 0 is given 531 and slot 4 is emptied (0), so both the
            // overwrite case and the empty-slot case can be tried.
            box(s => { s.AmFrequency = 999; s.AmPresets[0] = 531; s.AmPresets[4] = 0; });
            tap(image(Tabs._AM_Page, "next_high"));
            // The step up is 9 kHz: 999 becomes 1008.
            waitFor(() => box(s => s.AmFrequency) == 1008, "the box tuned up");
            // The AM slider maps 522 to 1620 kHz onto 0 to 100: (1008 - 522) * 100 / 1098 ≈ 44.26.
            waitFor(() => Math.Abs(Tabs._AM_Page.amFreqSlider.Value - (1008 - 522) * 100.0 / 1098) < 0.01, "the AM slider");

            tap(image(Tabs._AM_Page, "addToStationList.png"));
            waitFor(() => top() is AMStationPage, "the AM store list");
            AMStationPage list = (AMStationPage)main(() => top());
            waitFor(() => rows(list.table)[0].Frequency == "531", "the AM presets");
            // The "No" answer must leave slot 0 at 531. The fixed wait gives the app time to write
            // before this is checked.
            Console.SetIn(new StringReader("No\n"));
            tap(main(() => rows(list.table)[0]));
            Thread.Sleep(1500);
            Assert.Equal(531, box(s => s.AmPresets[0]));
            // Slot 4 is empty, so the store goes through to 1008 and the list closes.
            tap(main(() => rows(list.table)[4]));
            waitFor(() => box(s => s.AmPresets[4]) == 1008 && top() is TabPageHolder, "stored into the empty slot 5");

            tap(image(Tabs._AM_Page, "showStationList.png"));
            waitFor(() => top() is AMStationPage && top() != list, "the AM list");
            list = (AMStationPage)main(() => top());
            waitFor(() => rows(list.table)[0].Frequency == "531", "the AM presets");
            PresetItemLayout row = main(() => rows(list.table)[4]);
            // This is the same swipe and button as on the FM list, here emptying slot 4 again.
            main(() => row.OnDeleteBtnSwiped(EventArgs.Empty));
            main(() => ((IButtonController)all(row).OfType<Button>().Single()).SendClicked());
            waitFor(() => box(s => s.AmPresets[4]) == 0, "the AM preset deleted");
            // A tap in the list opened by showStationList calls slot 0, so the box must switch to
            // it at 531.
            tap(main(() => rows(list.table)[0]));
            waitFor(() => box(s => s.AmPreset == 0 && s.AmFrequency == 531), "preset 1 called");
        }

        [Fact]
        public void Job06_volume_and_mute_both_ways_on_the_four_source_pages()
        {
            // A volume set on the box must reach the sliders of all four source pages.
            box(s => s.Volume = 4);
            waitFor(() => Tabs._FM_Page.fmVolSlider.Value == 4 && Tabs._AM_Page.amVolSlider.Value == 4
                && Tabs._USB_Page.mp3VolSlider.Value == 4 && Tabs._BT_Page.BTVolSlider.Value == 4, "the box's volume on the four pages");
            // Setting the USB slider must write the box and then show on the other pages as well.
            // The value is negative, so the volume range goes below zero.
            main(() => Tabs._USB_Page.mp3VolSlider.Value = -7);
            waitFor(() => box(s => s.Volume) == -7 && Tabs._FM_Page.fmVolSlider.Value == -7, "the volume set from the USB page");

            // The mute state is read first, so the test works whichever state earlier tests left.
            // The expected icon is the one for the opposite state.
            bool muted = box(s => s.Mute);
            // The mute is toggled from the BT page, and the icons on all four pages must change.
            tap(Tabs._BT_Page.imgBtn_sendCMD_volMute);
            string icon = muted ? "speaker_high.png" : "speaker_mute_high.png";
            waitFor(() => box(s => s.Mute) != muted && file(Tabs._FM_Page.imgBtn_sendCMD_volMute.Source) == icon
                && file(Tabs._AM_Page.imgBtn_sendCMD_volMute.Source) == icon && file(Tabs._USB_Page.imgBtn_sendCMD_volMute.Source) == icon
                && file(Tabs._BT_Page.imgBtn_sendCMD_volMute.Source) == icon, "the mute toggled and shown");
        }

        [Fact]
        public void Job07_USB_player_shows_the_track_and_plays_skips_shuffles_and_repeats()
        {
            // The shared box may hold any track or mode from earlier tests, so the player starts
            // again from the first track, stopped, with shuffle and repeat off.
            box(s => { s.Usb.Index = 0; s.Usb.Position = 0; s.Usb.Playing = false; s.Usb.Shuffle = false; s.Usb.Repeat = false; });
            source(6, Tabs._USB_Page);
            USB_Page usb = Tabs._USB_Page;
            // The labels must show the box's first track, and its length must be shown as 9:05.
            waitFor(() => usb.lab_deviceData_MP3ArtistName.Text == "Miles Davis" && usb.lab_deviceData_MP3AlbumName.Text == "Kind of Blue"
                && usb.lab_deviceData_MP3TitleName.Text == "So What" && usb.lab_deviceData_MP3TrackTotalTime.Text == "9:05", "the USB track");
            tap(usb.imgBtn_sendCMD_MP3_Play);
            waitFor(() => box(s => s.Usb.Playing) && file(usb.imgBtn_sendCMD_MP3_Play.Source) == "pause_high.png", "playing");
            // While the player plays, the box advances the position, so the shown time and the
            // track slider must move away from zero.
            waitFor(() => usb.lab_deviceData_MP3TrackPlayTime.Text != "0:00" && usb.mp3TrackSlider.Value > 0, "the time running");
            Func<string[]> icons = () => new[] { file(usb.imgBtn_sendCMD_MP3_Shuffle.Source), file(usb.imgBtn_sendCMD_MP3_Repeat.Source) };
            // A tap shows the requested state at once, before the box answers.
            tap(usb.imgBtn_sendCMD_MP3_Shuffle);
            tap(usb.imgBtn_sendCMD_MP3_Repeat);
            Assert.Equal(new[] { "shuffle_active_high.png", "repeat_active_high.png" }, main(icons));
            waitFor(() => box(s => s.Usb.Shuffle && s.Usb.Repeat) && icons().SequenceEqual(new[] { "shuffle_active_high.png", "repeat_active_high.png" }), "shuffle and repeat on");
            // Tapping both again must switch the icons back at once, and then the box must turn
            // both modes off.
            tap(usb.imgBtn_sendCMD_MP3_Shuffle);
            tap(usb.imgBtn_sendCMD_MP3_Repeat);
            Assert.Equal(new[] { "shuffle_high.png", "repeat_high.png" }, main(icons));
            waitFor(() => !box(s => s.Usb.Shuffle || s.Usb.Repeat), "shuffle and repeat off");
            // Skipping is checked by the title shown for the next track, and then for the previous
            // one.
            tap(image(usb, "next_high"));
            waitFor(() => usb.lab_deviceData_MP3TitleName.Text == "Track 2", "the next track");
            tap(image(usb, "prev_high"));
            waitFor(() => usb.lab_deviceData_MP3TitleName.Text == "So What", "the previous track");
            tap(usb.imgBtn_sendCMD_MP3_Play);
            waitFor(() => !box(s => s.Usb.Playing) && file(usb.imgBtn_sendCMD_MP3_Play.Source) == "play_high.png", "paused");
        }

        [Fact]
        public void Job08_BT_player_shows_the_track_and_plays_and_skips()
        {
            // The BT player starts again from its first track, stopped, because the box is shared.
            box(s => { s.Bt.Index = 0; s.Bt.Playing = false; });
            source(11, Tabs._BT_Page);
            BT_Page bt = Tabs._BT_Page;
            waitFor(() => bt.lab_deviceData_BTArtistName.Text == "Daft Punk" && bt.lab_deviceData_BTTitleName.Text == "One More Time"
                && bt.btTextScrollContent.Text == "Daft Punk - Discovery - One More Time", "the BT track");
            tap(bt.imgBtn_sendCMD_bt_Play);
            waitFor(() => box(s => s.Bt.Playing) && bt.lab_deviceData_BTTrackPlayTime.Text != "0:00", "playing");
            // After the fixed wait the icon must still show pause, so later status answers from
            // the box do not turn it back to play.
            Thread.Sleep(1500);
            Assert.Equal("pause_high.png", main(() => file(bt.imgBtn_sendCMD_bt_Play.Source)));
            // A pause made on the box side must also show on the page.
            box(s => s.Bt.Playing = false);
            waitFor(() => file(bt.imgBtn_sendCMD_bt_Play.Source) == "play_high.png", "the box's pause shown");
            // The box is put at position 100, so a move back to 0 shows that the next tap changed
            // the track.
            int position = box(s => s.Bt.Position = 100);
            tap(image(bt, "next_high.png"));
            waitFor(() => box(s => s.Bt.Position) == 0, "the next track");
        }

        [Fact]
        public void Job09_album_cover_from_the_web_services_or_the_placeholder()
        {
            // Track 1 has no matching release, and the wait for its artist makes sure the switch
            // to track 0 below is a real track change.
            box(s => { s.Usb.Index = 1; s.Usb.Playing = false; });
            source(6, Tabs._USB_Page);
            waitFor(() => Tabs._USB_Page.lab_deviceData_MP3ArtistName.Text == "Unknown Band", "the unknown track");
            box(s => s.Usb.Index = 0);
            waitFor(() => (Tabs._USB_Page.AlbumCover.Source as UriImageSource)?.Uri.ToString()
                == "http://coverartarchive.org/release/2b4b6c5e-4e0c-4b48-9a1c-0f1e2d3c4b5a/front-250.png", "the cover of Kind of Blue");
            box(s => s.Usb.Index = 1);
            // A track without a matching release must fall back to the placeholder image.
            waitFor(() => file(Tabs._USB_Page.AlbumCover.Source) == "placeholder.png", "the placeholder for no match");

            // Names with & and the word error find their release; one without cover art shows the
            // placeholder and is not asked again.
            Release release = new Release { Artist = "Simon & Garfunkel", Album = "Trial and error", Id = "5d6e7f80-1a2b-4c3d-8e9f-a0b1c2d3e4f5", NoCover = true };
            // WebAnswers holds the releases the web services answer from, so this release can be
            // found while the app runs.
            WebAnswers.Releases.Add(release);
            // The track is appended and made current, and its index is kept so that the test can
            // come back to it later.
            int third = box(s => { s.Usb.Tracks.Add(new Track { Artist = release.Artist, Album = release.Album, Title = "Track 3", Length = 100 }); return s.Usb.Index = s.Usb.Tracks.Count - 1; });
            waitFor(() => Tabs._USB_Page.lab_deviceData_MP3ArtistName.Text == release.Artist, "the third track");
            // The first wait gives the app time to ask while there is no cover. The second, after
            // cover art is made available, gives it time to ask again if it would.
            Thread.Sleep(1500);
            release.NoCover = false;
            Thread.Sleep(1500);
            Assert.Equal("placeholder.png", main(() => file(Tabs._USB_Page.AlbumCover.Source)));
            // Leaving the track and coming back must start a new lookup, which now finds the
            // cover.
            box(s => s.Usb.Index = 0);
            waitFor(() => Tabs._USB_Page.AlbumCover.Source is UriImageSource, "the cover of Kind of Blue");
            box(s => s.Usb.Index = third);
            waitFor(() => (Tabs._USB_Page.AlbumCover.Source as UriImageSource)?.Uri.ToString()
                == "http://coverartarchive.org/release/" + release.Id + "/front-250.png", "the cover of the third track");
        }

        [Fact]
        public void Job10_settings_open_the_equalizer_and_show_the_version_after_six_taps()
        {
            // The settings page has one button, and clicking it must open the equalizer.
            main(() => ((IButtonController)all(Tabs._ExtSettings_Page).OfType<Button>().Single()).SendClicked());
            waitFor(() => top() is EqualizerPage, "the equalizer");
            main(() => Tabs.Navigation.PopAsync());
            Label title = main(() => all(Tabs._ExtSettings_Page).OfType<Label>().First(l => l.Text == "SETTINGS"));
            Label version = main(() => all(Tabs._ExtSettings_Page).OfType<Label>().First(l => l.Text != null && l.Text.StartsWith("HW Version")));
            // Five taps on the title must leave the version label hidden. The sixth must show it,
            // filled with the box's hardware and software versions.
            for (int i = 0; i < 5; i++)
                tap(title);
            Assert.False(main(() => version.IsVisible));
            tap(title);
            Assert.True(main(() => version.IsVisible));
            Assert.Equal("HW Version: HW 2.1 / SW Version: SW 1.07", main(() => version.Text));
        }

        [Fact]
        public void Job11_equalizer_shows_the_box_values_and_writes_its_controls()
        {
            EqualizerPage eq = Tabs._EqualizerPage;
            // The sliders must first show the box's values before any of them is changed.
            waitFor(() => eq.sld_Fader.Value == box(s => s.Eq.Fader) && eq.sld_High.Value == box(s => s.Eq.High), "the box's EQ values");
            main(() => { eq.sld_Bass.Value = 5; eq.sld_Middle.Value = -4; eq.sld_High.Value = 2; eq.sld_Balance.Value = 7; });
            main(() => eq.swt_Loud.IsToggled = !eq.swt_Loud.IsToggled);
            // The expected loudness follows the switch's new state: 0 when it is on, -10 when it
            // is off.
            int loudness = main(() => eq.swt_Loud.IsToggled) ? 0 : -10;
            // The fader is not touched, so its value is read before the writes and must be the
            // same after them.
            int fader = box(s => s.Eq.Fader);
            waitFor(() => box(s => s.Eq.Bass == 5 && s.Eq.Middle == -4 && s.Eq.High == 2 && s.Eq.Balance == 7 && s.Eq.Loudness == loudness), "the EQ written");
            Assert.Equal(fader, box(s => s.Eq.Fader));
        }

        [Fact]
        public void Job12_link_loss_shows_the_loading_page_until_the_box_answers_again()
        {
            TheBox.Stop();
            waitFor(() => Tabs.Navigation.ModalStack.LastOrDefault() is Loading_Page, "the loading page");
            // The EQ is changed while the link is down, so the new value can only appear through
            // the read-out after reconnecting.
            box(s => s.Eq.Middle = 6);
            // A new box on the same state and port takes the old one's place, and TheBox is
            // replaced so that later tests use the box that is running.
            MediaBox again = new MediaBox(TheBox.State);
            again.Start(BoxPort);
            TheBox = again;
            // The loading page must be gone and the main page back to the navigation page with the
            // tabs.
            waitFor(() => Tabs.Navigation.ModalStack.Count == 0 && CurrentApp.MainPage == CurrentApp.navPage, "the tabs again");
            waitFor(() => Tabs._EqualizerPage.sld_Middle.Value == 6, "the EQ read out after the reconnect");
        }

        [Fact]
        public void Job12_Bluetooth_off_on_resume_asks_to_enable_it_and_shows_the_settings_tab()
        {
            // The adapter is switched off and the app is resumed. The wait then needs the adapter
            // on again, the box connected and the settings tab chosen, so the app must ask for
            // Bluetooth on resume.
            main(() => Android.Bluetooth.BluetoothAdapter.DefaultAdapter.Disable());
            Android.App.Launcher.Resume();
            waitFor(() => Android.Bluetooth.BluetoothAdapter.DefaultAdapter.IsEnabled && CurrentApp.BTconnected
                && Tabs.Navigation.ModalStack.Count == 0 && Tabs.CurrentPage == Tabs._ExtSettings_Page, "the settings tab after Bluetooth is on again");
        }

        [Fact]
        public void Job12_Bluetooth_off_at_start_and_refused_ends_the_app()
        {
            // A separate app process starts with Bluetooth off and refuses the request to turn it
            // on. The app must then end by itself within 30 seconds.
            using (System.Diagnostics.Process app = launch(new Dictionary<string, string> { { "STUB_BT_ON", "0" }, { "STUB_BT_ENABLE_ANSWER", "cancel" } }))
            {
                expectLine(app, "Process ended");
                Assert.True(app.WaitForExit(30000), "the app did not end");
            }
        }

        [Fact]
        public void Job12_Bluetooth_off_at_start_and_accepted_connects()
        {
            // A second box on a free port, loaded fresh from box.json, keeps the extra app away
            // from the shared box. STUB_BT_BOXES maps the Bluetooth address the app finds to that
            // TCP address.
            int port = freePort();
            MediaBox other = new MediaBox(BoxState.load(Path.Combine(AppContext.BaseDirectory, "box.json")));
            other.Start(port);
            using (System.Diagnostics.Process app = launch(new Dictionary<string, string> { { "STUB_BT_ON", "0" }, { "STUB_BT_BOXES", "00:1A:7D:00:00:03=127.0.0.1:" + port } }))
            {
                expectLine(app, "Request: turn Bluetooth on?");
                // The resume after the start does not ask a second time.
                Assert.DoesNotContain("Request: turn Bluetooth on?", expectLine(app, "Screen: FM_Page"));
                // The app does not end by itself here, so it is killed before its box is stopped.
                app.Kill();
            }
            other.Stop();
        }

        [Fact]
        public void Job13_Android_renderers_grey_out_the_USB_tab_and_open_a_swiped_row()
        {
            source(2, Tabs._FM_Page);
            // The Android renderer is built directly on the main thread and bound to the shared
            // tab page, so its native tab strip can be touched.
            CustomTabbedPageRenderer renderer = main(() => new CustomTabbedPageRenderer());
            main(() => renderer.SetElement(Tabs));
            box(s => s.UsbStick = false);
            waitFor(() => !Tabs.isUSBEnabled, "the USB tab disabled");
            // The tab views sit in the first child of the sliding_tabs strip, and USB is the third
            // of them. A touch on it must be consumed, and the FM tab must stay chosen.
            TabLayout.TabView usbTab = main(() => (TabLayout.TabView)((Android.Views.ViewGroup)renderer.FindViewById<TabLayout>(Resource.Id.sliding_tabs).GetChildAt(0)).GetChildAt(2));
            Assert.True(main(() => usbTab.DispatchTouch(new Android.Views.MotionEvent())));
            Assert.Same(Tabs._FM_Page, main(() => Tabs.CurrentPage));
            box(s => s.UsbStick = true);
            waitFor(() => Tabs.isUSBEnabled, "the USB tab enabled");

            // The effect must be found under its full name, and CustomPage must map to
            // CustomPageRenderer through the renderer registrations.
            Assert.IsType<BlueSliderEffect>(main(() => Effect.Resolve("CustomEffects.BlueSliderEffect")));
            Assert.IsType<CustomPageRenderer>(Activator.CreateInstance(Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(main(() => new CustomPage()))));
            PresetItemLayout row = main(() => new PresetItemLayout(true));
            FancyGestureListener listener = new FancyGestureListener { actualElement = row };
            // A scroll of 25 along x on the gesture listener must open the row's delete column
            // just as a swipe does.
            main(() => listener.OnScroll(new Android.Views.MotionEvent(), new Android.Views.MotionEvent(), 25, 0));
            Assert.True(main(() => row.movingCol.Width.Value) > 0);
        }
    }
}
