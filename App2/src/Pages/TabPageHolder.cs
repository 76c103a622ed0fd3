/*
 * Holds the app's tabbed page: five tabs for four audio sources and settings, plus station and
 * equalizer pages that are pushed onto the navigation stack. When the user picks a tab,
 * OnTabChanged writes its index to the App's pageActive. For the four source tabs it also queues
 * that source's command to the box through App._MMUInterface. Selections the box makes come in
 * through selectTab, which raises a flag so that OnTabChanged sends nothing back. The USB tab
 * can't be chosen until setUSBState turns it on, and each real change raises USBChanged.
 */
using System;
using Xamarin.Forms;

namespace App2.Pages
{
    /// <summary>
    /// The tabs AM, FM, USB, BT and settings, in that order (USB is index 2). A tab the user
    /// chooses selects that source on the box; a tab the box selects sends nothing.
    /// </summary>
    public class TabPageHolder : TabbedPage
    {
        public AM_Page _AM_Page;
        public FM_Page _FM_Page;
        public USB_Page _USB_Page;
        public BT_Page _BT_Page;
        public ExtSettings_Page _ExtSettings_Page;
        public EqualizerPage _EqualizerPage;
        public FMStationPage _FMStationPage;
        public AMStationPage _AMStationPage;

        public bool isUSBEnabled = false;
        public event EventHandler<USBStateEventArgs> USBChanged;

        private App currentApp;
        private bool selectedByBox;
        /// <summary>
        /// Indexed by tab position: entries 0 to 3 are the commands for AM, FM, USB and BT. The
        /// settings tab, at 4, lies past the end, so choosing it sends no command.
        /// </summary>
        private static readonly MMMU_Command_t[] tabSources = { MMMU_Command_t.MMU_SOURCE_AM, MMMU_Command_t.MMU_SOURCE_FM, MMMU_Command_t.MMU_SOURCE_MP3, MMMU_Command_t.MMU_SOURCE_BT };

        public TabPageHolder()
        {
            currentApp = (App)Application.Current;

            _AM_Page = new AM_Page();
            _FM_Page = new FM_Page();
            _USB_Page = new USB_Page();
            _BT_Page = new BT_Page();
            _ExtSettings_Page = new ExtSettings_Page();
            _EqualizerPage = new EqualizerPage();

            Children.Add(_AM_Page);
            Children.Add(_FM_Page);
            Children.Add(_USB_Page);
            Children.Add(_BT_Page);
            Children.Add(_ExtSettings_Page);

            // Opens on the tab that App.pageActive names, which must be 0 to 4. The handler is
            // attached only afterwards, so this first selection sends no command.
            CurrentPage = Children[currentApp.pageActive];
            CurrentPageChanged += OnTabChanged;
        }

        private void OnTabChanged(object sender, EventArgs e)
        {
            if (selectedByBox)
                return;
            int index = Children.IndexOf(CurrentPage);
            // Going back through selectTab raises CurrentPageChanged again, and the selectedByBox
            // flag makes that second call return at once.
            if (index == 2 && !isUSBEnabled)
            {
                // No USB stick: the USB tab can't be chosen, go back to the active tab.
                selectTab(currentApp.pageActive);
                return;
            }
            currentApp.pageActive = index;
            if (index < tabSources.Length)
            {
                App._MMUInterface.addItemToCommandOrder(tabSources[index], true, false);
            }
        }

        /// <summary>
        /// Selects the tab of the source the box reports, without sending it back.
        /// </summary>
        public void selectTab(int index)
        {
            // The flag is up only while CurrentPage is assigned, because that assignment raises
            // CurrentPageChanged and runs OnTabChanged before it returns.
            selectedByBox = true;
            currentApp.pageActive = index;
            CurrentPage = Children[index];
            selectedByBox = false;
        }

        public void setUSBState(bool state)
        {
            // Repeated reports of the same state raise no event.
            if (state == isUSBEnabled)
                return;
            isUSBEnabled = state;
            USBChanged?.Invoke(this, new USBStateEventArgs(state));
        }

        public void switchToFMStationPage(bool add)
        {
            // Each call creates a new station page, so addStation is set before the page is pushed
            // and shown.
            _FMStationPage = new FMStationPage();
            _FMStationPage.addStation = add;
            Navigation.PushAsync(_FMStationPage);
        }

        public void switchToAMStationPage(bool add)
        {
            _AMStationPage = new AMStationPage();
            _AMStationPage.addStation = add;
            Navigation.PushAsync(_AMStationPage);
        }

        public void switchToEqualizerPage()
        {
            Navigation.PushAsync(_EqualizerPage);
        }

        public void switchToSettingsPageAfterDisconnect(bool popToRoot)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (popToRoot)
                    Navigation.PopToRootAsync();
                // Tab 4 is the settings tab.
                selectTab(4);
            });
        }
    }
}
