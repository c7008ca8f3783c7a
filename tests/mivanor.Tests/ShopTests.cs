/*
 * Drives the app's ordering screens through Host, which taps, picks and answers by name and
 * renders the screen as text, against a Server whose catalogue, accounts and request counts the
 * tests read back. ProductMenu must run first to log in and reach the paper-size tiles, Open then
 * goes down to a type's photo page, and AddToCart adds the picked counts and dismisses the
 * resulting alert. Each test checks the rendered text and, through CartLines, the rows stored in
 * sales.db. Prices and subtotals in the asserts come from the Server catalogue, for example 4R
 * Glossy at 1.50 and 5R Matte at 2.30.
 */
using System.Data;
using System.Linq;
using mivanor.Pages;
using Xunit;

namespace mivanor.Tests
{
    /// <summary>Paper sizes and types, picking photos, the cart.</summary>
    public class ShopTests : AppTest
    {
        /// <summary>Logs in and opens Product menu from the side menu.</summary>
        string ProductMenu(string id = "12345", string password = "secret1")
        {
            Login(id, password);
            Host.Tap("menu");
            Host.Tap("trOrderingLB");
            Host.Tap("trProductMenuLB");
            return Host.Show();
        }

        /// <summary>From the tiles, opens paper type `type` of paper size `size`.</summary>
        string Open(int size, int type)
        {
            Host.Pick("trCategoryCV", size);
            Host.Pick("trProductsCV", type);
            return Host.Show();
        }

        /// <summary>Taps each of `taps`, then Add to cart; returns the screen with its alert and presses OK.</summary>
        string AddToCart(params string[] taps)
        {
            foreach (string tap in taps)
                Host.Tap(tap);
            Host.Tap("trAddToCartLB");
            string screen = Host.Show();
            Host.Answer("OK");
            return screen;
        }

        /// <summary>This user's lines in sales.db (none before its cart table exists).</summary>
        static DataRow[] CartLines()
        {
            // The filter matches this user's id with a C prefix, the same form the server uses in
            // "No user C19601". Rows are then read from braviNexClass.sqRowHash, which the query
            // fills, so the query has to run first. Any result not starting with "Done" counts as
            // no lines.
            if (!braviNexClass.trGetDataFromSalesDb("cart_User", "ref4='C12345'").StartsWith("Done"))
                return new DataRow[0];
            return braviNexClass.sqRowHash.Rows.Cast<DataRow>().ToArray();
        }

        [Fact]
        public void ProductMenuShowsBannerAndOneTilePerPaperSize()
        {
            Host.Start();
            // Waits for the adverts to load so that the banner image is on the screen before the
            // menu is shown.
            DataPollingPage.GetInstance().trGetAdv().Wait();
            var screen = ProductMenu();
            Assert.Contains("[ProductCategoryCollectionPage]", screen);
            // Carriage returns are stripped so the two-line match does not depend on the
            // platform's line endings.
            Assert.Contains("image: (picture)\nlabel trCategoryLB: Categories", screen.Replace("\r", ""));
            // Tile i is expected to show the i-th distinct category in catalogue order, and the
            // catalogue holds exactly two sizes: 4R and 5R.
            var sizes = Server.Products.Select(p => p.category).Distinct().ToList();
            Assert.Equal(2, sizes.Count);
            for (int i = 0; i < sizes.Count; i++)
                Assert.Contains("[" + i + "] (picture) | " + sizes[i], screen);
        }

        [Fact]
        public void ReloadFetchesCatalogueAndPhotosAgainAndRebuildsTiles()
        {
            ProductMenu();
            // The counts are taken after the menu has already loaded once, so a reload has to add
            // exactly one request of each kind.
            int products = Server.RequestCount("custGetMercProductListMaster"), photos = Server.RequestCount("custGetMercProductListSlave");
            Host.Tap("trRefreshIV");
            var screen = Host.Show();
            Assert.Equal(products + 1, Server.RequestCount("custGetMercProductListMaster"));
            Assert.Equal(photos + 1, Server.RequestCount("custGetMercProductListSlave"));
            Assert.Contains("[0] (picture) | 4R", screen);
            Assert.Contains("[1] (picture) | 5R", screen);
            // The photo cache is keyed by photo ID, and the keys are sorted because the
            // dictionary's order is not fixed.
            Assert.Equal(new[] { "PH001", "PH002", "PH003" }, vellaNixCore.vellaNixCore.dicPhoto.Keys.OrderBy(k => k));
        }

