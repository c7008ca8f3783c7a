// Stand-in for the G1 server: the HTTP side (a TcpListener on 127.0.0.1 with a minimal HTTP/1.1 parser),
// the public API the tests use in-process, and the GET pages (card gateway, payment page, QR image).
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ZXing;
using ZXing.QrCode;

namespace G1Server
{
    public partial class Server
    {
        /// <summary>Every handler runs under this lock; tests may take it to read several lists at once.</summary>
        public readonly object SyncRoot = new object();

        public Merchant Merchant { get; private set; }
        public List<Advert> Adverts { get; private set; }
        public List<Product> Products { get; private set; }
        public List<Advert> Wallets { get; private set; }
        public List<Account> Accounts { get; private set; }
        public List<Order> Orders { get; } = new List<Order>();
        public List<Invoice> Invoices { get; } = new List<Invoice>();
        public List<PaymentRequest> PaymentRequests { get; } = new List<PaymentRequest>();
        public List<EwalletTransaction> EwalletTransactions { get; } = new List<EwalletTransaction>();
        public List<ResetRequest> ResetRequests { get; } = new List<ResetRequest>();
        /// <summary>Ids (order ids, e-wallet transaction or order ids) marked paid by MarkPaid, with the time.</summary>
        public Dictionary<string, DateTime> PaidIds { get; } = new Dictionary<string, DateTime>();
        /// <summary>
        /// Every request received, in order. A POST to dstCloudsCore20.cgi gives its decoded key:value
        /// items (act, uId, remark, ...); a GET gives its query parameters. "_path" holds the path.
        /// </summary>
        public List<Dictionary<string, string>> Requests { get; } = new List<Dictionary<string, string>>();

        public int Port { get; private set; }
        /// <summary>e.g. http://127.0.0.1:5000 (no trailing slash): the value for G1_SERVER.</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>g1server.json beside this assembly (the build copies it there and into referencing projects' output).</summary>
        public static string DefaultDataFile
        {
            get
            {
                var asm = typeof(Server).Assembly;
                var dirs = new[] { Path.GetDirectoryName(new Uri(asm.CodeBase).LocalPath), Path.GetDirectoryName(asm.Location), AppDomain.CurrentDomain.BaseDirectory };
                var found = dirs.Select(d => Path.Combine(d, "g1server.json")).FirstOrDefault(File.Exists);
                return found ?? Path.Combine(dirs[0], "g1server.json");
            }
        }

        TcpListener listener;
        Thread acceptThread;
        volatile bool running;

        public Server() : this(DefaultDataFile) { }

        public Server(string dataFile)
        {
            Load(dataFile);
        }

