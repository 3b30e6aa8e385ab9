/*
 * Checks the first start and the home screen: terms, then location choice on a fresh boot, and
 * home on later boots. It also checks which screen each home button and drawer item opens, and
 * which refill kinds the refill button offers.
 */
using Android.Host;
using Xunit;

namespace AppTests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartAsksForTermsAndLocationThenLaterStartsGoHome()
        {
            Phone.Boot();
            Assert.Equal("AcceptTermsActivity", Phone.Top);
            AndroidHost.Tap("btnAccept");
            Assert.Equal("SelectPreferredLocationActivity", Phone.Top);
            // Toasts are drained, so the saved-location toast is looked for only among those the
            // pick produced.
            AndroidHost.TakeToasts();
            AndroidHost.Pick("location_list", 1);
            Assert.Contains("Your preferred location has been saved.", AndroidHost.TakeToasts());
            Assert.Equal("HomeScreenActivity", Phone.Top);
            // All four home buttons must be visible once setup is done.
            foreach (var button in new[] { "pocketHomeRefillButton", "pocketHomeConnectButton", "pocketHomeRemindersButton", "pocketHomeShowLocationsButton" })
                Assert.True(AndroidHost.IsShown(AndroidHost.FindView(button)));
            Phone.NoErrors();

            // A boot that is not fresh keeps the accepted terms and the chosen location, so it
            // must go straight home.
            Phone.Boot(fresh: false);
            Assert.Equal("HomeScreenActivity", Phone.Top);
            Phone.NoErrors();
        }

        [Theory]
        [InlineData("pocketHomeConnectButton", "SocialMediaLinkActivity")]
        [InlineData("pocketHomeRemindersButton", "ReminderActivity")]
        [InlineData("pocketHomeShowLocationsButton", "PharmacySelectionActivity")]
        [InlineData("navBarSettings", "SettingsActivity")]
        [InlineData("mi_messages", "MessagesActivity")]
        [InlineData("nav_drug_information", "WebViewActivity")]
        [InlineData("mycouncilresponses", "PharmacistQuestionActivity")]
        [InlineData("transferPage", "PrescriptionTransferActivity")]
        [InlineData("newPatientPage", "NewPatientActivity")]
        [InlineData("navProfileEditor", "ProfileSelectionActivity")]
        [InlineData("nav_cycle_tracker", "TrackerDetailsActivity")]
        public void HomeButtonsAndDrawerItemsOpenTheirScreens(string id, string screen)
        {
            Phone.BootHome();
            AndroidHost.Tap(id);
            Assert.Equal(screen, Phone.Top);
            Phone.NoErrors();
        }

        [Fact]
        public void TheRefillButtonOffersTheRefillKinds()
        {
            Phone.BootHome();
            AndroidHost.Tap("pocketHomeRefillButton");
            var dialog = AndroidHost.DescribeDialog(AndroidHost.OpenDialog);
            // The refill kinds must appear as dialog items in exactly this order.
            Assert.Equal(new[] { "Quick Refill", "Scan and Fill", "Refill from a Profile", "Multi-Step Refill" }, dialog.Items);
        }
    }
}