        [Fact]
        public void FailedReloadShowsAlertOrEmptyTilesAndMenuSaysNoProduct()
        {
            // A user the server forgets after the login: the photo list comes back as an error.
            var account = new G1Server.Account { id = "19601", password = "pw19601", nameFirst = "Temp" };
            Server.Accounts.Add(account);
            // The account exists only long enough to log in. Its removal makes the next reload
            // fail on the server side rather than on the device.
            ProductMenu("19601", "pw19601");
            Server.Accounts.Remove(account);
            Host.Tap("trRefreshIV");
            Assert.Contains("alert: Error - Error: No user C19601.", Host.Show());
            Host.Answer("OK");

            // Without a network the catalogue can't be fetched: no tiles, and no categories cached.
            Host.Net(false);
            // With the network off, the reload clears the tiles instead of keeping the last
            // catalogue.
            Host.Tap("trRefreshIV");
            var screen = Host.Show();
            Assert.DoesNotContain("| 4R", screen);
            Assert.Contains("No products category found.", screen);
            Host.Back();
            // Because no categories are cached, reopening Product menu shows a toast and stays on
            // the main page.
            Host.Tap("trProductMenuLB");
            Assert.Contains("toast: No product found.", Host.Show());
            Assert.Contains("[MainPageMaster]", Host.Show());
        }

        [Fact]
        public void TileShowsPaperTypesOfThatSizeWithPrices()
        {
            ProductMenu();
            Host.Pick("trCategoryCV", 1);
            var screen = Host.Show();
            Assert.Contains("== 5R [ProductsCollectionPage] ==", screen);
            foreach (var p in Server.Products)
                Assert.Equal(p.category == "5R", screen.Contains("| " + p.code + " | " + p.name + " | RM | " + p.price));
        }

        [Fact]
        public void PickedPhotosGoIntoOneCartLine()
        {
            ProductMenu();
            var screen = Open(0, 0);
            Assert.Contains("== 4R, 4R Glossy [PhotoCollectionPage] ==", screen);
            Assert.Contains("[2] (picture) | ID: PH003 | [-] | 0 | [+]", screen);
            // Three + and one - on photo 0 leave PH001 at 2, and one + on photo 2 gives PH003 1.
            // That is 3 prints at 1.50, which makes 4.50.
            Host.Tap("+@0"); Host.Tap("+@0"); Host.Tap("+@0"); Host.Tap("-@0"); Host.Tap("+@2");
            screen = Host.Show();
            Assert.Contains("ID: PH001 | [-] | 2 | [+]", screen);
            Assert.Contains("ID: PH003 | [-] | 1 | [+]", screen);
            Assert.Contains("SubTotal: RM 4.50", screen);

            // A look at the cart and back keeps the counts picked and not yet added.
            Host.Tap("ic_cart");
            // The cart is still empty at this point, so the cart page raises its empty-cart alert,
            // and it has to be answered before going back.
            Host.Answer("OK");
            Host.Back();
            screen = Host.Show();
            Assert.Contains("ID: PH001 | [-] | 2 | [+]", screen);
            Assert.Contains("SubTotal: RM 4.50", screen);

            Assert.Contains("alert: Done - Added to cart. [OK]", AddToCart());
            // After adding, the app returns to the paper-type list.
            Assert.Contains("[ProductsCollectionPage]", Host.Show());
            var line = Assert.Single(CartLines());
            // Only one line is stored for a type, however many photos were picked, with unit as
            // the total count and total as unit times price.
            Assert.Equal(new object[] { "P4RGL", "4R", "4R Glossy", "1.50", "3", "4.50" }, new[] { "code", "ref2", "name", "price", "unit", "total" }.Select(c => line[c]));
            // ref3 holds the per-photo counts as base64-encoded JSON, with the counts written as
            // strings.
            Assert.Equal("{\"PH001\":\"2\",\"PH003\":\"1\"}", vellaNixCore.vellaNixCore.trDecodeFromBase64(line["ref3"].ToString()));
        }

