/*
 * Starts the app with false passed to AppTest, and checks what start-up does in that state: the
 * subscription refusal and its retry, the no-network screen, and push notifications. It also
 * checks that DataPollingPage.trGetAdv fills the static advert dictionaries from the Server's
 * adverts. Request counts are read before and after each action to show which server calls were
 * made.
 */
using System.Collections.Generic;
using System.Linq;
using mivanor.Pages;
using Xunit;

namespace mivanor.Tests
{
    public class StartTests : AppTest
    {
        /// <summary>
        /// With false, start-up reports the subscription as not active, as the first test shows.
        /// </summary>
        public StartTests() : base(false) { }

        [Fact]
        public void StartShowsRefusalAndChecksAgainOnTap()
        {
            int before = Server.RequestCount("custGetOneSalesInfo");
            int adverts = Server.RequestCount("custGetMercProductNews");
            Host.Start();
            var screen = Host.Show();
            Assert.Contains("is not active", screen);
            Assert.Contains("[" + AppResources.AppResources.CheckSubscriptionAgain + "]", screen);
            // Start makes exactly one sales-info request, and each tap on the reload button makes
            // one more.
            Assert.Equal(before + 1, Server.RequestCount("custGetOneSalesInfo"));

            Host.Tap("trReloadBtn");
            screen = Host.Show();
            Assert.Equal(before + 2, Server.RequestCount("custGetOneSalesInfo"));
            Assert.Contains("is not active", screen);
            Assert.Contains("[" + AppResources.AppResources.CheckSubscriptionAgain + "]", screen);
            // While the subscription is refused, no adverts are requested.
            Assert.Equal(adverts, Server.RequestCount("custGetMercProductNews"));
        }

        [Fact]
        public void StartWithoutNetworkShowsDataConnectionAndTryAgain()
        {
            int before = Server.RequestCount("custGetOneSalesInfo");
            StandIn.Device.NetworkOn = false;
            Host.Start();
            var screen = Host.Show();
            Assert.Contains(AppResources.AppResources.DataConnection, screen);
            Assert.Contains("[" + AppResources.AppResources.TryAgain + "]", screen);
            // With no network, start-up stops before asking the server about the subscription.
            Assert.Equal(before, Server.RequestCount("custGetOneSalesInfo"));
        }

        [Fact]
        public void PushWithTitleIsScheduledAndEmptyPushIsNot()
        {
            Host.Start();
            Host.Show();
            Host.Push("Hello", "World", new Dictionary<string, string> { { "order", "42" } });
            // A push with a title and body is scheduled as a notification that carries its data as
            // "key" : "value".
            Assert.Contains("notification: Hello | World | \"order\" : \"42\"", Host.Show());

            Host.Push("", "", new Dictionary<string, string> { { "silent", "1" } });
            // A push with an empty title and body schedules nothing.
            Assert.DoesNotContain("notification:", Host.Show());
        }

        [Fact]
        public void GetAdvFillsAdvertsFromServer()
        {
            Host.Start();
            DataPollingPage.GetInstance().trGetAdv().Wait();
            // Each of the four advert categories fills its own dictionary keyed by advert code,
            // and every entry must have its image set.
            foreach (var (category, dic) in new[] { ("proBanner", vellaNixCore.vellaNixCore.dicBanner), ("proPromo", vellaNixCore.vellaNixCore.dicPromo), ("proShop", vellaNixCore.vellaNixCore.dicShop), ("proMenu", vellaNixCore.vellaNixCore.dicMenu) })
            {
                var codes = Server.Adverts.Where(a => a.category == category).Select(a => a.code).ToList();
                Assert.NotEmpty(codes);
                Assert.Equal(codes.OrderBy(c => c), dic.Keys.OrderBy(c => c));
                Assert.All(dic.Values, v => Assert.NotNull(v.image));
            }
            // The single proAccount advert is kept only as its photo string.
            Assert.Equal(Server.Adverts.Single(a => a.category == "proAccount").photo, vellaNixCore.vellaNixCore.strProAccount);
        }
    }
}