        /// <summary>Listens on 127.0.0.1:port (0 takes a free port) and serves until Stop.</summary>
        public void Start(int port = 0)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            running = true;
            acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "G1Server" };
            acceptThread.Start();
        }

        public void Stop()
        {
            running = false;
            try { listener.Stop(); } catch { }
            if (acceptThread != null) acceptThread.Join(2000);
        }

        /// <summary>
        /// Marks an order id, or an e-wallet transaction (its txnId or ordId), paid. In-process only:
        /// no HTTP route does this. Returns whether the id matched anything the server knows.
        /// </summary>
        public bool MarkPaid(string orderOrTransactionId)
        {
            lock (SyncRoot)
            {
                var now = DateTime.Now;
                PaidIds[orderOrTransactionId] = now;
                bool known = PaymentRequests.Any(p => p.OrderId == orderOrTransactionId);
                foreach (var t in EwalletTransactions.Where(t => t.TxnId == orderOrTransactionId || t.OrdId == orderOrTransactionId))
                {
                    t.Status = "Paid";
                    t.PaidAt = now;
                    known = true;
                }
                foreach (var o in Orders.Where(o => o.Id == orderOrTransactionId))
                {
                    o.Status = "Paid";
                    known = true;
                }
                foreach (var i in Invoices.Where(i => i.OrderId == orderOrTransactionId || i.DocNo == orderOrTransactionId))
                {
                    i.Status = "Paid";
                    known = true;
                }
                return known;
            }
        }

        public bool IsPaid(string id)
        {
            lock (SyncRoot) return !string.IsNullOrEmpty(id) && PaidIds.ContainsKey(id);
        }

        /// <summary>The account of a user id, with or without the leading "C"; null if none.</summary>
        public Account FindAccount(string userId)
        {
            lock (SyncRoot)
            {
                string id = NormId(userId);
                return id.Length == 0 ? null : Accounts.FirstOrDefault(a => a.id == id);
            }
        }

        /// <summary>A copy of the requests received with this act.</summary>
        public List<Dictionary<string, string>> RequestsFor(string act)
        {
            lock (SyncRoot)
                return Requests.Where(r => r.ContainsKey("act") && r["act"] == act).Select(r => new Dictionary<string, string>(r)).ToList();
        }

        public int RequestCount(string act)
        {
            lock (SyncRoot) return Requests.Count(r => r.ContainsKey("act") && r["act"] == act);
        }

        static string NormId(string id)
        {
            id = (id ?? "").Trim();
            return id.StartsWith("C") ? id.Substring(1) : id;
        }

        // ---------------- HTTP ----------------

        void AcceptLoop()
        {
            while (running)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch { if (!running) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => HandleConnection(client));
            }
        }

        class Reply
        {
            public int Code = 200;
            public string ContentType = "text/plain; charset=utf-8";
            public byte[] Body;
        }

        void HandleConnection(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    stream.ReadTimeout = 15000;

                    // Request line and headers, up to the blank line.
                    var head = new MemoryStream();
                    int b, state = 0;
                    while (state < 4 && (b = stream.ReadByte()) >= 0)
                    {
                        head.WriteByte((byte)b);
                        if ((state % 2 == 0 && b == '\r') || (state % 2 == 1 && b == '\n')) state++;
                        else state = b == '\r' ? 1 : 0;
                    }
                    var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var first = lines[0].Split(' ');
                    if (first.Length < 2) return;
                    string method = first[0].ToUpperInvariant(), target = first[1];
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (var l in lines.Skip(1))
                    {
                        int c = l.IndexOf(':');
                        if (c > 0) headers[l.Substring(0, c).Trim()] = l.Substring(c + 1).Trim();
                    }

                    if (headers.TryGetValue("Expect", out var expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Write(cont, 0, cont.Length);
                    }

                    int length = 0;
                    // Only Content-Length sets the body size here. A request sent with
                    // Transfer-Encoding: chunked, which an HTTP/1.1 server must accept, leaves its
                    // body unread in this stub and is routed with an empty body.
                    if (headers.TryGetValue("Content-Length", out var cl)) int.TryParse(cl, out length);
                    var body = new byte[length];
                    int read = 0;
                    while (read < length)
                    {
                        int n = stream.Read(body, read, length - read);
                        if (n <= 0) break;
                        read += n;
                    }

                    Reply reply;
                    try { reply = Route(method, target, body); }
                    catch (Exception e) { reply = Text("Error: " + e.Message); }

                    var status = reply.Code == 200 ? "OK" : reply.Code == 404 ? "Not Found" : "Method Not Allowed";
                    var header = Encoding.ASCII.GetBytes("HTTP/1.1 " + reply.Code + " " + status + "\r\n" +
                        "Content-Type: " + reply.ContentType + "\r\n" +
                        "Content-Length: " + reply.Body.Length + "\r\n" +
                        "Connection: close\r\n\r\n");
                    stream.Write(header, 0, header.Length);
                    if (method != "HEAD") stream.Write(reply.Body, 0, reply.Body.Length);
                    stream.Flush();
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        static Reply Text(string text, int code = 200)
        {
            return new Reply { Code = code, Body = Encoding.UTF8.GetBytes(text) };
        }

        static Reply Html(string title, params string[] paragraphs)
        {
            var sb = new StringBuilder();
            sb.Append("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>").Append(WebUtility.HtmlEncode(title)).Append("</title></head>\n<body>\n");
            sb.Append("<h1>").Append(WebUtility.HtmlEncode(title)).Append("</h1>\n");
            foreach (var p in paragraphs) sb.Append("<p>").Append(WebUtility.HtmlEncode(p)).Append("</p>\n");
            sb.Append("</body></html>\n");
            return new Reply { ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(sb.ToString()) };
        }

        Reply Route(string method, string target, byte[] body)
        {
            int q = target.IndexOf('?');
            string path = q >= 0 ? target.Substring(0, q) : target;
            while (path.Contains("//")) path = path.Replace("//", "/"); // a base URL given with its trailing '/'
            var query = ParseQuery(q >= 0 ? target.Substring(q + 1) : "");
            bool get = method == "GET" || method == "HEAD";

            lock (SyncRoot)
            {
                if (path == "/cgi-bin/dstCloudsCore20.cgi")
                    return method == "POST" ? Text(HandlePost(path, body)) : Text("Error: POST only", 405);

                if (!get) return Text("Error: GET only", 405);

                var record = new Dictionary<string, string>(query) { ["_path"] = path };
                Requests.Add(record);

                if (path == "/cgi-bin/g1PayConfirm.cgi") return CardGateway(query);
                if (path == "/g1PayGateway.html") return PaymentPage();
                if (path.StartsWith("/g1Qr/") && path.EndsWith(".png")) return QrImage(path.Substring(6, path.Length - 10));
                return Text("Error: Not found: " + path, 404);
            }
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in query.Split('&'))
            {
                if (pair.Length == 0) continue;
                int e = pair.IndexOf('=');
                string k = e >= 0 ? pair.Substring(0, e) : pair, v = e >= 0 ? pair.Substring(e + 1) : "";
                result[Uri.UnescapeDataString(k.Replace('+', ' '))] = Uri.UnescapeDataString(v.Replace('+', ' '));
            }
            return result;
        }

        static string Get(Dictionary<string, string> d, string key)
        {
            return d.TryGetValue(key, out var v) ? v ?? "" : "";
        }

        static string Money(decimal d)
        {
            return d.ToString("0.00", CultureInfo.InvariantCulture);
        }

        // Card gateway (PaymentPage "auto"): records the payment request, shows its state. Never marks paid.
        Reply CardGateway(Dictionary<string, string> q)
        {
            string orderId = Get(q, "pOrderId");
            if (orderId.Length == 0)
                return Html("Payment request incomplete", "No order reference (pOrderId) was given, so no payment was requested.");

            var req = new PaymentRequest
            {
                OrderId = orderId,
                Amount = Get(q, "pTxnAmt"),
                TxnType = Get(q, "pTxnType"),
                MercId = Get(q, "mId"),
                MercCode = Get(q, "mCode"),
                MercKey = Get(q, "mKey"),
                UserId = Get(q, "uId"),
                UserCode = Get(q, "uCode"),
                Desc = Get(q, "pDesc"),
                CustName = Get(q, "pCustName"),
                CustEmail = Get(q, "pCustEmail"),
                CustPhone = Get(q, "pCustPhone"),
                Time = DateTime.Now
            };
            PaymentRequests.Add(req);

            string amount = Merchant.currency + " " + req.Amount;
            if (PaidIds.ContainsKey(orderId))
                return Html("Payment received", "Order " + orderId + ": " + amount + " to " + Merchant.name + ".",
                    "This payment has been received. Go back to the app to continue.");
            return Html("Payment pending", "Order " + orderId + ": " + amount + " to " + Merchant.name + ".",
                "Description: " + req.Desc,
                "Payer: " + req.CustName + ", " + req.CustEmail + ", " + req.CustPhone,
                "The payment has not been received yet. Go back to the app and check the payment status later.");
        }

        // strUrlPayment (PaymentPage "manual").
        Reply PaymentPage()
        {
            return Html(Merchant.name + " payment",
                "Payments to " + Merchant.name + " (" + Merchant.mId + ") are in " + Merchant.currency + ".",
                "To pay for an order, confirm it in the app and choose card payment; this page takes no payment itself.");
        }

        // The txnQr image of an e-wallet transaction.
        Reply QrImage(string txnId)
        {
            var t = EwalletTransactions.FirstOrDefault(x => x.TxnId == txnId);
            if (t == null) return Text("Error: No transaction " + txnId, 404);

            string content = "G1PAY|" + Merchant.mId + "|" + t.TxnId + "|" + t.OrdId + "|" + t.WalletCode + "|" + t.Currency + "|" + t.Amount;
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new QrCodeEncodingOptions { Width = 240, Height = 240, Margin = 2 }
            };
            using (var bitmap = writer.Write(content))
            using (var ms = new MemoryStream())
            {
                bitmap.Save(ms, ImageFormat.Png);
                return new Reply { ContentType = "image/png", Body = ms.ToArray() };
            }
        }
    }
}