        [Fact]
        public void ZeroSubtotalWritesNothingAndATypeInTheCartShowsItsCounts()
        {
            ProductMenu();
            Open(1, 1);
            // No photo is picked on 5R Matte, so the 0.00 subtotal is rejected and no line is
            // written.
            Assert.Contains("alert: Error - Invalid order amount. [OK]", AddToCart());
            Assert.Empty(CartLines());

            AddToCart("+@1", "+@1");
            Host.Back();
            var screen = Open(1, 1);
            // Reopening a type that is already in the cart restores its stored counts: 2 × 2.30 =
            // 4.60.
            Assert.Contains("toast: Product exist in cart.", screen);
            Assert.Contains("ID: PH002 | [-] | 2 | [+]", screen);
            Assert.Contains("SubTotal: RM 4.60", screen);
            // Adding one more photo updates the same line rather than adding another: 3 × 2.30 =
            // 6.90.
            AddToCart("+@0");
            var line = Assert.Single(CartLines());
            Assert.Equal("3", line["unit"]);
            Assert.Equal("6.90", line["total"]);
        }

        [Fact]
        public void PhotoOpensFullScreenAndCloseHidesIt()
        {
            ProductMenu();
            Open(0, 1);
            // Picking a photo opens it in a popup image, and the close icon removes that image
            // from the screen.
            Host.Pick("trPhotoCV", 1);
            Assert.Contains("image trImageIV: (picture)", Host.Show());
            Host.Tap("trClosePopupIV");
            Assert.DoesNotContain("trImageIV", Host.Show());

            AddToCart("+@0", "+@1");
            Host.Tap("ic_cart");
            Host.Pick("trMyCartListView", 0);
            Host.Answer("Preview photos");
            var screen = Host.Show();
            Assert.Contains("[PhotoPreviewCollectionPage]", screen);
            // The preview shows each photo of the cart line with its picked count in brackets.
            Assert.Contains("[0] (picture) | (1)", screen);
            Host.Pick("trPhotoCV", 0);
            Assert.Contains("image trImageIV: (picture)", Host.Show());
            Host.Tap("trClosePopupIV");
            Assert.DoesNotContain("trImageIV", Host.Show());

            // With the photo cache empty, the photos are fetched once and then shown.
            Host.Back();
            // Clearing the photo cache makes the preview fetch the photo list again. The request
            // count confirms exactly one fetch and the crash list confirms it went through without
            // an exception.
            vellaNixCore.vellaNixCore.dicPhoto.Clear();
            int fetches = Server.RequestCount("custGetMercProductListSlave");
            Host.Pick("trMyCartListView", 0);
            Host.Answer("Preview photos");
            Assert.Contains("[1] (picture) | (1)", Host.Show());
            Assert.Equal(fetches + 1, Server.RequestCount("custGetMercProductListSlave"));
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void CartListsLinesAndTotalPayable()
        {
            ProductMenu();
            Open(0, 0);
            // PH001 twice and PH002 once on 4R Glossy, then PH003 once on 5R Matte. That gives
            // lines of 4.50 and 2.30, and 6.80 payable.
            AddToCart("+@0", "+@0", "+@1");
            Host.Back();
            Open(1, 1);
            AddToCart("+@2");
            Host.Tap("ic_cart");
            var screen = Host.Show();
            Assert.Contains("== My cart [MyCartPage] ==", screen);
            Assert.Contains("[0] (picture) | Size: 4R | Type: 4R Glossy | PH001(2), PH002(1) | 3 | pcs | x | RM 1.50 | Subtotal | RM 4.50", screen);
            Assert.Contains("[1] (picture) | Size: 5R | Type: 5R Matte | PH003(1) | 1 | pcs | x | RM 2.30 | Subtotal | RM 2.30", screen);
            Assert.Contains("label trCartTotalPayableTV: RM 6.80", screen);
            // A newline is appended and matched after the button text, so the test fails if "
            // (disabled)" follows it.
            Assert.Contains("button trSubmitOrderBtn: [Submit order]\n", screen.Replace("\r", "") + "\n");
        }

        [Fact]
        public void EmptyCartSaysSoAgainOnPull()
        {
            Login();
            Host.Tap("menu");
            Host.Tap("trOrderingLB");
            Host.Tap("trCartControlLB");
            var screen = Host.Show();
            Assert.Contains("alert: Cart is empty [OK]", screen);
            Assert.Contains("label trCartTotalPayableTV: RM 0.00", screen);
            Assert.Contains("[Submit order] (disabled)", screen);
            Host.Answer("OK");
            // Pulling the list reloads the cart and raises the empty-cart alert again.
            Host.Pull("trMyCartListView");
            Assert.Contains("alert: Cart is empty [OK]", Host.Show());

            // Only another user's line and an order-info line: still nothing to order.
            Host.Answer("OK");
            // The first line belongs to user C12346, and the second is this user's orderInfo line.
            // Neither may count as an orderable item for C12345.
            braviNexClass.trUpdateCartPhoto("4R", "P4RGL", "", "1.50", "1", "pcs", "1.50", "", "C12346", "4R Glossy");
            braviNexClass.trUpdateCartPhoto("ORD1", "orderInfo", "", "0.00", "0", "nil", "0.00", "", "C12345", "ORD1");
            Host.Pull("trMyCartListView");
            screen = Host.Show();
            Assert.Contains("alert: Cart is empty [OK]", screen);
            Assert.Contains("[Submit order] (disabled)", screen);
        }

        [Fact]
        public void EditUpdatesItsLineAndDeleteRemovesOne()
        {
            ProductMenu();
            Open(0, 0);
            AddToCart("+@0", "+@0");
            Host.Back();
            Open(1, 1);
            AddToCart("+@2");
            Host.Tap("ic_cart");

            Host.Pick("trMyCartListView", 0);
            Host.Answer("Edit");
            var screen = Host.Show();
            Assert.Contains("== 4R, 4R Glossy [PhotoCollectionPage] ==", screen);
            Assert.Contains("ID: PH001 | [-] | 2 | [+]", screen);
            // PH003 shows 0 because its count belongs to the 5R line, not the 4R line being
            // edited. 2 × 1.50 gives 3.00.
            Assert.Contains("ID: PH003 | [-] | 0 | [+]", screen);
            Assert.Contains("SubTotal: RM 3.00", screen);
            // In edit mode the add button reads Save, and the confirmation is titled Success
            // rather than Done.
            Assert.Contains("label trAddToCartLB: Save", screen);
            Assert.Contains("alert: Success - Added to cart. [OK]", AddToCart("+@1"));
            screen = Host.Show();
            Assert.Contains("[0] (picture) | Size: 4R | Type: 4R Glossy | PH001(2), PH002(1) | 3 | pcs | x | RM 1.50 | Subtotal | RM 4.50", screen);
            Assert.Contains("label trCartTotalPayableTV: RM 6.80", screen);
            // Editing replaced the 4R line in place, so there are still two lines: 4.50 + 2.30 =
            // 6.80 payable.
            Assert.Equal(2, CartLines().Length);

            Host.Pick("trMyCartListView", 1);
            Host.Answer("Delete");
            // The confirmation names the line's unit count, code and type name.
            Assert.Contains("alert: Attention - Are you sure you want to delete 1 pcs of P5RMT,5R Matte  ? [Yes] [No]", Host.Show());
            Host.Answer("Yes");
            // A second alert follows the deletion and is dismissed here. Only the 4R line stays,
            // so the total drops to 4.50.
            Host.Answer("OK");
            screen = Host.Show();
            Assert.DoesNotContain("5R Matte", screen);
            Assert.Contains("label trCartTotalPayableTV: RM 4.50", screen);
            Assert.Equal("P4RGL", Assert.Single(CartLines())["code"]);
        }
    }
}
