// Stand-in for the G1 server: the actions of POST /cgi-bin/dstCloudsCore20.cgi (shared/PROTOCOL.md), each
// answered from the server's state and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace G1Server
{
    public partial class Server
    {
        static readonly Random random = new Random();

        // Body "mivanor=<Base64 of key:value|key:value...>", read raw ('+' stays '+').
        string HandlePost(string path, byte[] body)
        {
            string text = Encoding.UTF8.GetString(body).Trim();
            int eq = text.IndexOf('=');
            string payload = eq >= 0 ? text.Substring(eq + 1).Trim() : text;

            string decoded;
            try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(payload)); }
            catch (FormatException)
            {
                Requests.Add(new Dictionary<string, string> { ["_path"] = path, ["_raw"] = text });
                return "Error: Request data is not Base64.";
            }

            var r = new Dictionary<string, string>();
            foreach (var item in decoded.Split('|'))
            {
                int c = item.IndexOf(':');
                if (c > 0) r[item.Substring(0, c)] = item.Substring(c + 1);
            }
            r["_path"] = path;
            Requests.Add(r);

            string act = Get(r, "act");
            switch (act)
            {
                case "custGetOneSalesInfo": return SubscriptionCheck(r);
                case "custGetMercProductNews": return JsonConvert.SerializeObject(new { txnRes = "Success", txnType = Adverts });
                case "custVerify": return Verify(r);
                case "custGetMercProductListMaster": return ProductList();
                case "custGetMercProductListSlave": return PhotoList(r);
                case "custGetAgentProfile":
                case "mercGetAgentProfile": return Profile(r);
                case "custUpdateAgentProfile": return UpdateProfile(r);
                case "custChangePassword": return ChangePassword(r);
                case "custReqResetPass": return ResetPassword(r);
                case "mercCreateAgentProfile": return CreateAccount(r);
                case "custGetSalesOrderInfo": return OrderInfo(r);
                case "custGetInvoiceInfo": return InvoiceInfo(r);
                case "custCheckFpxCardStatus": return CardStatus(r);
                case "custUploadOrderData": return UploadOrder(r);
                case "mercGetEpayProduct": return EwalletList(r);
                case "mercEpayTransCtrl": return EwalletTransaction(r);
                default: return "Error: Unknown action '" + act + "'.";
            }
        }

        static Dictionary<string, string> ParseRemark(string remark)
        {
            var d = new Dictionary<string, string>();
            foreach (var part in (remark ?? "").Split(';'))
            {
                int e = part.IndexOf('=');
                if (e > 0) d[part.Substring(0, e)] = part.Substring(e + 1);
            }
            return d;
        }

        static JObject DecodeJson(string base64)
        {
            try { return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(base64))); }
            catch (Exception) { return null; }
        }

        static string TxnFailed(string error)
        {
            return JsonConvert.SerializeObject(new { txnRes = "Failed", txnErr = error });
        }

        static string Done(string header, IEnumerable<string> records)
        {
            var list = records.ToList();
            return header.Replace("{n}", list.Count.ToString()).Replace("(s)", list.Count == 1 ? "" : "s") + "\ndata:" + string.Concat(list.Select(x => ";" + x));
        }

        // 19 '|' fields: 0 "prod", 1 merchant id, the given fields at their index, the rest empty.
        string ListRecord(Dictionary<int, string> fields)
        {
            var f = new string[19];
            for (int i = 0; i < f.Length; i++) f[i] = fields.TryGetValue(i, out var v) ? Clean(v) : "";
            f[0] = "prod";
            f[1] = Merchant.mId;
            return string.Join("|", f);
        }

        // Values travel between '|', ';' and ':' separators: those characters can't be inside one.
        static string Clean(string v)
        {
            return (v ?? "").Replace("|", " ").Replace(";", " ").Replace("\n", " ");
        }

        // The licence check: this stand-in never reports a live subscription.
        string SubscriptionCheck(Dictionary<string, string> r)
        {
            var info = DecodeJson(Get(r, "ref3"));
            string mid = (string)info?["g1Mid"] ?? Get(r, "mId");
            return JsonConvert.SerializeObject(new
            {
                accStatus = "expired",
                txnMsg = mid.Length > 0 ? "Subscription of " + mid + " is not active." : "Subscription is not active."
            });
        }

        string Verify(Dictionary<string, string> r)
        {
            var a = FindAccount(Get(r, "uId"));
            if (a == null || a.password != Get(r, "uPass"))
                return "Error: Invalid user ID or password.";
            return "OK: Welcome " + a.nameFirst + " (C" + a.id + ").";
        }

        string ProductList()
        {
            return Done("Done: Found {n} item(s)", Products.Select(p => ListRecord(new Dictionary<int, string>
            {
                [2] = p.code, [3] = p.name, [4] = p.desc, [5] = p.category, [9] = p.status, [10] = p.price,
                [17] = p.taxInclude, [18] = p.photo
            })));
        }

        string PhotoList(Dictionary<string, string> r)
        {
            string user = Get(r, "ref3").Length > 0 ? Get(r, "ref3") : Get(r, "uId");
            var a = FindAccount(user);
            if (a == null) return "Error: No user " + user + ".";
            return Done("Done: Found {n} item(s)", a.photos.Select(p => ListRecord(new Dictionary<int, string>
            {
                [2] = p.id, [3] = p.description, [18] = p.image
            })));
        }

        static readonly string[] ProfileKeys =
            { "nameFirst", "nameLast", "hp1", "email", "addLine1", "addLine2", "addPostCode", "addCity", "addState", "addCountry" };

        static string ProfileValue(Account a, string key)
        {
            switch (key)
            {
                case "nameFirst": return a.nameFirst;
                case "nameLast": return a.nameLast;
                case "hp1": return a.hp1;
                case "email": return a.email;
                case "addLine1": return a.addLine1;
                case "addLine2": return a.addLine2;
                case "addPostCode": return a.addPostCode;
                case "addCity": return a.addCity;
                case "addState": return a.addState;
                default: return a.addCountry;
            }
        }

        string Profile(Dictionary<string, string> r)
        {
            var a = FindAccount(Get(r, "uId"));
            if (a == null) return "Error: No profile found for " + Get(r, "uId") + ".";
            return string.Join("|", ProfileKeys.Select(k => k + ":" + Clean(ProfileValue(a, k)).Replace(":", " ")));
        }

        // The page sends every field of its form, and an empty one is left out of the request:
        // a field missing here is stored empty.
        string UpdateProfile(Dictionary<string, string> r)
        {
            string user = Get(r, "agentId").Length > 0 ? Get(r, "agentId") : Get(r, "uId");
            var a = FindAccount(user);
            if (a == null) return "Error: No profile found for " + user + ".";
            a.nameFirst = Get(r, "nameFirst");
            a.nameLast = Get(r, "nameLast");
            a.hp1 = Get(r, "hp1");
            a.email = Get(r, "email");
            a.addLine1 = Get(r, "addLine1");
            a.addLine2 = Get(r, "addLine2");
            a.addPostCode = Get(r, "addPostCode");
            a.addCity = Get(r, "addCity");
            a.addState = Get(r, "addState");
            a.addCountry = Get(r, "addCountry");
            return "Done: Profile of C" + a.id + " updated.";
        }

        string ChangePassword(Dictionary<string, string> r)
        {
            var a = FindAccount(Get(r, "uId"));
            if (a == null) return "Error: No account " + Get(r, "uId") + ".";
            string newPass = Get(r, "agentPass");
            if (newPass.Length == 0) return "Error: No new password given.";
            if (newPass == a.password) return "Error: No info to be updated for C" + a.id + ": the new password is the current one.";
            a.password = newPass;
            return "Done: Password of C" + a.id + " changed.";
        }

        string ResetPassword(Dictionary<string, string> r)
        {
            string email = Get(r, "email").Trim();
            if (email.Length == 0) return "Error: No email address given.";
            var a = Accounts.FirstOrDefault(x => string.Equals(x.email, email, StringComparison.OrdinalIgnoreCase));
            if (a == null) return "Error: No account with the email " + email + ".";
            ResetRequests.Add(new ResetRequest { UserId = a.id, Email = a.email, Time = DateTime.Now });
            return "Done: Password reset request of C" + a.id + " received; instructions go to " + a.email + ".";
        }

        string CreateAccount(Dictionary<string, string> r)
        {
            foreach (var key in new[] { "nameFirst", "nameLast", "agentIc", "hp1", "email" })
                if (Get(r, key).Trim().Length == 0) return "Error: Missing " + key + ".";

            string ic = Get(r, "agentIc").Replace("-", "").Trim();
            string email = Get(r, "email").Trim();
            if (Accounts.Any(x => (x.ic ?? "").Replace("-", "") == ic))
                return "Error: An account with the IC " + ic + " already exists.";
            if (Accounts.Any(x => string.Equals(x.email, email, StringComparison.OrdinalIgnoreCase)))
                return "Error: An account with the email " + email + " already exists.";

            int next = Accounts.Select(x => int.TryParse(x.id, out var n) ? n : 0).DefaultIfEmpty(10000).Max() + 1;
            const string chars = "abcdefghjkmnpqrstuvwxyz23456789";
            string password = new string(Enumerable.Range(0, 6).Select(_ => chars[random.Next(chars.Length)]).ToArray());

            var a = new Account
            {
                id = next.ToString(),
                password = password,
                ic = ic,
                nameFirst = Get(r, "nameFirst"),
                nameLast = Get(r, "nameLast"),
                hp1 = Get(r, "hp1"),
                email = email,
                addLine1 = Get(r, "addLine1"),
                addLine2 = Get(r, "addLine2"),
                addPostCode = Get(r, "addPostCode"),
                addCity = Get(r, "addCity"),
                addState = Get(r, "addState"),
                addCountry = Get(r, "addCountry")
            };
            Accounts.Add(a);
            return "Done: Account created. Your user ID is " + a.id + " and your password is " + password + ".";
        }

        // ---------------- orders and invoices ----------------

        static bool InRange(DateTime date, Dictionary<string, string> remark)
        {
            string from = Get(remark, "dateFrom"), to = Get(remark, "dateTo");
            if (DateTime.TryParseExact(from, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var f) && date.Date < f) return false;
            if (DateTime.TryParseExact(to, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) && date.Date > t) return false;
            return true;
        }

        static bool StatusMatches(string status, Dictionary<string, string> remark)
        {
            string wanted = Get(remark, "status");
            return wanted.Length == 0 || wanted == "nil" || string.Equals(wanted, status, StringComparison.OrdinalIgnoreCase);
        }

        static string Stamp(DateTime d)
        {
            return d.ToString("yyyy-MM-dd_HH:mm", CultureInfo.InvariantCulture);
        }

        static string DetailField(List<string> lines)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(string.Join("_break_", lines)));
        }

        string OrderInfo(Dictionary<string, string> r)
        {
            var remark = ParseRemark(Get(r, "remark"));
            string user = Get(remark, "custId").Length > 0 ? Get(remark, "custId") : Get(r, "uId");
            var a = FindAccount(user);
            if (a == null) return "Error: No account " + user + ".";
            var mine = Orders.Where(o => o.UserId == a.id);

            if (Get(remark, "reportType") == "iDetail")
            {
                string docId = Get(remark, "docId");
                var o = mine.FirstOrDefault(x => x.Id == docId);
                if (o == null) return "Error: Order " + docId + " not found for C" + a.id + ".";
                return "Done: Found 1 order\ndata:;" + string.Join("|", o.Id, Clean(Merchant.name), o.Status, o.DoNo, Stamp(o.Date), Money(o.Amount), "C" + a.id, DetailField(o.Detail));
            }

            return Done("Done: Found {n} order(s)", mine.Where(o => InRange(o.Date, remark) && StatusMatches(o.Status, remark))
                .OrderByDescending(o => o.Date)
                .Select(o => string.Join("|", o.Id, Clean(Merchant.name), o.Status, o.DoNo, Stamp(o.Date), Money(o.Amount))));
        }

        string InvoiceInfo(Dictionary<string, string> r)
        {
            var remark = ParseRemark(Get(r, "remark"));
            string user = Get(remark, "custId").Length > 0 ? Get(remark, "custId") : Get(r, "uId");
            var a = FindAccount(user);
            if (a == null) return "Error: No account " + user + ".";
            var mine = Invoices.Where(i => i.UserId == a.id);

            if (Get(remark, "reportType") == "iDetail")
            {
                string docNo = Get(remark, "docId");
                if (docNo.Length == 0 || docNo == "nil") docNo = Get(r, "pItem");
                var i = mine.FirstOrDefault(x => x.DocNo == docNo);
                if (i == null) return "Error: Invoice " + docNo + " not found for C" + a.id + ".";
                return "Done: Found 1 invoice\ndata:;" + string.Join("|", i.DocNo, Clean(Merchant.name), i.Status, Merchant.mId, Stamp(i.Date), Money(i.Amount), i.OrderId, DetailField(i.Detail));
            }

            return Done("Done: Found {n} invoice(s)", mine.Where(i => InRange(i.Date, remark) && StatusMatches(i.Status, remark))
                .OrderByDescending(i => i.Date)
                .Select(i => string.Join("|", i.DocNo, Clean(Merchant.name), i.Status, Merchant.mId, Stamp(i.Date), Money(i.Amount))));
        }

        // Billing: paid only once a test has called MarkPaid for the order.
        string CardStatus(Dictionary<string, string> r)
        {
            var remark = ParseRemark(Get(r, "remark"));
            string orderId = Get(remark, "docId");
            if (orderId.Length == 0) return "Error: No order reference given.";
            if (!PaidIds.TryGetValue(orderId, out var paidAt))
                return "Error: Payment for order " + orderId + " not received.";

            var req = PaymentRequests.LastOrDefault(p => p.OrderId == orderId);
            string amount = req != null && req.Amount.Length > 0 ? req.Amount : Get(remark, "amount");
            return "Done: Paid " + orderId + "\n" +
                "Receipt for order " + orderId + "\n" +
                "Amount: " + Merchant.currency + " " + amount + "\n" +
                "Paid on: " + paidAt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + "\n" +
                "Paid to: " + Merchant.name + " (" + Merchant.mId + ") by card";
        }

        static bool TryMoney(string s, out decimal d)
        {
            return decimal.TryParse((s ?? "").Replace("RM", "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out d);
        }

        static string FromBase64OrEmpty(string s)
        {
            if (string.IsNullOrEmpty(s) || s == "nil") return "";
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(s)); }
            catch (FormatException) { return ""; }
        }

        // pItem: Base64 of cart lines, one a line, 21 '|' fields each: 0 mercId, 1 code, 2 name, 3 price,
        // 4 unit, 5 total, 6 remark, 7 exPrint, 8 date, 9 server, 10 status, 11 line no, 12-14 gst,
        // 15 ref1 (uom), 16 ref2 (paper size), 17 ref3 (Base64 of {"photoId":"qty"}), 18 ref4 (customer),
        // 19 ref5, 20 date. The line with code "orderInfo" has the order id as name and ref2, the Base64
        // delivery JSON in ref3 and the Base64 payment receipt in exPrint.
        string UploadOrder(Dictionary<string, string> r)
        {
            var remark = ParseRemark(Get(r, "remark"));
            string user = Get(remark, "custId").Length > 0 ? Get(remark, "custId") : Get(r, "uId");
            var a = FindAccount(user);
            if (a == null) return "Error: No account " + user + ".";

            string items = FromBase64OrEmpty(Get(r, "pItem"));
            var rows = items.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0).Select(l => l.Split('|')).ToList();
            if (rows.Any(f => f.Length < 21)) return "Error: Order data incomplete: each item needs 21 fields.";

            var info = rows.LastOrDefault(f => f[1] == "orderInfo");
            if (info == null) return "Error: Order information missing.";
            string orderId = info[2];
            if (Orders.Any(o => o.Id == orderId)) return "Error: Order " + orderId + " was already submitted.";

            var lines = new List<OrderLine>();
            foreach (var f in rows.Where(f => f[1] != "orderInfo"))
            {
                TryMoney(f[4], out var qty);
                if (qty <= 0) continue;
                var product = Products.FirstOrDefault(p => p.code == f[1]);
                decimal price;
                if (product == null || !TryMoney(product.price, out price)) TryMoney(f[3], out price);
                var line = new OrderLine
                {
                    Code = f[1],
                    Name = product != null ? product.name : f[2],
                    PaperSize = f[16] == "nil" ? (product?.category ?? "") : f[16],
                    Quantity = qty,
                    UnitPrice = price,
                    Total = qty * price
                };
                var photos = DecodeJson(f[17]);
                if (photos != null)
                    foreach (var p in photos.Properties()) line.Photos[p.Name] = p.Value.ToString();
                lines.Add(line);
            }
            if (lines.Count == 0) return "Error: Order " + orderId + " has no items.";

            decimal amount = lines.Sum(l => l.Total);
            var now = DateTime.Now;
            string status = PaidIds.ContainsKey(orderId) ? "Paid" : "Unpaid";
            string delivery = FromBase64OrEmpty(info[17]);
            string receipt = FromBase64OrEmpty(info[7]);

            var itemLines = new List<string>();
            foreach (var l in lines)
            {
                itemLines.Add(l.Name + " (" + l.Code + ") " + l.PaperSize + " x " + l.Quantity.ToString("0.##", CultureInfo.InvariantCulture) +
                    " @ " + Money(l.UnitPrice) + " = " + Money(l.Total));
                if (l.Photos.Count > 0)
                    itemLines.Add("Photos: " + string.Join(", ", l.Photos.Select(p => p.Key + " x " + p.Value)));
            }
            string total = "Total: " + Merchant.currency + " " + Money(amount);

            var detail = new List<string> { "Order " + orderId, "Date: " + now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) };
            detail.AddRange(itemLines);
            detail.Add(total);
            detail.AddRange(DeliveryLines(delivery));

            string doNo = "DO" + (Orders.Count + 1).ToString("000000");
            Orders.Add(new Order { Id = orderId, UserId = a.id, Status = status, DoNo = doNo, Date = now, Amount = amount, Detail = detail, Lines = lines, Delivery = delivery });

            string docNo = "INV" + (Invoices.Count + 1).ToString("000000");
            var invoiceDetail = new List<string> { "Invoice " + docNo, "Order " + orderId, "Date: " + now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) };
            invoiceDetail.AddRange(itemLines);
            invoiceDetail.Add(total);
            invoiceDetail.AddRange(receipt.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0));
            Invoices.Add(new Invoice { DocNo = docNo, OrderId = orderId, UserId = a.id, Status = status, Date = now, Amount = amount, Detail = invoiceDetail });

            return "Done: Order " + orderId + " received (" + doNo + ", invoice " + docNo + "), " + Merchant.currency + " " + Money(amount) + ".";
        }

        static IEnumerable<string> DeliveryLines(string delivery)
        {
            if (delivery.Length == 0) yield break;
            JObject d;
            try { d = JObject.Parse(delivery); }
            catch (Exception) { d = null; }
            if (d == null)
            {
                yield return "Delivery: " + delivery;
                yield break;
            }
            string V(string k) => ((string)d[k] ?? "").Trim();
            string address = string.Join(" ", new[] { V("addLine1"), V("addLine2"), V("addLine3"), V("addLine4") }.Where(x => x.Length > 0));
            yield return "Deliver to: " + V("recipient") + ", " + address;
            yield return "Contact: " + V("phone") + ", " + V("email");
            if (V("remark").Length > 0) yield return "Remark: " + V("remark");
        }

        // ---------------- e-wallet ----------------

        string EwalletList(Dictionary<string, string> r)
        {
            var req = DecodeJson(Get(r, "ref3"));
            if (req == null) return TxnFailed("Invalid request data.");
            if ((string)req["txnAct"] != "download") return TxnFailed("Unknown txnAct '" + (string)req["txnAct"] + "'.");
            return JsonConvert.SerializeObject(new { txnRes = "Success", txnType = Wallets });
        }

        string EwalletTransaction(Dictionary<string, string> r)
        {
            var req = DecodeJson(Get(r, "ref3"));
            if (req == null) return TxnFailed("Invalid request data.");
            string act = (string)req["txnAct"] ?? "";

            if (act == "pay")
            {
                string code = (string)req["proCode"] ?? "";
                var wallet = Wallets.FirstOrDefault(w => w.code == code);
                if (wallet == null) return TxnFailed("Unknown e-wallet '" + code + "'.");
                if (!TryMoney((string)req["txnAmount"], out var amount) || amount <= 0) return TxnFailed("Invalid amount.");
                string ordId = (string)req["ordId"] ?? "";
                if (ordId.Length == 0 || EwalletTransactions.Any(t => t.OrdId == ordId)) return TxnFailed("Invalid or repeated order id '" + ordId + "'.");

                var txn = new EwalletTransaction
                {
                    TxnId = "EW" + (EwalletTransactions.Count + 1).ToString("000000"),
                    OrdId = ordId,
                    WalletCode = wallet.code,
                    WalletName = wallet.name,
                    Amount = Money(amount),
                    Currency = Merchant.currency,
                    Remark = (string)req["remark"] ?? "",
                    Status = PaidIds.ContainsKey(ordId) ? "Paid" : "Pending",
                    Created = DateTime.Now
                };
                EwalletTransactions.Add(txn);
                return TxnJson("Success", txn);
            }

            if (act == "check")
            {
                string id = (string)req["optId"] ?? "";
                var txn = EwalletTransactions.FirstOrDefault(t => t.OrdId == id || t.TxnId == id);
                if (txn == null) return TxnFailed("No transaction '" + id + "'.");
                return TxnJson(txn.Status == "Paid" ? "Success" : "Pending", txn);
            }

            return TxnFailed("Unknown txnAct '" + act + "'.");
        }

        string TxnJson(string res, EwalletTransaction t)
        {
            return JsonConvert.SerializeObject(new
            {
                txnRes = res,
                txnQr = BaseUrl + "/g1Qr/" + t.TxnId + ".png",
                txnStatus = t.Status,
                txnCurr = t.Currency,
                txnAmount = t.Amount,
                txnId = t.TxnId,
                ordId = t.OrdId
            });
        }
    }
}
