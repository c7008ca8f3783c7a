// Stand-in for the G1 server: the kinds of record it keeps, and loading its starting state from the data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace G1Server
{
    /// <summary>
    /// Plain property classes hold the records the server keeps, and Server.Load fills its lists
    /// from one JSON data file. Merchant, adverts, products, accounts and wallets are bound by
    /// Json.NET; wallets reuse the Advert class. Orders and invoices are built field by field
    /// instead: amounts are parsed from strings with the invariant culture, and dates come from
    /// DaysAgo. Load adds orders and invoices to the Orders and Invoices lists, so those lists must
    /// already exist. It leaves Lines and Delivery at their defaults.
    /// </summary>
    public class Merchant
    {
        public string mId { get; set; }
        public string name { get; set; }
        public string currency { get; set; }
    }

    /// <summary>An advert (custGetMercProductNews) or an e-wallet (mercGetEpayProduct); serialized as the app reads it.</summary>
    public class Advert
    {
        public string code { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public string category { get; set; }
        public string key { get; set; }
        public string photo { get; set; }
    }

    /// <summary>A paper type of one paper size (category).</summary>
    public class Product
    {
        public string code { get; set; }
        public string name { get; set; }
        public string desc { get; set; }
        public string category { get; set; }
        public string price { get; set; }
        public string status { get; set; }
        public string taxInclude { get; set; }
        public string photo { get; set; }
    }

    public class UserPhoto
    {
        public string id { get; set; }
        public string description { get; set; }
        public string image { get; set; }
    }

    /// <summary>A customer account. id is the number without the "C" the app puts before it.</summary>
    public class Account
    {
        public string id { get; set; }
        public string password { get; set; }
        public string ic { get; set; }
        public string nameFirst { get; set; }
        public string nameLast { get; set; }
        public string hp1 { get; set; }
        public string email { get; set; }
        public string addLine1 { get; set; }
        public string addLine2 { get; set; }
        public string addPostCode { get; set; }
        public string addCity { get; set; }
        public string addState { get; set; }
        public string addCountry { get; set; }
        public List<UserPhoto> photos { get; set; } = new List<UserPhoto>();
    }

    /// <summary>One printed item of an uploaded order.</summary>
    public class OrderLine
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public string PaperSize { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Total { get; set; }
        /// <summary>Photo id to number of prints, as the cart line carried it.</summary>
        public Dictionary<string, string> Photos { get; set; } = new Dictionary<string, string>();
    }

    public class Order
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public string Status { get; set; }
        public string DoNo { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public List<string> Detail { get; set; } = new List<string>();
        public List<OrderLine> Lines { get; set; } = new List<OrderLine>();
        /// <summary>The delivery JSON of the order-info line, decoded; empty for seeded orders.</summary>
        public string Delivery { get; set; } = "";
    }

    public class Invoice
    {
        public string DocNo { get; set; }
        public string OrderId { get; set; }
        public string UserId { get; set; }
        public string Status { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public List<string> Detail { get; set; } = new List<string>();
    }

    /// <summary>A card payment request received on the gateway URL.</summary>
    public class PaymentRequest
    {
        public string OrderId { get; set; }
        public string Amount { get; set; }
        public string TxnType { get; set; }
        public string MercId { get; set; }
        public string MercCode { get; set; }
        public string MercKey { get; set; }
        public string UserId { get; set; }
        public string UserCode { get; set; }
        public string Desc { get; set; }
        public string CustName { get; set; }
        public string CustEmail { get; set; }
        public string CustPhone { get; set; }
        public DateTime Time { get; set; }
    }

    public class EwalletTransaction
    {
        public string TxnId { get; set; }
        public string OrdId { get; set; }
        public string WalletCode { get; set; }
        public string WalletName { get; set; }
        public string Amount { get; set; }
        public string Currency { get; set; }
        public string Remark { get; set; }
        public string Status { get; set; }
        public DateTime Created { get; set; }
        public DateTime? PaidAt { get; set; }
    }

    public class ResetRequest
    {
        public string UserId { get; set; }
        public string Email { get; set; }
        public DateTime Time { get; set; }
    }

    public partial class Server
    {
        void Load(string dataFile)
        {
            var root = JObject.Parse(File.ReadAllText(dataFile));
            Merchant = root["merchant"].ToObject<Merchant>();
            Adverts = root["adverts"].ToObject<List<Advert>>();
            Products = root["products"].ToObject<List<Product>>();
            Wallets = root["wallets"].ToObject<List<Advert>>();
            Accounts = root["accounts"].ToObject<List<Account>>();
            foreach (JObject o in root["orders"])
            {
                Orders.Add(new Order
                {
                    Id = (string)o["id"],
                    UserId = (string)o["userId"],
                    Status = (string)o["status"],
                    DoNo = (string)o["doNo"],
                    Date = DaysAgo(o),
                    Amount = decimal.Parse((string)o["amount"], CultureInfo.InvariantCulture),
                    Detail = o["detail"].ToObject<List<string>>()
                });
            }
            foreach (JObject o in root["invoices"])
            {
                Invoices.Add(new Invoice
                {
                    DocNo = (string)o["docNo"],
                    OrderId = (string)o["orderId"],
                    UserId = (string)o["userId"],
                    Status = (string)o["status"],
                    Date = DaysAgo(o),
                    Amount = decimal.Parse((string)o["amount"], CultureInfo.InvariantCulture),
                    Detail = o["detail"].ToObject<List<string>>()
                });
            }
        }

        // Seeded documents are dated relative to the start ("daysAgo" days before today, at "time"),
        // so they stay within the last months whenever the server runs.
        static DateTime DaysAgo(JObject o)
        {
            var time = TimeSpan.ParseExact((string)o["time"], @"hh\:mm", CultureInfo.InvariantCulture);
            return DateTime.Today.AddDays(-(int)o["daysAgo"]) + time;
        }
    }
}
