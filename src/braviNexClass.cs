/*
 * Keeps the app's local SQLite data in three files in the user's documents folder: a main database
 * of products, merchant lots and users, a sales database of cart and activity records, and a photo
 * database. trInitSqOkop must run first, because it sets the three file paths and creates the
 * shared lists and tables that later calls read or clear. Each method that selects rows puts them
 * in the shared sqRowHash table and returns status text, which callers test by prefix or substring
 * for Done, OK or Error. Inserts fill the shared dtCartItem row and turn its 20 values into one
 * quoted SQL value list. The last methods build and show alert and toast popups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading.Tasks;
using InteractiveAlert;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using System.Runtime.CompilerServices;
using vellaNixCore;
using Mono.Data.Sqlite;
using g1API;
using System.IO;
using Xamarin.Essentials;

namespace mivanor
{
    using vellaNixCore = global::vellaNixCore.vellaNixCore;
    /// <summary>
    /// All members are static, so the process shares one copy of the current user, the file paths,
    /// the cart row being built and the last query result.
    /// </summary>
    public class braviNexClass
    {
        public static string strCurCreateFrag { get; set; }
        /// <summary>
        /// Activity and photo inserts read Rows[0] of this table for its gId and lotNo.
        /// trInitSqOkop leaves it as an empty table with no columns, so a row with those columns
        /// must be loaded before those calls.
        /// </summary>
        public static DataTable dtMercInfo { get; set; }
        /// <summary>
        /// trInsertIntoSalesDb and trInsertIntoPhotoDb write it into the server column, and
        /// trInsertIntoSalesDbOld writes it escaped into index 8. trInitSqOkop sets it empty.
        /// </summary>
        public static string strCurUser { get; set; }
        public static string strCurUserPass { get; set; }
        public static string strCurOwner { get; set; }
        /// <summary>
        /// trCheckTableLock looks in this table and trUpdateActivity writes to it. The cart methods
        /// overwrite it with cart_User, so lock checks after them read that table.
        /// </summary>
        public static string strTableCart { get; set; }
        /// <summary>
        /// Only trRecreateSqTablePhoto reads this, and there it must start with photo_M.
        /// </summary>
        public static string strTablePhoto { get; set; }
        public static string strTimeIn { get; set; }
        public static DataTable dtCartInfo { get; set; }
        /// <summary>
        /// Shared row template for the next insert. trClearCartItem replaces it with a fresh
        /// all-empty row, and callers set its columns before an insert method reads its ItemArray.
        /// </summary>
        public static DataRow dtCartItem { get; set; }
        /// <summary>
        /// Full paths that trInitSqOkop builds from the documents folder. They stay null until it
        /// runs.
        /// </summary>
        public static string strSqMainFile { get;set;}
        public static string strSqSalesFile { get; set; }
        public static string strSqPhotoFile { get; set; }
        private static string strDbPath { get; set; }
        /// <summary>
        /// Shared status text. Several methods declare a local strReturn of the same name, which
        /// hides this one inside them. The table-creation helpers, trGetSummaryOkopMainDB,
        /// trGetInfoLotNo and trGetInfoMerc write to this shared one.
        /// </summary>
        public static string strReturn { get; set; }
        /// <summary>
        /// Scratch SQL text. trGetDataFromSalesDb, trGetDataFromPhotoDb and trGetUserProfile use a
        /// local of the same name instead.
        /// </summary>
        private static string strQuery { get; set; }
        private static string strTable { get; set; }
        /// <summary>
        /// Rows of the most recent select. Each lookup method, and each lock check, replaces it, so
        /// read it right after the call that filled it.
        /// </summary>
        public static DataTable sqRowHash { get; set; }
        /// <summary>
        /// Gathers error lines during trResetOkopMainDB and is cleared after each join.
        /// </summary>
        private static List<string> strList { get; set; }
        /// <summary>
        /// Reused output list. Depending on the last method that filled it, it holds server records
        /// during a reset, summary lines, or lotNo values.
        /// </summary>
        public static List<string> strListData { get; set; }

        /// <summary>
        /// Shop and support contact text, kept as public static strings that any caller may read or
        /// reassign.
        /// </summary>
        public static string strShopName = "Green Valley Farm";
        public static string strShopAddress = "No.1, Sample Tower (Level 1),\nSample Road,\n00000 Sample Town.";
        public static string strShopOpeningHours = "8:00 AM - 6:00 PM(Office)";
        public static string strShopWebsite = "http://shop.example";
        public static string strOffice = "";
        public static string strSupportPhone1 = "+00-000 0000";
        public static string strSupportPhone1_name = "Alex";
        public static string strSupportPhone2 = "";
        public static string strSupportPhone2_name = "";
        public static string strSupportEmail = "support@shop.example";
        /// <summary>
        /// Base64 text. During a reset it replaces any product photo that fails
        /// vellaNixCore.trBase64Check; its content is not interpreted here.
        /// </summary>
        public static string strImageNotFound = "iVBORw0KGgoAAAANSUhEUgAAASwAAAEsBAMAAACLU5NGAAAAGXRFWHRTb2Z0d2FyZQBBZG9iZSBJbWFnZVJlYWR5ccllPAAAADBQTFRFAQAAEhERIyIiNDMzRUREVlVVZ2ZmeHd3iIiImZmZqqqqu7u7zMzM3d3d7u7u////CM0sNwAABtBJREFUeNrt2j9sJGcZx/Hvrn32+taXTEGRSEC2oIzurkQ6oXOQi0AieemouC0oKAh3BSXFSEhoLgHWuYoC5EOKKDkjXYGwYA6Q0HV2mgCVkxwgRGPi++PdW3t/Kd53Zt8Zr30T7ea8xTONZ/2Odz6aP+/zvM9jNJMbxjKWsYxlLGMZy1jGMpaxjGUsYxnLWMYylrGMZSxjGctYxjKWsYxlLGMZy1jGMpaxjGUsYxnLWMYylrGMZSxjGctYxjKWsYxlLGMZy1jGMpaxjGUsYxnLWMYylrGeK+sRdCWp53+WtpjGWbEuzCZrfjZZdGeT9eXZZJ2bTRZ3AtYgubk9jnU/SSX9L/lp/vlX+VGHyc3d/MMgSdLpsC6OWP+NoP7zIqsH3VtQv6P/AG9Kkm4BbzyCVFK/BfPpCk1J+gCovTUV1mLOGkQA9bTM+gnA0mEE1LYl/RuAH0IqDVcAGo7VjwBqG5OzWpBmrHUAWCqzIgDeBf+GXMZvqfQg229K6rjdxuSsX8NVz3oanK3ACreGdEBw4ErA6gNf+DqwMTHrD9DwrI9gYfvwBlwss94YxsDC7t9hXtqEhe3DDpDqKfAj3Xes9+GKdNdd0slYaRu2HSuGVDqM8puQseYdriu1qUttSN2DmOoRfFHSn6EpdVzM6DzzLlZgvQ9rjuU9MfUS64J0BHVJt0FDsuNItePuWB+aUuQu08f5F0zA6kGjB10N4BVJ2oftIuuqpIhFSTugAVzyx6W67QktmhrAV5MkSX6cf8EELK1Q+wd01YPrkvQkn/Iz1nVJKyxJ+j+Ex6WKWZQk3aAZvhwbk7Puwbc9q5R85dOpJDcxeVZ2XJoHgrjI6k7O6sHcDLLUcl908k08xrqW38R19/JpxbG+l7gtnQJr07GyR/6TY498kRUcl+oe7Eoa4h757rQyiNTP2qdNEEWWwgliH9YkPYamNJqIp8EatvDTaS2V+hybTkusDmxIA/yDOb+rYcdPpwuSdHNvKizdJgg+nVHsOIG1EwSfYQTnkm+54LMDb0p3eWlvKqzHnB6qS6xeGKo3g1DdA77yGv6VmJg1jE5PbEqsLH+BNEuxiMLEZm46V0uxO/VTl8XdeRbrIEgD9VeAV92wv47fmc6zla+uT0qaSyzdBa5kf/ybVu0barl18AcA35x6DaK4xDh5+2fyy8LnIbyYLTH+NAOlkd8nybab8a99hr/63Fk78PKejtrPTpSfK+sAmFuNeGbm93xZw2wVtDxbZbd/OVUtnS2WbgHwg5krUt7/7urrv7WSrrGM9Xmz/jK3rV6SlIPhO/n+scGpsA5Pr0gdRXwpy2jG11WPDU6FdQBzpwz3oHEWrE84tZZxVqx1/Hr6hJsIy2fBauPXySeyN86AdVRY7YxLXv6oM2D1wHekiu9n2AXIz5z3CWIa+SHZYLVeQUXWPnRgV1n1xVVugi4AvJidedQniGm4Q0asir2CiqxNeJAt9nez4uOwDbBYYgV9gpjFdlaDd4NVewUVWR3O9eCSdOBeyHXmpIfBGn7ECvoEcbZ7vbTWbkyHNYTzQzgvHcELWZX0xjhW2CfIWec9q3KvoBqrD5d8CahNQ66qNgC+r7+VWGGfIIbaz/Qe1PbcYOVeQTXWQ+hqE/akTeq+RunKaPpdkRX2CWL4Wla98FWvir2Caqx7sKt96EoPYUM7sKcP82ZxwCr0CWIXsB7DVceq3CuoxrrheydXpT6sKWbBXze5LkDOKvQJYlf5OwoGK/YKqrEilnzckyKWFbGs7KTqhKxSn2DJw5ezwYq9gkqsPsyvrq5GLEiKWejDmgrl9pAVFuSbeeW7xOpOgfU4+7KaK3Q8gI0ZYO2E1/4JtKlLijk39iZeO3YTo9FNrNgrqMTKp0XWXFGbhqRNav6kxUf+FZ82phn8MBis2CuoxGrlrAs+urzgotzxCUJjJohHsJYNXpweawDNra2tra3LNIJE9YnLwDaLrLBPEMOr8r/ygxV7BVVYeXXRtVT2cVnE0djgszMu+NRHTYRqvYIqrA/hTrDTyxLCeFyo7o0L1c2giVCpV1CFtZ7Fiidw3aUT2ccxiU1nDGujlNjMTeNqXfZNXT11z3rHxRef2ZTTwINCGrgC8HKeBlbtFVRgHfp/d5PUoiHpXvaaD1Zg7ljSPOoTxDR6LVjYLSbNFXoFk9Ugjn4xrnNQ6BMMkrcLd6xar8AKScYylrGMZSxjGctYxjKWsYxlLGMZy1jGMpaxjGUsYxnLWMYylrGMZSxjGctYxjKWsYxlLGMZy1jGMpaxjGUsYxnLWMYylrGMZSxjGctYxjKWsYxlLGMZy1jGMtb0t08BqJhjZJYwBXkAAAAASUVORK5CYII=";
        public static string strImageInvoice = "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAABHNCSVQICAgIfAhkiAAAAAlwSFlzAAAByQAAAckBYQ9UXAAAABl0RVh0U29mdHdhcmUAd3d3Lmlua3NjYXBlLm9yZ5vuPBoAAA2ESURBVHic5Zt7XFNXtse/JyQh4ak8VBQEnygqrYKo1UoHr3VwfNSOOuNj8OpHp9ipY706nda202qh4739tLd32mrt1F5bHctUq86tT6p+fD+hVooKAtIK5U1AJCESkn3/CARCEh6JqJ35fT7nwz5nr72y1u/svfbe62wQQiCEAIgEUoA8QDzElw44C7wKuDfZ7+zV5PyzQP1D4Fxnr0wgyBUCpMY3nwYonojwYvmT/vQNUPLRkUpSzlZTV29ixYoVPP/88zwM0Gg0bN++ne3bt1NZWQlwQAjxC2f1SZi7/a+eiPDi2J8GWFX+z8EKVn36I15eXmRlZaFSqVwy/l4iPT2dKVOmNN2OE0Kcd0aPHBgNsPxJf5vKRRO783JKMbW1tWRnZ/PII48AkJyczK5du5wy3FWsW7eOGTNmEBUVRWRkJBkZGWD2wWkC+gP82whvm8punm5E91dz8rqWoqIiCwEajYaCggJnfXAJWq3WUo6NjW0ioL+z+uRNBcmBgCSZaxqDpRViF/+SsXPinf3tTmH3+vfJOf+tXdtwbH67kLcv4hg+PfzpEzHQFRUdhsrbs0v0yrpE608I//IENMeAIglJbWco3b2f5tx/NMcArQRGOwQY76M1DwAWAp7dX4DSzZaArAr9fTXofsNCwOffVT1IOx4Y5MCqdmSeAwa0I/OThVwI8W5bApIkPYUDAq4fv0BdTW2XGNYaJbk/tFXtIUlSNBAO9APygUtAjrC3gmsBlxZCuReukHvhiisqXIJOp2sqLmu8WuO2JEnpwEYhxJf2dDhFwMSJEx/YzjA8PBy9Xs+6devYsmWL5bm7QiKyr5oRfVXcqjDwTb4OTa3RF4gD4iRJ+hx4TgihaamvUwRUVVWRlpZGfHw8M2fOvBf+dBqFhYXExcVx48YNABZM6M7qaYEMC1GhaDWL5ZfVs/N8Na/vLEFvEPOAJyRJWiyEONwkI7UzRJAk6TgQGx0dTWZmJnq9nsAAf15au5aEhEX32r82odVqiY+P59q1awT6yNm0NJinY3wt9bkldzmdraVvgJK4YV6W51lFd1m88RYXcnUAdcBIIUQ2dIKAxjIxIwdx6dscfLw8yMy8isrDq8329wpCCBYsWEBqaioh/gouvjmYnr7WHXjrCQ1LNhUwM9qXPWvCrOqMJkHCB7f4/Ew1mHMHE4QQxk7tBf76zu85uft1pk+OprpGy769f3PNq07g6NGjpKamIkmwJTHExnkAk6nxr52X6iaT+GBJMMF+CoCxwGpoZzMkSVIfYBjAM/8+k9/MGgNAZdUdADw978/bB9i4cSMAyycH2E3e/F96DX/cUQzAvm9qeCWlGKPJmohunm58nBjSdLtekqSeDoeAJEkK4AQwLnL4YP2ZPa+olAo5W784zjMvfIRapeTGjWzUHtbGVFRUkJ2dbaNPrVYzatQoy73JZOLcuXN2f3vUqFGo1WrLfXZ2NuPHj0cmgeaT4fio3azkb+uM9Fh2FYNRMKiXO/nl9TQYBV+sCmP2GN/W6pmclMfRzFqAp9qaBd4BxikU8uq9H6/0VSrk5OaX8B+vfwrAqy+/YOM8wKlTp1i2zHZKHjhwIOfPN6ftDAaDw5nk3LlzDBo0yHJ/+fJlAIb2Udk4D5CacQeDUdCU2P30hIYPv64k60c9YEtAzECPJgJG2yVAkqQFmJfAxj1b/kCfXt0lQ4ORhJXvo9XdJS52DMsSV9o13tfXl2HDhtk8Dw0Nbf0bduUA3N3dre7z8vIAGD3AA4BCjYGKmgZ6+yno4SPn0TA1kgRZRXqOX6tlUawfi2L9LO3r6k1kF91FKZeICFYxsp9HU5UtAZIkjQA+AlizfHrh5IkjQgHWvb2T9Iyb+Pv58N7GLS3zcVaIi4sjLi7Obl1LKJVKTpw40a4cQG6umYCoAeZhkby7lM1HKnlzXhAvzuzBoF7uTB7hTWrGHeLW5xERrOL38QH8dpI5051ddJdRL94gNEBJ/vtDGdXPMryirAiQJEkJfAl4RD86IC/5j/MGAJw8f423N38FwF/efZeePXs5NFan01FRUWHzXKFQEBQUZLkXQjjMLAcFBaFQKJrbNvaIaq05OeHv5UZogBJfj+bh8OXqMHacrmLT15V8+30diX8tZHy4J8OCVSjlEqEBSoL9zToNDZa4Z2jdAxYCgzw93AsPbl9r2QA9+9IWTCbB4oQ5TJk6w6HzAIcPH+5QDKivr7cKii3ROgYE9w0DIC2nDoCkXweR9OtmMnV3TdypMzF3XDeWTfLn5ZRi/ry3jA9TK3lvSR8iglXkvz/UIp9baklz5TSnxMx9eg3Apg1Ly3y81MEAGdd/ICe/mKCefqxPfqdN58H8pn18fGyee3tbB0xJkuzKAbi5WQe63r3NU9elPJ09cS7l6fjZ+jwG9FSye3U/vi+vB8z7A3u4kmtJ8uS07AG9gaGAdu70x0Y2Pdx76BIAT8+YbDU1OcK0adOYNm1au3JKpZKbN2+2KwcQHTMWd5WKott6MrL1RIZbb8QmDPEkLFBJXmk9j7xgnoKVcon5E7rb6DLUCz48YhmiqS0XQmEA7u6KYqlFhDtzyaxw7NjHOmRsV6BnjwAmTTGTuvSjAhruWq9d3GQSF98cxKTh5oVZr25yTr4+sGWws+Bv+6spvG0AuAnsatkD+gH4dfOsbtnAZDSvL2WytlfNW7duZc2aNZ3xq10cOnSI6OhoPFRKZs6ez8GvdpP2o47/2lHO2oU9oDlOEuAtZ8Hj3TmaWcuYgZ7EDPSwVmYCqVxiej9f0ctHfrCkpmF/671AP4C+fQLtD7QHCE+1krCw/ixdbv5Ev/5ICXv210ClZD4l0B60ErlpBvZfuENAL/nm4tuGXwCbwDofEAYQPiCoIyptMH/+fGbNmuVMU4fw8jJ3abmbjF4B3syau5BbP+RzeN8efpmSz2+u+/GXp4LpFihDuMP8mO48Fe2LQpJAJ4Ee0MJ7xyp46UgR+gaTMO3ga7ESmlJlNkMgcmiYu40lHYBSqUSpVLrosmP08vemVHOH3616CbVazT92fc62KxqO5d9h6Sh/ooI8iOrtQW9fBVq9ibMlOi6X6PjiajWnfrDkLVOA4y312vSA4YODbRfPDlBaWsq2bds4cOAA4eHhrF27lpCQkPYbOgE3mYwBfQLIuVXOb59bQ8y4ibz95p/4saKMdcdLLHJ+ajeq9UZabQTLgeX28oItCegGEBIcYLXH9fczz98aTaVVw0OHDrFkyRLq681zbkZGBieOH+PU6bP4+9setrgX8PVSMTg0kBu3ynk0Koa4J6eyc8dWgBLMZ5xCNHVGCfP3rCzgm8ZrhxCizJ5OWeuyDMkq3I8fHQ7AyVOnLM9aOv/0tMfZ+8kfGD4khLLySj775IN75K59+HiqGBLaAy8Pq5H6dyFEKOABDAa8hRDDhRAJQoh3HTkPHUiKTpowAoC9+47zSsEtvrt6zeJ8wtwn2bxhETKZxLn0G2RmFVBTXe6ahx2Al4c7Ef164udrPdUJIfRATmd0tUtAxOBg4uNGcvDYZRKfWUL6t9dsnM/MKuDjHUcBmL9wiUNdZWVlLF26tDP22WDlypVMmjQJAHeFS581gA6mxQMb48C5i+YjKq2d//n8ZCqravn55IkMGjrSoR69Xs/Zs2ddMnjevHkutW+NDhFQXNa8OEyY+zMb58s1NYyLGcnmj7e1qScwMJDPPvvMJYMjIyNdat8aHSLghd/NJGFOLO5KOdMnR9t1PmXnXjw92z7Ho1armTp16j0x/F6hQwRMHDPU6t4Z5wEqKyt57bXX7Na99dZbVrvNDRs2UFhYaCO3cOFCxo4d2xGzO4RORxFnnQfzl52UlBS7dcnJyVYEHDx4kKtXr9rIjR8/vssIMADo9PUNjoRdcR6ge/fuJCUl2a1rnWtYsWKF3dSaoyySs2hJQDEQkJNfXD18SEhoa0FXnQdzVigxMbFDsrNnz+6UbmfRkoB8YETG9VvaWfExNoLr/3sX5Zoaxo6OtHI+LS2NM2fO3BdjWyMtLa2pGC1J0ottiJYKIf7XXkVLAr4HuJpdYHcImBo/vCUsmGP15s+cOcMbb7zRYaO7COMbL0e4ArRLQD5A3vfFTi2vIoJVPD6ka46zOouiKgNfpde0KWNDQFFptVNfPB8f4smmpcHONO0yHL9W2y4BLXd++QC37+gCu9Kohw3yxlNgAN4ARqOp595DF40ymcwqOV/SuBy+8t11vA4cICIigrCwMBoazCHDTeb0ifUug8FoyYo4PO8qB/a0eib7VaLjk3Obt+xg85YdJCUlkZiYyOnTpwEI69F16TBnsffi7aZiliMZSwzoHz0cmZvtp+fWKM27xZ0K86nSixcvWnZ3sUMfrgBYpTWy/bTl9KvDLahEY2L5PzP2ofZpP/5tX72Bi18eIioqioyMDAwGA1H91by3+OEIgPUNgt0Xqvn0ZBW3dUaADGC0EKLenrzTGYX09PTm8s06Hnu1U4mY+4VMYI4j58G1k6JlwMN4wroB85g/DWwSQrT5Hw8WAuoaDNBgaFe7UZiain9u75zxTwEWAk6V5qPQtv/1t6Su7YXFTw0WAhpq6zrUwGT45/oXEsss4ARW/TMMgX/5/xr7f8MPk5xBzRxXAAAAAElFTkSuQmCC";
        public static string strImageOrder = "iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAYAAACqaXHeAAAABHNCSVQICAgIfAhkiAAAAAlwSFlzAAAB2AAAAdgB+lymcgAAABl0RVh0U29mdHdhcmUAd3d3Lmlua3NjYXBlLm9yZ5vuPBoAAASFSURBVHic7ZlbbBRVHMZ/i7vVdBe2IK1N2T5oS7BAH2xNL9rwQNBQKpo0BRMjKF4IRhf0CR+MNzStJjwY4osKVBsTTXwEC2qIMdAS0xqLUVqt9VJsMdKlC8pWWHp8mM66l5ndM53ZnYWdXzLZyZz//Pfr1zPfnpMBBwcHhwLmhrnPNUAH4AZ+t0+OPewCRNzRaa+c3DMJiE2bHxRut1s14U2bNeWUCUC8895BcaC7R3g8noIz4VlAuN1ucaC7p2BN2MOcCfsPfiB6PvxIFBUVqSbstVlbzuhCfyY8Z7O2nNFJnAnv7u9WDZiwWVdO6QSEz+cTE39Oxf88FhSzQEEYsMBuAXbjGGC3ALtxG6jdrXN9xdznSNK5HqeAXgPfawtaIWjVEcnlH5IJ6Rmw+9EVmtff6Fb+2U8Hd/H2vrd0a6ORGfZ+/BvATcZlZg9pAzqDtbhcqddVA0r8/ti1rp21KXWRqZBqQF5hJAPS8vprrxop18uT21Eek5Gkcz2GgCNGvjgZ0wa88GQNp8cuUl3pZXT8b2puWyRzW5fZ750jAhSbaWDagD1PrTJ8Tz7liWWPgBG0MgJS88Tl0q69dM66PLHFgEyoeSLkdiDJeVKDkh3DSefxxLIjrwx4cXsNP4xdpCqg5MnqKn+mW1zML09i2ZFXBryyw3yepMsRrezIKwPmQ3JGpFuXaGXHdbsZkl2XXPMzIJmXtq/k+7ELVAW8/HzmH1ZXp88RaQM2BI9rLoX/Ov8vAKWLb0w4T+bq5SsJvbSQ7RWN65XMyztW6o5pIW3Akb6zhhqno/eEdb3MIm1AU+0SzesnvwsBUFd/J98MDujWzkajfH36guW9zCJtQF/3Ws1HwFX3CQCtrRtiovvfX5tSF5kKUXzPMd1xrV4ul3btpXMhvPcek5WeFst+BQzuBqV6Sa4ETWHJbnD4l/9Xb6uqpHaDUr0kVoKmsWU3mItesly3CyFZHAPsFmA3jgF2C7Ab03sBWWT2ArJE59kr7j4X0AYc1qvN5puhfDqCGWdAe3sHQ6e+xe8vyVSakXA4DIDfb36BEw5PAy7Dva5Go0RmZvhxZBjgeT0DJoGKjvYHaGpuxlPkAaC6enlK4ejoT7pjuSadFnVs2bIA/f19GXvtxP7pme1jFngmXay1AUGUV1N3A/Vlt5TT2rYxVnC09xBnJycBBoEvMtqafdaRXucA0AcsB/Zh4DX9IiAEiC2PPC4GhkbEw1sfU508D5gPCGuI6dy67QlF55ZtluhsAqKA8Hp94vBnXwrfwoVq4yjQYF67JaTq9Fmj81NAeOeaLS0tE4Ao9vrU5ofMa7eEBJ2lFuqcBsT6+zcnBMl97Q/FT698QNG5UV6n7EpwAcDNS8uob2zhzPivBCpvxV+yJGE8D1B0lpZR19jCHxI6ZQ04AawfGjxJ85p11DW0AND31efquLm1rXUk6Ky3UOddwBVAlFdUito7GkR5RUCdVpeBRlOyrSOrOjtQnqH45ysEtJuSbD2GdBrd3y1GWSAFgHGU3dT0fJVmkWtFp4ODg4O9/AeMH4ER2Ba4rQAAAABJRU5ErkJggg==";
        /// <summary>
        /// File names that trInitSqOkop joins to the documents folder path.
        /// </summary>
        private static string strMainFile = "main.db";
        private static string strSalesFile = "sales.db";
        private static string strPhotoFile = "photo.db";
        /// <summary>
        /// Table names in the main database, created by trResetOkopMainDB and queried by the lookup
        /// methods.
        /// </summary>
        private static string strSqTableProd = "info_prod";
        private static string strSqTableMerc = "info_merc";
        private static string strSqTableUser = "info_user";
        /// <summary>
        /// Required name prefixes: trCreateOkopSalesTable, trCheckIfSalesTableExist and
        /// trCreateOkopPhotoTable reject names without them. Other methods test the longer prefixes
        /// cart_M and photo_M directly.
        /// </summary>
        private static string strSqTableSalesPrefix = "cart_";
        private static string strSqTablePhotoPrefix = "photo_";

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal; for example
        /// it's becomes it''s. Null comes back as null, and callers that wrap the result in quotes
        /// then get '', since concatenating null adds nothing.
        /// </summary>
        private static string trSqEscape(string strVal)
        {
            return strVal == null ? strVal : strVal.Replace("'", "''");
        }

        /// <summary>
        /// Clears the user fields, recreates the shared lists and tables, rebuilds the cart
        /// template and fixes the three database paths. Call it before any method that reads
        /// strListData, dtCartItem or the file paths. It returns an OK or Error line about the main
        /// database file only and does not check the sales or photo files.
        /// </summary>
        public static string trInitSqOkop() {
            strCurOwner = string.Empty;
            strCurUser = string.Empty;
            strCurUserPass = string.Empty;
            strReturn = string.Empty;
            strList = new List<string>();
            sqRowHash = new DataTable();
            dtMercInfo = new DataTable();
            strListData = new List<string>();
            trInitCartInfo();
            // This is the running platform's documents folder; all three database files sit
            // directly inside it.
            strDbPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            strSqSalesFile = strDbPath + "/" + strSalesFile;
            strSqMainFile = strDbPath + "/" + strMainFile;
            strSqPhotoFile = strDbPath + "/" + strPhotoFile;

            if (File.Exists(strSqMainFile))
            {
                strReturn = "OK: Main DB exist!";
            }
            else
            {
                // When the file is missing, a row count is requested on the users table at that
                // path and the file is checked again. OK is returned only if the file exists after
                // that call.
                strReturn = g1SqLite.trNSqGetRowCount(strSqMainFile, strSqTableUser, "");
                if (File.Exists(strSqMainFile))
                {
                    strReturn = "OK: Main DB exist!";
                }
                else
                {
                    strReturn = "Error: Main DB not exist!";
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Defines the 20 text columns carried by every cart, activity and photo row. Their order
        /// matches the column lists in the insert methods and the sales and photo table schemas.
        /// The order matters because inserts pair values with names by position.
        /// </summary>
        public static void trInitCartInfo()
        {
            dtCartInfo = new DataTable();
            dtCartInfo.Columns.Add("code", typeof(string));
            dtCartInfo.Columns.Add("name", typeof(string));
            dtCartInfo.Columns.Add("price", typeof(string));
            dtCartInfo.Columns.Add("unit", typeof(string));
            dtCartInfo.Columns.Add("total", typeof(string));
            dtCartInfo.Columns.Add("remark", typeof(string));
            dtCartInfo.Columns.Add("exPrint", typeof(string));
            dtCartInfo.Columns.Add("orderTime", typeof(string));
            dtCartInfo.Columns.Add("server", typeof(string));
            dtCartInfo.Columns.Add("status", typeof(string));
            dtCartInfo.Columns.Add("orderCount", typeof(string));
            dtCartInfo.Columns.Add("gstType", typeof(string));
            dtCartInfo.Columns.Add("gstTax", typeof(string));
            dtCartInfo.Columns.Add("gstAmount", typeof(string));
            dtCartInfo.Columns.Add("ref1", typeof(string));
            dtCartInfo.Columns.Add("ref2", typeof(string));
            dtCartInfo.Columns.Add("ref3", typeof(string));
            dtCartInfo.Columns.Add("ref4", typeof(string));
            dtCartInfo.Columns.Add("ref5", typeof(string));
            dtCartInfo.Columns.Add("dateTime", typeof(string));
            trClearCartItem();
        }

        /// <summary>
        /// Called before each new record so values from the previous record don't carry over into
        /// it.
        /// </summary>
        public static void trClearCartItem()
        {
            dtCartInfo.Rows.Clear();
            // Each of the 20 values is an empty string, so a column left unset is stored empty.
            // The row is added only so it gets the table's 20-column schema. It is captured
            // before the table is cleared again.
            dtCartInfo.Rows.Add(new object[] { "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" });
            dtCartItem = dtCartInfo.Rows[0];
            dtCartInfo.Rows.Clear();
        }

        /// <summary>
        /// Asks the remote service for the merchant's product list by setting vellaNixCore's shared
        /// action, remark and ref fields and then sending. Because those fields are shared statics,
        /// the values set here must stay unchanged until the send reads them. The returned text is
        /// the send status; trResetOkopMainDB then reads the records from vellaNixCore.strListData.
        /// </summary>
        public static async Task<string> trGetProductInfoFromServer()
        {
            vellaNixCore.strAction = "custGetMercProductListMaster";
            vellaNixCore.strRemark = vellaNixCore.strMercId;
            vellaNixCore.strRef3 = string.Empty;
            return await vellaNixCore.trSendToG1Server(30);
        }

        /// <summary>
        /// Rebuilds the main database from the server in this order: fetch, delete and recreate the
        /// file, create the three tables, confirm them, then insert each product record. A failing
        /// step returns its Error line and the later steps are skipped. The old file is deleted
        /// only after a Done reply with at least one record, so a failed fetch keeps the existing
        /// data. If the file is absent at the start, nothing is created and an error is returned.
        /// </summary>
        public static async Task<string> trResetOkopMainDB()
        {
            string strReturn = string.Empty;
            string strItem = string.Empty;
            string strValues = string.Empty;
            string[] strArr = new string[] { };
            int intFieldCount = 0;
            // Fresh lists on each run; strList gathers per-record error lines for the final join.
            strListData = new List<string>();
            strList = new List<string>();
            string strSqFile = strSqMainFile;
            if (strListData!=null)
            {
                strListData.Clear();
            };
            // The fetch runs on a pool thread and is awaited, so its status is in strReturn before
            // the check below.
            await Task.Run(async () =>
            {
                strReturn = await trGetProductInfoFromServer();
            });
            if (strReturn.StartsWith("Done"))
            {
                // Each record is one '|'-separated line taken from vellaNixCore.strListData.
                strListData = vellaNixCore.strListData;
                if (strListData.Count > 0)
                {
                    if (File.Exists(strSqFile))
                    {
                        try
                        {
                            // The existence check after Delete catches a delete that returned
                            // without removing the file. An exception lands in the catch and gives
                            // its own error instead.
                            File.Delete(strSqFile);
                            if (File.Exists(strSqFile))
                            {
                                strReturn = "Error: Failed to remove old data!";
                            }
                            else
                            {
                                SqliteConnection.CreateFile(strSqFile);
                                if (File.Exists(strSqFile))
                                {
                                    strReturn = "Done: New database created!";
                                }
                                else
                                {
                                    strReturn = "Error: Filed to creted new database!";
                                };
                            }
                        }
                        catch
                        {
                            strReturn = "Error: Failed to initialized setup!";
                        }
                    }
                    else
                    {
                        strReturn = "Error: Sq File not file!";
                    }

                    // Tables are made only after the Done from file creation. Each creation status
                    // is overwritten, and success is judged from the table list instead: each
                    // missing name adds one Error line.
                    if (strReturn.Contains("Done"))
                    {
                        strReturn = trCreateSqTableProduct(strSqFile, strSqTableProd);
                        strReturn = trCreateSqTableMerc(strSqFile, strSqTableMerc);
                        strReturn = trCreateSqTableUser(strSqFile, strSqTableUser);
                        strReturn = g1SqLite.trNSqTableFunction(strSqFile, "list", "");
                        if (!strReturn.Contains(strSqTableProd)) { strList.Add("Error: " + strSqTableProd + " not found!"); }
                        if (!strReturn.Contains(strSqTableMerc)) { strList.Add("Error: " + strSqTableMerc + " not found!"); }
                        if (!strReturn.Contains(strSqTableUser)) { strList.Add("Error: " + strSqTableUser + " not found!"); }
                        // With all three tables found the list is empty, so strReturn becomes an
                        // empty string. It contains no Error, which lets the inserts run.
                        strReturn = string.Join("\n", strList.ToArray());
                        strList.Clear();
                    };

                    //files has been initialized, proceed wirte action!
                    if (!strReturn.Contains("Error"))
                    {
                        strList.Clear();
                        // Each line is one record. Only lines whose first field contains prod are
                        // handled; others are skipped with no message.
                        for (int i = 0; i < strListData.Count; i++)
                        {
                            strArr = strListData[i].Split('|');
                            intFieldCount = strArr.Length;

                            //insert into info_prod
                            if (strArr[0].Contains("prod"))
                            {
                                // A product line needs at least 19 fields because index 18 holds
                                // the photo. A line that splits into 19 parts is inserted. One
                                // with 18 parts at index 4, with first field prod, adds "4 Error:
                                // prod data not complete!".
                                if (intFieldCount > 18)
                                {
                                    
                                    string mercId = strArr[1];
                                    string code = strArr[2];
                                    string name = strArr[3];
                                    string desc = strArr[4];
                                    string cat = strArr[5];
                                    // Fields 6 to 8 and 11 to 16 are not read, so the quantity,
                                    // unit, promotion and tax-rate columns are stored empty.
                                    // Tax-include comes from field 17.
                                    string status = strArr[9];
                                    string price = strArr[10];

                                    string qty = string.Empty;
                                    string uom = string.Empty;
                                    string promo = string.Empty;
                                    string promoRate = string.Empty;
                                    string taxType = string.Empty;
                                    string taxRate = string.Empty;
                                    string taxInc = strArr[17];
                                    string photo = strArr[18];

                                    // An invalid photo is swapped for strImageNotFound, so every
                                    // inserted row has base64 text in photo.
                                    if (!vellaNixCore.trBase64Check(photo))
                                    {
                                        photo = strImageNotFound;
                                    }

                                    // The 15 names must line up with the 15 quoted values below,
                                    // and category is stored in upper case. The always-empty
                                    // fields are quoted without escaping since they hold no text.
                                    strItem = "mercId,code,name,description,category,status,price,qty,uom,promo,promoRate,taxType,taxRate,taxInclude,photo";
                                    strValues = "'" + trSqEscape(mercId) +
                                        "','" + trSqEscape(code) +
                                        "','" + trSqEscape(name) +
                                        "','" + trSqEscape(desc) +
                                        "','" + trSqEscape(cat.ToUpper()) +
                                        "','" + trSqEscape(status) +
                                        "','" + trSqEscape(price) +
                                        "','" + qty +
                                        "','" + uom +
                                        "','" + promo +
                                        "','" + promoRate +
                                        "','" + taxType +
                                        "','" + taxRate +
                                        "','" + trSqEscape(taxInc) +
                                        "','" + trSqEscape(photo) + "'";
                                    strReturn = g1SqLite.trNSqInsertIntoTable(strSqFile, strSqTableProd, strItem, strValues);
                                    // A failed insert is recorded and the loop goes on, so one bad
                                    // record doesn't block the rest.
                                    if (strReturn.Contains("Error")) { strList.Add("prod|mercId|" + strReturn); }
                                }
                                else
                                {
                                    strReturn = i.ToString() + " Error: " + strArr[0] + " data not complete!";
                                    strList.Add(strReturn);
                                };
                            };
                        };
                        // No errors joins to an empty string, which is replaced by the Done
                        // message; otherwise all error lines are returned joined by newlines.
                        strReturn = string.Join("\n", strList.ToArray());
                        strList.Clear();
                        if (!strReturn.Contains("Error")) { strReturn = "Done: Latest data updated!"; }
                    }
                }
                else
                {
                    strReturn = "Error: 0 product found!";
                }
            }
            else
            {
                // A fetch status that doesn't start with Done is passed back unchanged, and the
                // existing file is left alone.
                return strReturn;
            }
            return strReturn;
        }

        /// <summary>
        /// Builds CREATE TABLE text for the product table: an autoincrement id plus 15 nullable
        /// text columns that match the insert column list in trResetOkopMainDB. It writes the
        /// static strQuery and strReturn and returns the library's status.
        /// </summary>
        private static string trCreateSqTableProduct(string strSqFile,string strTable)
        {
            strQuery = "CREATE TABLE [" + strTable + "] ([id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [mercId] TEXT NULL, [code] TEXT NULL, [name] TEXT NULL, " +
                "[description] TEXT NULL, [category] TEXT NULL, [status] TEXT NULL, [price] TEXT NULL, [qty] TEXT NULL, [uom] TEXT NULL, [promo] TEXT NULL, [promoRate] TEXT NULL, " +
                "[taxType] TEXT NULL, [taxRate] TEXT NULL, [taxInclude] TEXT NULL, [photo] TEXT NULL)";
            strReturn = g1SqLite.trNSqQueryExecution(strSqFile, strQuery);
            return strReturn;
        }

        /// <summary>
        /// Merchant table schema. trGetInfoLotNo and trGetInfoMerc read from it; this class creates
        /// the table but inserts no rows into it.
        /// </summary>
        private static string trCreateSqTableMerc(string strSqFile, string strTable)
        {
            strQuery = "CREATE TABLE [" + strTable + "] ([id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [gId] TEXT NULL, [lotNo] TEXT NULL, [gpsCoor] TEXT NULL, [area] TEXT NULL, " +
                "[country] TEXT NULL, [state] TEXT NULL, [town] TEXT NULL, [name] TEXT NULL, [email] TEXT NULL, [phone] TEXT NULL, [whatsapp] TEXT NULL, [wechat] TEXT NULL, [photo] TEXT NULL, [landPhoto] TEXT NULL, [dateTime] TEXT NULL)";
            strReturn = g1SqLite.trNSqQueryExecution(strSqFile, strQuery);
            return strReturn;
        }

        /// <summary>
        /// User table schema with the same id pattern; trGetUserProfile selects all of its rows.
        /// </summary>
        private static string trCreateSqTableUser(string strSqFile, string strTable)
        {
            strQuery = "CREATE TABLE [" + strTable + "] ([id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [gId] TEXT NULL, [pass] TEXT NULL, [level] TEXT NULL, [name] TEXT NULL, " +
                "[email] TEXT NULL, [phone] TEXT NULL, [whatsapp] TEXT NULL, [wechat] TEXT NULL, [photo] TEXT NULL, [dateTime] TEXT NULL)";
            strReturn = g1SqLite.trNSqQueryExecution(strSqFile, strQuery);
            return strReturn;
        }

        /// <summary>
        /// Builds a multi-line report of the three file paths and the row counts of the three main
        /// tables and cart_User. It clears and reuses strListData, so trInitSqOkop must have
        /// created that list, and any previous contents are lost. Each count is inserted as the
        /// library returns it.
        /// </summary>
        public static string trGetSummaryOkopMainDB() {
            strReturn = string.Empty;
            strListData.Clear();
            strListData.Add("Main DB:\n"+strSqMainFile+"\n");
            strListData.Add("Sales DB:\n" + strSqSalesFile + "\n");
            strListData.Add("Photo DB:\n" + strSqPhotoFile + "\n");

            strReturn = g1SqLite.trNSqGetRowCount(strSqMainFile, strSqTableProd, "");
            strListData.Add("Product Items : "+strReturn+"\n");

            strReturn = g1SqLite.trNSqGetRowCount(strSqMainFile, strSqTableMerc, "");
            strListData.Add("Merc Items : " + strReturn + "\n");

            strReturn = g1SqLite.trNSqGetRowCount(strSqMainFile, strSqTableUser, "");
            strListData.Add("User Items : " + strReturn + "\n");

            // The sales count is always taken from cart_User, whatever strTableCart holds.
            strReturn = g1SqLite.trNSqGetRowCount(strSqSalesFile, "cart_User", "");
            strListData.Add("Sales Items : " + strReturn + "\n");
            strReturn = string.Join("\n", strListData.ToArray());
            strListData.Clear();
            return strReturn;
        }

        /// <summary>
        /// Makes sure the sales file exists and the named table is in it. The file-creation status
        /// is overwritten by the table steps, so only the table outcome is returned. A name without
        /// the cart_ prefix gives an Error, though a missing file is still created first. After a
        /// table is created the check runs again, so a creation that did not take effect still
        /// returns an Error.
        /// </summary>
        public static string trCreateOkopSalesTable(string strSqTableSales)
        {
            string strReturn = string.Empty;
            string strSqFile = string.Empty;
            strSqFile = strSqSalesFile;
            if (!File.Exists(strSqFile))
            {
                SqliteConnection.CreateFile(strSqFile);
                if (File.Exists(strSqFile))
                {
                    strReturn = "Done: New database created!";
                }
                else
                {
                    strReturn = "Error: Failed to creted new database!";
                };
            }

            if (strSqTableSales.StartsWith(strSqTableSalesPrefix))
            {
                strReturn = g1SqLite.trNSqTableFunction(strSqFile, "check", strSqTableSales);
                if (strReturn.Contains("Not Found"))
                {
                    strReturn = trCreateSqTableSales(strSqTableSales);
                    strReturn = g1SqLite.trNSqTableFunction(strSqFile, "check", strSqTableSales);
                    if (strReturn.Contains("Not Found"))
                    {
                        strReturn = "Error: Failed to create record data!";
                    }
                    else
                    {
                        strReturn = "Done: New record table created!";
                    }
                }
                else
                {
                    strReturn = "Done: Found record table!";
                }
            }
            else
            {
                strReturn = "Error: Invalid record data!";
            }
            return strReturn;
        }

        /// <summary>
        /// Sales table schema: an id plus the 20 cart columns in dtCartInfo order.
        /// </summary>
        private static string trCreateSqTableSales(string strTable)
        {
            strQuery = "CREATE TABLE [" + strTable + "] ([id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [code] TEXT NULL, [name] TEXT NULL, [price] TEXT NULL, [unit] TEXT NULL, [total] TEXT NULL, " +
                "[remark] TEXT NULL, [exPrint] TEXT NULL, [orderTime] TEXT NULL, [server] TEXT NULL, [status] TEXT NULL, [orderCount] TEXT NULL, [gstType] TEXT NULL, [gstTax] TEXT NULL, " +
                "[gstAmount] TEXT NULL, [ref1] TEXT NULL, [ref2] TEXT NULL, [ref3] TEXT NULL, [ref4] TEXT NULL, [ref5] TEXT NULL, [dateTime] TEXT NULL)";
            return g1SqLite.trNSqQueryExecution(strSqSalesFile, strQuery);
        }

        /// <summary>
        /// Inserts the shared dtCartItem into a sales table, but only when trCheckTableLock reports
        /// OK for strTableCart. The lock check replaces sqRowHash. Server and both time columns are
        /// stamped here, so any values the caller set for them are overwritten.
        /// </summary>
        public static string trInsertIntoSalesDb(string strSqTable)
        {
            string strReturn = string.Empty;
            string strItem = string.Empty;
            string strValues = string.Empty;
            string[] strArr = new string[20];

            strReturn = trCheckTableLock();
            if (strReturn.StartsWith("OK"))
            {
                strItem = "code,name,price,unit,total,remark,exPrint,orderTime,server,status,orderCount,gstType,gstTax,gstAmount,ref1,ref2,ref3,ref4,ref5,dateTime";
                dtCartItem["server"] = strCurUser;
                dtCartItem["orderTime"] = trGetCurDateTime("");
                dtCartItem["dateTime"] = trGetCurDateTime("");

                // ItemArray gives the 20 values in column order, which is the order of strItem
                // above.
                object[] LocalArray = dtCartItem.ItemArray;

                // Every value, empty ones included, becomes a quoted, escaped literal, so an empty
                // column yields ''.
                for (var i = 0; i <= LocalArray.Length - 1; i++)
                    {
                        strReturn = Convert.ToString(LocalArray[i]);
                        strArr[i] = "'" + trSqEscape(strReturn) + "'";
                    }

                    strValues = string.Join(",", strArr);
                strReturn = g1SqLite.trNSqInsertIntoTable(strSqSalesFile, strSqTable, strItem, strValues);
            }
            return strReturn;
        }

        /// <summary>
        /// Selects all columns from the given sales table into sqRowHash, with an optional WHERE
        /// text, and returns the library's last message. The condition is inserted as given, so the
        /// caller must quote any values in it.
        /// </summary>
        public static string trGetDataFromSalesDb(string strSqTable, string strSqCond)
        {
            string strQuery = string.Empty;
            strQuery = "SELECT * FROM " + strSqTable;
                    if (strSqCond.Length > 0) { strQuery = strQuery + " WHERE " + strSqCond; }
                    sqRowHash = g1SqLite.trNSqGetRowHash(strSqSalesFile, strQuery);
            return g1SqLite.strSqMsg;
        }

        /// <summary>
        /// Passes the SET text and condition unchanged to the library, against the sales file.
        /// </summary>
        public static string trUpdateSalesDb(string strSqTable, string strItem, string strSqCond)
        {
            return g1SqLite.trNSqUpdateRowItem(strSqSalesFile, strSqTable, strItem, strSqCond);
        }

        /// <summary>
        /// Records one time or field activity as a row in strTableCart. The option is mapped to an
        /// activity code. The table must not be locked, and the code must appear among the products
        /// with mercId M999999, whose row supplies the name and category. Example: timeout maps to
        /// ACT-02. Once an ACT-02 row with status ok is stored, trCheckTableLock reports the table
        /// locked and later activity and photo inserts are refused.
        /// </summary>
        public static string trUpdateActivity(string strOpt)
        {
            string strReturn = string.Empty;
            string actCode = string.Empty;
            int cRow = -1;

            if (strOpt == "timein") {actCode = "ACT-01"; }
            else if (strOpt == "timeout"){actCode = "ACT-02";}
            else if (strOpt =="tanam"){actCode = "ACT-11";}
            else if (strOpt =="baja"){actCode = "ACT-12";}
            else if (strOpt =="ubat"){actCode = "ACT-13";}
            else if (strOpt == "tanah"){actCode = "ACT-14";}
            else if (strOpt == "bersih"){actCode = "ACT-15";}
            else
            {
                strReturn = "Error: Invalid activity (" + strOpt + ") !!";
            }
            // An unknown option already carries Error, so no database call is made.
            if (!strReturn.Contains("Error"))
            {
                strReturn = trCheckTableLock();
                if (strReturn.StartsWith("OK"))
                {
                    // The lock check runs before this lookup because both replace sqRowHash, and
                    // the product rows are the ones read below.
                    strReturn = trGetProductInfo("mercId='M999999'");
                    if (strReturn.Contains("Done"))
                    {
                        if (sqRowHash.Rows.Count > 0)
                        {
                            for (int i = 0; i < sqRowHash.Rows.Count; i++)
                            {
                                if (actCode == sqRowHash.Rows[i]["code"].ToString())
                                {
                                    cRow = i;
                                    // Setting i to the count ends the loop at the first match.
                                    i = sqRowHash.Rows.Count;
                                };
                            }
                            if (cRow < 0) { strReturn = "Error: Cannot find activity info in DB!"; }
                        }
                        else
                        {
                            strReturn = "Error: No Activity Data Found !!";
                        }
                    }
                    if (!strReturn.Contains("Error"))
                    {
                        // The row is filled from sqRowHash before the insert, because
                        // trInsertIntoSalesDb runs the lock check again and replaces sqRowHash.
                        trClearCartItem();
                        // ref1 and ref2 take the merchant's gId and lotNo, so dtMercInfo must
                        // already hold a row here.
                        dtCartItem["ref1"] = dtMercInfo.Rows[0]["gId"].ToString(); 
                        dtCartItem["ref2"] = dtMercInfo.Rows[0]["lotNo"].ToString();
                        dtCartItem["ref5"] = sqRowHash.Rows[cRow]["category"].ToString();

                        dtCartItem["name"] = sqRowHash.Rows[cRow]["name"].ToString();
                        dtCartItem["code"] = actCode;
                        dtCartItem["status"] = "ok";
                        // Only tables whose name starts with cart_M accept activity rows.
                        if (strTableCart.StartsWith("cart_M"))
                        {
                            strReturn = trInsertIntoSalesDb(strTableCart);
                        }
                        else
                        {
                            strReturn = "Error: Invalid OKOP ID!";
                        }
                    }
                }
            }
            return strReturn;
        }

        /// <summary>
        /// A table counts as locked once it holds a row with code ACT-02 and status ok, the code
        /// trUpdateActivity stores for timeout. A query status other than Done is returned as is;
        /// it doesn't start with OK, so callers skip their insert. The matching rows replace
        /// sqRowHash.
        /// </summary>
        public static string trCheckTableLock()
        {
            string strReturn = string.Empty;
            string strWhere = string.Empty;
            strWhere = "code='ACT-02' and status='ok'";
            strReturn = trGetDataFromSalesDb(strTableCart, strWhere);
            if (strReturn.StartsWith("Done"))
            {
                if (sqRowHash.Rows.Count > 0)
                {
                    strReturn = "Error: Record is locked!";
                }
                else
                {
                    strReturn = "OK: Record is not locked!";
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Returns the library's listing of the sales file's tables as text.
        /// </summary>
        public static string trGetAllSalesTableName()
        {
            return g1SqLite.trNSqGetTables(strSqSalesFile);
        }

        /// <summary>
        /// Loads every lotNo from the merchant table into strListData, one entry per row in query
        /// order. A query that succeeds with no rows is reported as an Error, and strListData is
        /// left as it was.
        /// </summary>
        public static string trGetInfoLotNo() {
            strReturn = string.Empty;
            strTable = strSqTableMerc;
            strQuery = "SELECT lotNo FROM " + strTable;
            sqRowHash = g1SqLite.trNSqGetRowHash(strSqMainFile, strQuery);
            if (g1SqLite.strSqMsg.Contains("Done"))
            {
                if (sqRowHash.Rows.Count > 0)
                {
                    strListData.Clear();
                    for (int i = 0; i < sqRowHash.Rows.Count; i++)
                    {
                        strListData.Add(sqRowHash.Rows[i]["lotNo"].ToString());
                    }
                    strReturn = "Done: Loaded " + sqRowHash.Rows.Count.ToString() + " items!";
                }
                else
                {
                    strReturn = "Error: Failed to get LotNo!";
                }
            }
            else
            {
                strReturn = g1SqLite.strSqMsg;
            }
            return strReturn;
        }

        /// <summary>
        /// Selects merchant rows into sqRowHash with a raw WHERE text. WHERE is always appended, so
        /// strOpt can't be empty. Zero rows gives an Error line.
        /// </summary>
        public static string trGetInfoMerc(string strOpt) {
            strReturn = string.Empty;
            strTable = strSqTableMerc;
            strQuery = "SELECT * FROM " + strTable + " WHERE "+strOpt;
            sqRowHash = g1SqLite.trNSqGetRowHash(strSqMainFile, strQuery);
            if (g1SqLite.strSqMsg.Contains("Done"))
            {
                if (sqRowHash.Rows.Count > 0)
                {
                    strReturn = "Done: Loaded " + sqRowHash.Rows.Count.ToString() + " items!";
                }
                else
                {
                    strReturn = "Error: Failed to get Info !";
                }
            }
            else
            {
                strReturn = g1SqLite.strSqMsg;
            }
            return strReturn;
        }

        /// <summary>
        /// Selects products into sqRowHash with an optional raw condition; an empty condition
        /// returns every product. Zero rows counts as Error, so callers can test for Done alone.
        /// </summary>
        public static string trGetProductInfo(string strCond)
        {
            string strReturn = string.Empty;
            string strTable = strSqTableProd;
            strQuery = "SELECT * FROM " + strTable;
            if (strCond.Length>0){
                strQuery = strQuery + " WHERE " + strCond;
            }
            sqRowHash = g1SqLite.trNSqGetRowHash(strSqMainFile, strQuery);
            if (g1SqLite.strSqMsg.Contains("Done"))
            {
                if (sqRowHash.Rows.Count > 0)
                {
                    strReturn = "Done: Loaded " + sqRowHash.Rows.Count.ToString() + " items!";
                }
                else
                {
                    strReturn = "Error: Failed to get Info !";
                }
            }
            else
            {
                strReturn = g1SqLite.strSqMsg;
            }
            return strReturn;
        }

/////////////////////////////////////////////////////////////// photo db
        public static string trDeleteSqPhotoFile()
        {
            // Deletes the photo file if it exists. When it is absent the empty string is returned,
            // which contains neither Done nor Error.
            string strReturn = string.Empty;
            string strSqFile = strSqPhotoFile;
            if (File.Exists(strSqFile))
            {
                try
                {
                    File.Delete(strSqFile);
                    if (File.Exists(strSqFile))
                    {
                        strReturn = "Error: Failed to remove sqPhoto file!";
                    }
                    else
                    {
                        strReturn = "Done: sqPhoto file removed!";
                    }
                }
                catch
                {
                    strReturn = "Error: Failed to remove sqPhoto file!";
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Photo counterpart of trCreateOkopSalesTable: it ensures the photo file exists and that a
        /// photo_ table is in it, checking again after creating the table.
        /// </summary>
        public static string trCreateOkopPhotoTable(string strSqTablePhoto)
        {
            string strReturn = string.Empty;
            string strSqFile = string.Empty;
            strSqFile = strSqPhotoFile;
            if (!File.Exists(strSqFile))
            {
                SqliteConnection.CreateFile(strSqFile);
                if (File.Exists(strSqFile))
                {
                    strReturn = "Done: New database created!";
                }
                else
                {
                    strReturn = "Error: Failed to creted new database!";
                };
            }

            if (strSqTablePhoto.StartsWith(strSqTablePhotoPrefix))
            {
                strReturn = g1SqLite.trNSqTableFunction(strSqFile, "check", strSqTablePhoto);
                if (strReturn.Contains("Not Found"))
                {
                    strReturn = trCreateSqTablePhoto(strSqTablePhoto);
                    strReturn = g1SqLite.trNSqTableFunction(strSqFile, "check", strSqTablePhoto);
                    if (strReturn.Contains("Not Found"))
                    {
                        strReturn = "Error: Failed to create phtoo data!";
                    }
                    else
                    {
                        strReturn = "Done: New photo table created!";
                    }
                }
                else
                {
                    strReturn = "Done: Found photo table!";
                }
            }
            else
            {
                strReturn = "Error: Invalid photo data!";
            }
            return strReturn;
        }

        /// <summary>
        /// Photo tables share the 20-column cart layout, so photo rows are built with dtCartItem
        /// the same way as sales rows.
        /// </summary>
        private static string trCreateSqTablePhoto(string strTable)
        {
            strQuery = "CREATE TABLE [" + strTable + "] ([id] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, [code] TEXT NULL, [name] TEXT NULL, [price] TEXT NULL, [unit] TEXT NULL, [total] TEXT NULL, " +
                "[remark] TEXT NULL, [exPrint] TEXT NULL, [orderTime] TEXT NULL, [server] TEXT NULL, [status] TEXT NULL, [orderCount] TEXT NULL, [gstType] TEXT NULL, [gstTax] TEXT NULL, " +
                "[gstAmount] TEXT NULL, [ref1] TEXT NULL, [ref2] TEXT NULL, [ref3] TEXT NULL, [ref4] TEXT NULL, [ref5] TEXT NULL, [dateTime] TEXT NULL)";
            return g1SqLite.trNSqQueryExecution(strSqPhotoFile, strQuery);
        }

        /// <summary>
        /// Prepares a merchant's photo table. The name must start with photo_M and the table is
        /// created if needed. Unless it already holds exactly nine rows, nine placeholder rows
        /// photo-1 to photo-9 are appended; any other count, such as 0 or 4, adds all nine. When
        /// the count is already 9, that count text is returned. Each result line is the photo name
        /// with its insert status in brackets.
        /// </summary>
        public static string trInitSqTablePhoto(string strTablePhoto) {
            string strReturn = string.Empty;
            string strName = string.Empty;
            int MaxP = 9;
            int j =0;
            List<string> lstRet = new List<string>();
            if (strTablePhoto.StartsWith("photo_M"))
            {
                strReturn = trCreateOkopPhotoTable(strTablePhoto);
                if (strReturn.Contains("Done"))
                {
                    strReturn = g1SqLite.trNSqGetRowCount(strSqPhotoFile, strTablePhoto, "");
                    // The library's row count is compared as text, so it must read exactly 9.
                    if (strReturn != MaxP.ToString())
                    {
                        // The shared columns are set once. Only name and code change per row, and
                        // each insert reads the row as it stands at that moment.
                        trClearCartItem();
                        dtCartItem["ref1"] = dtMercInfo.Rows[0]["gId"].ToString();
                        dtCartItem["ref2"] = dtMercInfo.Rows[0]["lotNo"].ToString();
                        dtCartItem["ref5"] = "photo";
                        dtCartItem["status"] = "ok";
                        for (int i = 0; i < MaxP; i++)
                        {
                            j = i + 1;
                            strName = "photo-" + j.ToString();
                            dtCartItem["name"] = strName;
                            dtCartItem["code"] = strName;
                            // trInsertIntoPhotoDb checks the lock in strTableCart, so strTableCart
                            // must be set and unlocked for these rows to be written.
                            strReturn = trInsertIntoPhotoDb(strTablePhoto);
                            lstRet.Add(strName + "(" + strReturn + ")");
                        }
                        strReturn = string.Join("\n", lstRet.ToArray());
                    }
                }
            }
            else
            {
                strReturn = "Error: Invalid OKOP ID!";
            }
            return strReturn;
        }

        /// <summary>
        /// Drops the named table from the photo file through the library's drop action.
        /// </summary>
        public static string trDropSqTablePhoto(string strTablePhoto)
        {
            return g1SqLite.trNSqTableFunction(strSqPhotoFile, "drop", strTablePhoto);
        }

        /// <summary>
        /// Same steps as trInsertIntoSalesDb, but writes to the photo file. The lock check still
        /// reads strTableCart in the sales file, so a locked sales table also blocks photo rows.
        /// </summary>
        public static string trInsertIntoPhotoDb(string strSqTable)
        {
            string strReturn = string.Empty;
            string strItem = string.Empty;
            string strValues = string.Empty;
            string[] strArr = new string[20];

            strReturn = trCheckTableLock();
            if (strReturn.StartsWith("OK"))
            {
                strItem = "code,name,price,unit,total,remark,exPrint,orderTime,server,status,orderCount,gstType,gstTax,gstAmount,ref1,ref2,ref3,ref4,ref5,dateTime";
                dtCartItem["server"] = strCurUser;
                dtCartItem["orderTime"] = trGetCurDateTime("");
                dtCartItem["dateTime"] = trGetCurDateTime("");

                object[] LocalArray = dtCartItem.ItemArray;

                for (var i = 0; i <= LocalArray.Length - 1; i++)
                {
                    strReturn = Convert.ToString(LocalArray[i]);
                    strArr[i] = "'" + trSqEscape(strReturn) + "'";
                }

                strValues = string.Join(",", strArr);
                strReturn = g1SqLite.trNSqInsertIntoTable(strSqPhotoFile, strSqTable, strItem, strValues);
            }
            return strReturn;
        }

        /// <summary>
        /// Photo-file version of trGetDataFromSalesDb: it fills sqRowHash and returns the library
        /// message.
        /// </summary>
        public static string trGetDataFromPhotoDb(string strSqTable, string strSqCond)
        {
            string strQuery = string.Empty;
            strQuery = "SELECT * FROM " + strSqTable;
            if (strSqCond.Length > 0) { strQuery = strQuery + " WHERE " + strSqCond; }
            sqRowHash = g1SqLite.trNSqGetRowHash(strSqPhotoFile, strQuery);
            return g1SqLite.strSqMsg;
        }

        /// <summary>
        /// Passes the SET text and condition unchanged to the library, against the photo file.
        /// </summary>
        public static string trUpdatePhotoDb(string strSqTable, string strItem, string strSqCond)
        {
            return g1SqLite.trNSqUpdateRowItem(strSqPhotoFile, strSqTable, strItem, strSqCond);
        }

        public static string trGetAllPhotoTableName()
        {
            return g1SqLite.trNSqGetTables(strSqPhotoFile);
        }

        /// <summary>
        /// Formats the current local time according to the option. date and yyyy-mm-dd give
        /// year-month-day with dashes, time gives hours:minutes:seconds, and the other named
        /// options reorder the parts or change separators. Any other text, including the empty
        /// string the insert methods pass, gives date and time joined by a space. Hours come from
        /// the 24-hour Hour property; hour 9, minute 5, second 30 gives 09:05:30.
        /// </summary>
        public static string trGetCurDateTime(string strOpt)
        {
            string sYear = string.Empty;
            string sMonth = string.Empty;
            string sDay = string.Empty;
            string sHour = string.Empty;
            string sMinute = string.Empty;
            string sSecond = string.Empty;
            string sDateTime = string.Empty;

            // Each part is padded to two digits, so 7 becomes "07". The year is left unpadded.
            // Every part is read from the same instant.
            DateTime dtNow = DateTime.Now;
            sHour = dtNow.Hour.ToString();
            if (sHour.Length < 2) { sHour = "0" + sHour;}
            sMinute = dtNow.Minute.ToString();
            if (sMinute.Length < 2) { sMinute = "0" + sMinute;}
            sSecond = dtNow.Second.ToString();
            if (sSecond.Length < 2) { sSecond = "0" + sSecond;}

            sYear = dtNow.Year.ToString();
            sMonth = dtNow.Month.ToString();
            if (sMonth.Length < 2) { sMonth = "0" + sMonth;}
            sDay = dtNow.Day.ToString();
            if (sDay.Length < 2) { sDay = "0" + sDay;}
            if (strOpt == "date")
            {
                sDateTime = sYear + "-" + sMonth + "-" + sDay;
            }
            else if (strOpt == "time")
            {
                sDateTime = sHour + ":" + sMinute + ":" + sSecond;
            }
            else if (strOpt == "yyyymmdd")
            {
                // yyyymmdd and ddmmyyyy have no separators; with day 4 and month 7 the latter
                // starts 0407, followed by the year.
                sDateTime = sYear + sMonth + sDay;
            }
            else if (strOpt == "ddmmyyyy")
            {
                sDateTime = sDay + sMonth + sYear;
            }
            else if (strOpt == "yyyy-mm-dd")
            {
                sDateTime = sYear + "-" + sMonth + "-" + sDay;
            }
            else if (strOpt == "yyyy/mm/dd")
            {
                sDateTime = sYear + "/" + sMonth + "/" + sDay;
            }
            else if (strOpt == "dd-mm-yyyy")
            {
                sDateTime = sDay + "-" + sMonth + "-" + sYear;
            }
            else if (strOpt == "dd/mm/yyyy")
            {
                sDateTime = sDay + "/" + sMonth + "/" + sYear;
            }
            else
            {
                sDateTime = sYear + "-" + sMonth + "-" + sDay + " " + sHour + ":" + sMinute + ":" + sSecond;
            }
            return sDateTime;
        }

        /// <summary>
        /// Inserts a caller-built list of 20 values into a sales table without the lock check.
        /// Non-empty values are joined in as given, so each must already be a valid SQL literal,
        /// quoted where needed; blank or whitespace-only values become ''. Indexes 7, 8 and 19
        /// (orderTime, server, dateTime) are always replaced with the current time and the escaped
        /// strCurUser. Any count other than 20 is rejected.
        /// </summary>
        public static string trInsertIntoSalesDbOld(string strSqTable, string[] strAref)
        {
            string strReturn = string.Empty;
            string strItem = string.Empty;
            string strValues = string.Empty;
            string[] strArr = new string[20];
            string strVal = string.Empty;
            strItem = "code,name,price,unit,total,remark,exPrint,orderTime,server,status,orderCount,gstType,gstTax,gstAmount,ref1,ref2,ref3,ref4,ref5,dateTime";
            if (strAref.Length == 20)
            {
                for (int i = 0; i < strAref.Length; i++)
                {
                    strVal = strAref[i];
                    strVal = strVal.TrimStart();
                    strVal = strVal.TrimEnd();
                    if (strVal.Length == 0) { strArr[i] = "''"; } else { strArr[i] = strVal; }
                }

                strArr[7] = "'" + trGetCurDateTime("") + "'";
                strArr[8] = "'" + trSqEscape(strCurUser) + "'";
                strArr[19] = "'" + trGetCurDateTime("") + "'";
                strValues = string.Join(",", strArr);
                strReturn = g1SqLite.trNSqInsertIntoTable(strSqSalesFile, strSqTable, strItem, strValues);
            }
            else
            {
                strReturn = "Error: Input data not valid!";
            }
            return strReturn;
        }

        /// <summary>
        /// Clears and refills the photo table named in strTablePhoto: drop, recreate, then add the
        /// nine placeholder rows. The lock is checked first, and again inside each insert. A drop
        /// status containing Error stops before the table is recreated. Each result line puts the
        /// insert status first and the name in brackets after it, the reverse of
        /// trInitSqTablePhoto.
        /// </summary>
        public static string trRecreateSqTablePhoto()
        {
            string strReturn = string.Empty;
            int MaxP = 9;
            string strName = String.Empty;
            List<string> lstRes = new List<string>();
            strReturn = trCheckTableLock();
            if (strReturn.StartsWith("OK"))
            {
                if (strTablePhoto.StartsWith("photo_M"))
                {
                    strReturn = g1SqLite.trNSqTableFunction(strSqPhotoFile, "drop", strTablePhoto);
                    if (strReturn.Contains("Error"))
                    {
                        strReturn = "Error: Failed to drop old photo record!";
                    }
                    else
                    {
                        strReturn = trCreateOkopPhotoTable(strTablePhoto);
                        if (strReturn.Contains("Done"))
                        {
                            trClearCartItem();
                            dtCartItem["ref1"] = dtMercInfo.Rows[0]["gId"].ToString();
                            dtCartItem["ref2"] = dtMercInfo.Rows[0]["lotNo"].ToString();
                            dtCartItem["ref5"] = "photo";
                            dtCartItem["status"] = "ok";
                            for (int i = 0; i < MaxP; i++){
                                // Names run photo-1 to photo-9, as trInitSqTablePhoto makes them.
                                strName = "photo-" + (i + 1).ToString();
                                dtCartItem["name"] = strName;
        			            dtCartItem["code"] = strName;
        			            strReturn = trInsertIntoPhotoDb(strTablePhoto);
                                lstRes.Add(strReturn + "(" + strName + " )");
                            }
                            strReturn = string.Join("\n", lstRes.ToArray());
                        }
                        else
                        {
                            strReturn = "Error: Failed to create photo record file!";
                        }
                    }
                }
                else
                {
                    strReturn = "Error: Invalid OKOP ID!";
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Adds a product line to cart_User and sets strTableCart to that name. Quantity goes in
        /// unit and the unit of measure in ref1. The table is created when missing, and the insert
        /// goes through trInsertIntoVegeSalesDb, which has no lock check.
        /// </summary>
        public static string trUpdateCart(string strProduct, string strCode, string strUPrice, string strQty, string strSubTotal, string strUom, string strRemark)
        {
            string strReturn = string.Empty;
            strTableCart = "cart_User";
            trClearCartItem();
            dtCartItem["name"] = strProduct;
            dtCartItem["price"] = strUPrice;
            dtCartItem["unit"] = strQty;
            dtCartItem["total"] = strSubTotal;
            dtCartItem["remark"] = strRemark;
            dtCartItem["code"] = strCode;
            dtCartItem["status"] = "ok";
            dtCartItem["ref1"] = strUom;
            strReturn = trCheckIfSalesTableExist(strTableCart);
            if (strReturn.StartsWith("Done")) {
                strReturn = trInsertIntoVegeSalesDb(strTableCart);
            }
            return strReturn;
        }

        /// <summary>
        /// Same steps as trCreateOkopSalesTable: ensure the sales file, require the cart_ prefix,
        /// create the table when the check reports Not Found, then check again.
        /// </summary>
        public static string trCheckIfSalesTableExist(string strSqTable) {
            string strReturn = string.Empty;
            string strSqFile = string.Empty;
            strSqFile = strSqSalesFile;
            if (!File.Exists(strSqFile))
            {
                SqliteConnection.CreateFile(strSqFile);
                if (File.Exists(strSqFile))
                {
                    strReturn = "Done: New database created!";
                }
                else
                {
                    strReturn = "Error: Failed to creted new database!";
                };
            }

            if (strSqTable.StartsWith(strSqTableSalesPrefix))
            {
                strReturn = g1SqLite.trNSqTableFunction(strSqFile, "check", strSqTable);
                if (strReturn.Contains("Not Found"))
                {
                    strReturn = trCreateSqTableSales(strSqTable);
                    strReturn = g1SqLite.trNSqTableFunction(strSqFile, "check", strSqTable);
                    if (strReturn.Contains("Not Found"))
                    {
                        strReturn = "Error: Failed to create record data!";
                    }
                    else
                    {
                        strReturn = "Done: New record table created!";
                    }
                }
                else
                {
                    strReturn = "Done: Found record table!";
                }
            }
            else
            {
                strReturn = "Error: Invalid record data!";
            }
            return strReturn;
        } 

        /// <summary>
        /// Writes dtCartItem into a sales table like trInsertIntoSalesDb, but without the lock
        /// check. It uses vellaNixCore.strUserId as server and formats both times through
        /// trGetVegeCurDateTime. The pattern yyyy-MM-dd HH:mm:ss uses 24-hour hours, so a time part
        /// reads like 14:05:09.
        /// </summary>
        public static string trInsertIntoVegeSalesDb(string strSqTable)
        {
            string strReturn = string.Empty;
            string strItem = string.Empty;
            string strValues = string.Empty;
            string[] strArr = new string[20];

            strItem = "code,name,price,unit,total,remark,exPrint,orderTime,server,status,orderCount,gstType,gstTax,gstAmount,ref1,ref2,ref3,ref4,ref5,dateTime";
            dtCartItem["server"] = vellaNixCore.strUserId;
            dtCartItem["orderTime"] = trGetVegeCurDateTime("yyyy-MM-dd HH:mm:ss");
            dtCartItem["dateTime"] = trGetVegeCurDateTime("yyyy-MM-dd HH:mm:ss");

            object[] LocalArray = dtCartItem.ItemArray;

            for (var i = 0; i <= LocalArray.Length - 1; i++)
            {
                strReturn = Convert.ToString(LocalArray[i]);
                strArr[i] = "'" + trSqEscape(strReturn) + "'";
            }
            strValues = string.Join(",", strArr);
            strReturn = g1SqLite.trNSqInsertIntoTable(strSqSalesFile, strSqTable, strItem, strValues);
            return strReturn;
        }

        /// <summary>
        /// Deletes every cart_User row whose code matches. Product name and quantity aren't part of
        /// the condition, so two lines with the same code are removed together.
        /// </summary>
        public static string trDeleteCartItem(string strProCode, string strProduct, string strQty)
        {
            string strWhere = "code='" + trSqEscape(strProCode) + "'";
            return g1SqLite.trNSqDeleteFromTable(strSqSalesFile, "cart_User", strWhere);
        }

        /// <summary>
        /// Updates price, quantity, unit of measure and remark on every cart_User row with the
        /// given code, escaping each value. The library status is reduced to a fixed Done or Error
        /// line. Also sets strTableCart to cart_User.
        /// </summary>
        public static string trEditCartItem(string strProduct, string strCode, string strUPrice, string strQty, string strSubTotal, string strUom, string strRemark)
        {
            string strReturn = string.Empty;
            strTableCart = "cart_User";
            string strItem = "unit='"+trSqEscape(strQty)+"',total='"+trSqEscape(strSubTotal)+"',ref1='"+trSqEscape(strUom)+"',remark='"+trSqEscape(strRemark)+
                "',price='"+trSqEscape(strUPrice)+"'";
            string strWhere = "code='"+trSqEscape(strCode)+"'";
            strReturn = g1SqLite.trNSqUpdateIntoTable(strSqSalesFile, strTableCart, strItem, strWhere);
            if (strReturn.StartsWith("Done")) {
                strReturn = "Done: Cart item edited.";
            }
            else
            {
                strReturn = "Error: Fail to edit cart item.";
            }
            return strReturn;
        }

        /// <summary>
        /// Drops the named table from the sales file through the library's drop action.
        /// </summary>
        public static string trDropSqTableSales(string strTableSales)
        {
            return g1SqLite.trNSqTableFunction(strSqSalesFile, "drop", strTableSales);
        }

        /// <summary>
        /// Reads all cart_User rows and turns each into one '|'-separated line of 21 fields: the
        /// merchant id from vellaNixCore, then the 20 cart columns. Both time fields take the
        /// current time, not the stored values, and orderCount is 1- plus the row's position. The
        /// out total adds each subtotal that parses as a number once RM is removed. On a failed
        /// query the outputs stay 0 and empty and the query message is returned.
        /// </summary>
        public static string trGetCartInfo(string strOrderRemark, out double dSubTotal, out List<string> lstCart)
        {
            string strReturn = string.Empty;
            lstCart = new List<string>();
            dSubTotal = 0.00;

            strReturn = trGetDataFromSalesDb("cart_User", "");
            if (strReturn.StartsWith("Done"))
            {
                if (sqRowHash.Rows.Count > 0)
                {
                    double dRowSubTotal = 0.0;
                    DataTable myTable = sqRowHash;
                    for (int i = 0; i < myTable.Rows.Count; i++)
                    {
                        string mercId = vellaNixCore.strMercId;
                        string code = myTable.Rows[i]["code"].ToString();
                        string name = myTable.Rows[i]["name"].ToString();
                        string price = myTable.Rows[i]["price"].ToString();
                        string unit = myTable.Rows[i]["unit"].ToString();
                        string subTotal = myTable.Rows[i]["total"].ToString();
                        string remark = myTable.Rows[i]["remark"].ToString();
                        string exPrint = myTable.Rows[i]["exPrint"].ToString();
                        string orderDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        string sCashier = myTable.Rows[i]["server"].ToString();
                        string status = myTable.Rows[i]["status"].ToString();
                        string orderCount = "1-"+(i+1).ToString();
                        string gstTaxType = myTable.Rows[i]["gstType"].ToString();
                        string gstTax = myTable.Rows[i]["gstTax"].ToString();
                        string gstAmount = myTable.Rows[i]["gstAmount"].ToString();

                        string ref1 = myTable.Rows[i]["ref1"].ToString();
                        string ref2 = myTable.Rows[i]["ref2"].ToString();
                        string ref3 = myTable.Rows[i]["ref3"].ToString();
                        string ref4 = myTable.Rows[i]["ref4"].ToString();
                        string ref5 = myTable.Rows[i]["ref5"].ToString();
                        string dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                        // The order remark goes on the last line only; earlier lines keep their
                        // stored remark.
                        if (i == (myTable.Rows.Count - 1)) { remark = strOrderRemark; }
                        // Every empty field becomes nil, so no field in the joined line is blank
                        // and the count of '|' separators stays fixed.
                        if (string.IsNullOrEmpty(code)) { code = "nil";}
                        if (string.IsNullOrEmpty(name)) { name = "nil";}
                        if (string.IsNullOrEmpty(price)) { price = "nil";}
                        if (string.IsNullOrEmpty(unit)) { unit = "nil";}
                        if (string.IsNullOrEmpty(subTotal)) { subTotal = "nil";} 
                        else{if(subTotal.Contains("RM")){subTotal = subTotal.Replace("RM", "");}};

                        if (string.IsNullOrEmpty(remark)) { remark = "nil";}
                        if (string.IsNullOrEmpty(exPrint)) { exPrint = "nil";}
                        if (string.IsNullOrEmpty(orderDateTime)) { orderDateTime = "nil";}
                        if (string.IsNullOrEmpty(sCashier)) { sCashier = "nil";}
                        if (string.IsNullOrEmpty(status)) { status = "nil";}
                        if (string.IsNullOrEmpty(orderCount)) { orderCount = "nil";}
                        if (string.IsNullOrEmpty(gstTaxType)) { gstTaxType = "nil";}
                        if (string.IsNullOrEmpty(gstTax)) { gstTax = "nil";}
                        if (string.IsNullOrEmpty(gstAmount)) { gstAmount = "nil";}
                        if (string.IsNullOrEmpty(ref1)) { ref1 = "nil";}
                        if (string.IsNullOrEmpty(ref2)) { ref2 = "nil";}
                        if (string.IsNullOrEmpty(ref3)) { ref3 = "nil";}
                        if (string.IsNullOrEmpty(ref4)) { ref4 = "nil";}
                        if (string.IsNullOrEmpty(ref5)) { ref5 = "nil";}
                        if (string.IsNullOrEmpty(dateTime)) { dateTime = "nil";}
                        strReturn = mercId + "|" + code + "|" + name + "|" + price + "|" + unit + "|" + subTotal + "|" +
                            remark + "|" + exPrint + "|" + orderDateTime + "|" + sCashier + "|" + status +
                            "|" + orderCount + "|" + gstTaxType + "|" + gstTax + "|" + gstAmount +
                            "|" + ref1 + "|" + ref2 + "|" + ref3 + "|" + ref4 + "|" + ref5 + "|" + dateTime;
                        lstCart.Add(strReturn);
                        // Example: subtotals RM12.50 and 7 add to 19.50, and the message ends
                        // Total: 19.50. A subtotal of nil fails to parse and adds nothing.
                        if (double.TryParse(subTotal, out dRowSubTotal))
                        {
                            dSubTotal = dSubTotal + dRowSubTotal;
                        }
                    }
                    return "Done: Cart loaded. Total: "+string.Format("{0:0.00}",dSubTotal);
                }
                else
                {
                    return "Error: Cart loaded with 0 items inside.";
                }
            }
            return strReturn;
        }

        /// <summary>
        /// Loads all rows of the user table into sqRowHash; zero rows is reported as Error.
        /// </summary>
        public static string trGetUserProfile()
        {
            string strReturn = string.Empty;
            string strQuery = string.Empty;
            strQuery = "SELECT * FROM " + strSqTableUser;
            sqRowHash = g1SqLite.trNSqGetRowHash(strSqMainFile, strQuery);
            if (g1SqLite.strSqMsg.Contains("Done"))
            {
                if (sqRowHash.Rows.Count > 0)
                {
                    strReturn = "Done: Loaded " + sqRowHash.Rows.Count.ToString() + " items!";
                }
                else
                {
                    strReturn = "Error: Failed to get Info !";
                }
            }
            else
            {
                strReturn = g1SqLite.strSqMsg;
            }
            return strReturn;
        }

        /// <summary>
        /// Adds a photo-print line to cart_User. code holds the paper type, ref2 the paper size,
        /// ref3 the photo id, ref4 the customer id and ref1 the unit of measure.
        /// trEditCartItemPhoto and trDeleteCartItemPhoto find lines by these columns, so they must
        /// be stored here the same way.
        /// </summary>
        public static string trUpdateCartPhoto(string strPaperSize, string strPaperType, string strPhotoId, string strUPrice, string strQty, string strUom, string strSubTotal, string strRemark, string strCustId, string strProName)
        {
            string strReturn = string.Empty;
            strTableCart = "cart_User";
            trClearCartItem();
            dtCartItem["code"] = strPaperType;
            dtCartItem["ref2"] = strPaperSize;
            dtCartItem["ref3"] = strPhotoId;
            dtCartItem["name"] = strProName;
            dtCartItem["price"] = strUPrice;
            dtCartItem["unit"] = strQty;
            dtCartItem["ref1"] = strUom;
            dtCartItem["total"] = strSubTotal;
            dtCartItem["ref4"] = strCustId;
            dtCartItem["remark"] = strRemark;
            dtCartItem["status"] = "ok";
            strReturn = trCheckIfSalesTableExist(strTableCart);
            if (strReturn.StartsWith("Done"))
            {
                strReturn = trInsertIntoVegeSalesDb(strTableCart);
            }
            return strReturn;
        }

        /// <summary>
        /// Updates the cart_User lines that match paper type, paper size and customer id, changing
        /// photo id, quantity, subtotal, unit, remark, price and name. Every matching line gets the
        /// same values, and the status is reduced to a fixed Done or Error line.
        /// </summary>
        public static string trEditCartItemPhoto(string strPaperSize, string strPaperType, string strPhotoId, string strUPrice, string strQty, string strUom, string strSubTotal, string strRemark, string strCustId, string strProName)
        {
            string strReturn = string.Empty;
            strTableCart = "cart_User";
            string strItem = "ref3='" + trSqEscape(strPhotoId) + "',unit='" + trSqEscape(strQty) + "',total='" + trSqEscape(strSubTotal) + "',ref1='" + trSqEscape(strUom) + "',remark='" + trSqEscape(strRemark) +
                "',price='" + trSqEscape(strUPrice) + "',name='" + trSqEscape(strProName) + "'";
            string strWhere = "code='" + trSqEscape(strPaperType) + "' AND ref2='" + trSqEscape(strPaperSize) + "' AND ref4='"+trSqEscape(strCustId)+"'";
            strReturn = g1SqLite.trNSqUpdateIntoTable(strSqSalesFile, strTableCart, strItem, strWhere);
            if (strReturn.StartsWith("Done"))
            {
                strReturn = "Done: Cart item edited.";
            }
            else
            {
                strReturn = "Error: Fail to edit cart item.";
            }
            return strReturn;
        }

        /// <summary>
        /// Deletes by paper type and paper size only, so lines from every customer with that pair
        /// are removed.
        /// </summary>
        public static string trDeleteCartItemPhoto(string strProCode, string strPaperSize, string strQty)
        {
            string strWhere = "code='" + trSqEscape(strProCode) + "' AND ref2='"+trSqEscape(strPaperSize)+"'";
            return g1SqLite.trNSqDeleteFromTable(strSqSalesFile, "cart_User", strWhere);
        }

        public static string trDeleteOtherUserItemInCart(string strUserId)
        {
            // Removes every cart row whose ref4 customer id differs from the one given, so only
            // that customer's lines are kept. This includes rows added by trUpdateCart, which
            // leave ref4 empty.
            string strWhere = "ref4!='" + trSqEscape(strUserId) + "'";
            return g1SqLite.trNSqDeleteFromTable(strSqSalesFile, "cart_User", strWhere);
        }

        /// <summary>
        /// Writes the receipt text into exPrint of the cart_User rows whose code is orderInfo, the
        /// same rows trCheckForOrderInfo looks up. The status is reduced to a fixed Done or Error
        /// line.
        /// </summary>
        public static string trInsertReceiptInfoIntoCartItemPhoto(string strReceiptInfo)
        {
            string strReturn = string.Empty;
            strTableCart = "cart_User";
            string strItem = "exPrint='" + trSqEscape(strReceiptInfo) + "'";
            string strWhere = "code='orderInfo'";
            strReturn = g1SqLite.trNSqUpdateIntoTable(strSqSalesFile, strTableCart, strItem, strWhere);
            if (strReturn.StartsWith("Done"))
            {
                strReturn = "Done: Cart item edited.";
            }
            else
            {
                strReturn = "Error: Fail to edit cart item.";
            }
            return strReturn;
        }

        /// <summary>
        /// Tells whether cart_User holds any orderInfo row and leaves those rows in sqRowHash;
        /// finding none gives Error.
        /// </summary>
        public static string trCheckForOrderInfo() {
            string strReturn = string.Empty;
            string strTable = "cart_User";
            strQuery = "SELECT * FROM " + strTable+" WHERE code='orderInfo'";
            sqRowHash = g1SqLite.trNSqGetRowHash(strSqSalesFile, strQuery);
            if (g1SqLite.strSqMsg.Contains("Done"))
            {
                if (sqRowHash.Rows.Count > 0)
                {
                    strReturn = "Done: Loaded " + sqRowHash.Rows.Count.ToString() + " items!";
                }
                else
                {
                    strReturn = "Error: Failed to get Info !";
                }
            }
            else
            {
                strReturn = g1SqLite.strSqMsg;
            }
            return strReturn;
        }

        /// <summary>
        /// Formats the current local time with a .NET custom format string given by the caller.
        /// </summary>
        public static string trGetVegeCurDateTime(string strOpt)
        {
            return DateTime.Now.ToString(strOpt);
        }

        public static InteractiveAlertConfig trShowLoadingAlert(string strTitle,string strMessage)
        {
            // A processing alert has no buttons and cannot be cancelled. The caller must close it
            // with the handle from trShowInteractive.
            return new InteractiveAlertConfig()
            {
                Title = strTitle,
                Message = strMessage,
                Style = InteractiveAlertStyle.Processing,
                IsCancellable = false
            };
        }

        /// <summary>
        /// Success alert with a single OK button and IsCancellable off; pass it to
        /// trShowInteractive to display it.
        /// </summary>
        public static InteractiveAlertConfig trShowSuccessAlert(string strTitle, string strMessage)
        {
            return new InteractiveAlertConfig()
            {
                Title = strTitle,
                Message = strMessage,
                Style = InteractiveAlertStyle.Success,
                OkButton = new InteractiveActionButton(),
                IsCancellable = false
            };
        }

        /// <summary>
        /// Error alert built the same way as the success alert, with only the style changed.
        /// </summary>
        public static InteractiveAlertConfig trShowErrorAlert(string strTitle, string strMessage)
        {
            return new InteractiveAlertConfig()
            {
                Title = strTitle,
                Message = strMessage,
                Style = InteractiveAlertStyle.Error,
                OkButton = new InteractiveActionButton(),
                IsCancellable = false
            };
        }

        /// <summary>
        /// Of the four configs, this warning is the only one with both OK and Cancel buttons and
        /// IsCancellable on.
        /// </summary>
        public static InteractiveAlertConfig trShowWarningAlert(string strTitle, string strMessage)
        {
            return new InteractiveAlertConfig()
            {
                Title = strTitle,
                Message = strMessage,
                Style = InteractiveAlertStyle.Warning,
                OkButton = new InteractiveActionButton(),
                CancelButton = new InteractiveActionButton(),
                IsCancellable = true
            };
        }

        /// <summary>
        /// Displays a config built above and returns the library's handle for that alert.
        /// </summary>
        public static IDisposable trShowInteractive(InteractiveAlertConfig config)
        {
            return InteractiveAlerts.Instance.ShowAlert(config);
        }

        /// <summary>
        /// Shows a short text popup through the toast plugin; toastLength sets how long it stays.
        /// </summary>
        public static void trShowToast(string strMsg, ToastLength toastLength) { 
            CrossToastPopUp.Current.ShowToastMessage(strMsg, toastLength); 
        }
    }
}
