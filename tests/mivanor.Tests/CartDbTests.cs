/*
 * Drives the local cart table through braviNexClass alone, with the app never started. One line is
 * written, read back by its ref4 value, deleted and read again as empty. A delete that matches
 * nothing and a table drop must also report Done.
 */
using System;
using System.IO;
using System.Linq;
using mivanor;
using Xunit;

namespace mivanor.Tests
{
    public class CartDbTests : AppTest
    {
        /// <summary>
        /// Passing false leaves Host unstarted, so these calls run on a freshly emptied device data
        /// folder with no page shown.
        /// </summary>
        public CartDbTests() : base(false) { }

        [Fact]
        public void CartLineIsStoredReadBackAndDeleted()
        {
            Assert.StartsWith("OK", braviNexClass.trInitSqOkop());
            Assert.StartsWith("Done", braviNexClass.trCheckIfSalesTableExist("cart_User"));
            Assert.StartsWith("Done", braviNexClass.trUpdateCartPhoto("4R", "P4RGL", "PH001=2;PH002=1", "1.50", "3", "pcs", "4.50", "", "C12345", "Glossy"));

            Assert.StartsWith("Done", braviNexClass.trGetDataFromSalesDb("cart_User", "ref4='C12345'"));
            // Results arrive in sqRowHash rather than as a return value, so the read call must run
            // before the rows are inspected; 1.50 and 3 come back as the price and unit columns.
            var row = Assert.Single(braviNexClass.sqRowHash.Rows.Cast<System.Data.DataRow>());
            Assert.Equal("1.50", row["price"]);
            Assert.Equal("3", row["unit"]);
            Assert.Equal("4R", row["ref2"]);

            Assert.StartsWith("Done", braviNexClass.trDeleteCartItemPhoto("P4RGL", "4R", "3"));
            braviNexClass.trGetDataFromSalesDb("cart_User", "ref4='C12345'");
            // The re-read after the delete replaces sqRowHash, so an empty table here shows the
            // line is gone.
            Assert.Empty(braviNexClass.sqRowHash.Rows);

            // A delete that matches nothing, and emptying the cart (Settings), succeed.
            Assert.StartsWith("Done", braviNexClass.trDeleteOtherUserItemInCart("C12345"));
            Assert.StartsWith("Done", braviNexClass.trDropSqTableSales("cart_User"));
        }
    }
}
