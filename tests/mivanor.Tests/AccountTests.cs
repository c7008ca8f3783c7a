/*
 * These xUnit tests drive the app's account screens through the Host and check the effects on the
 * Server; both come from AppTest, along with Login. They cover login, automatic login from the
 * stored property and secure storage, logout, password reset, sign-up, profile editing and
 * password change. Each test checks which page is on top, which alerts or messages appear, and how
 * many requests of a kind the server received. Tests that change an account first create their own
 * account with NewAccount, so the seeded account 12345 stays as the other tests expect.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using mivanor.Pages;
using mivanor.Pages.Nav;
using Xunit;
using R = mivanor.AppResources.AppResources;

namespace mivanor.Tests
{
    public class AccountTests : AppTest
    {
        /// <summary>
        /// Added to the time-based tag in the sign-up test, so two sign-ups within the same clock
        /// tick still get different IC numbers and emails.
        /// </summary>
        static int serial;

        /// <summary>A new account on the server, so a test that changes one needs no other test's data.</summary>
        static G1Server.Account NewAccount(string password = "oldpass1")
        {
            // The new id is one above the largest numeric id, and ids that do not parse count as
            // 0; for example, ids 12345 and 12346 give 12347. Max throws if Accounts is empty.
            int id = Server.Accounts.Max(a => int.TryParse(a.id, out int n) ? n : 0) + 1;
            // The IC number and the email both contain the id, so every new account has its own
            // values.
            var a = new G1Server.Account
            {
                id = id.ToString(), password = password, ic = "8801010" + id, nameFirst = "Cara", nameLast = "Ong",
                hp1 = "0171234567", email = "cara" + id + "@mail.example", addLine1 = "3 Test Lane", addLine2 = "",
                addPostCode = "30000", addCity = "Old Town", addState = "Perak", addCountry = "Malaysia"
            };
            // The account is added straight into the server's list; the app sends no request for
            // it.
            Server.Accounts.Add(a);
            return a;
        }

        string Field(string name) => Host.Find<Xamarin.Forms.Entry>(name).Text;
        string Message(string label = "trMsgLB") => Host.Find<Xamarin.Forms.Label>(label).Text;
        /// <summary>
        /// Joins every open alert as "Title: Message" with " / " between them, so Assert.Contains
        /// matches text in any open alert.
        /// </summary>
        string AlertText() => string.Join(" / ", Host.Alerts.Select(a => a.Title + ": " + a.Message));

        /// <summary>
        /// Needs a logged-in user with the main page on top, because the path starts at the menu
        /// button.
        /// </summary>
        void OpenProfile()
        {
            Host.Tap("menu");
            Host.Tap("trUserControlLB");
            Host.Tap("trSettingLB");
            Host.Tap(R.UserProfile);
            Assert.IsType<ProfilePage>(Host.TopPage);
        }

        /// <summary>The user leaves the app (it sleeps and saves its properties) and opens it again.</summary>
        void Relaunch()
        {
            Host.Sleep();
            Host.Start();
        }

        [Fact]
        public void LoginFillsDatabasePhotosCategoriesAndOpensMainPage()
        {
            // The local database must answer "OK" before the cart table is created and two cart
            // lines are seeded, one for C12345 and one for C12346.
            Assert.StartsWith("OK", braviNexClass.trInitSqOkop());
            braviNexClass.trCheckIfSalesTableExist("cart_User");
            braviNexClass.trUpdateCartPhoto("4R", "P4RGL", "PH001=1", "1.50", "1", "pcs", "1.50", "", "C12345", "Glossy");
            braviNexClass.trUpdateCartPhoto("5R", "P5RGL", "PH101=1", "2.00", "1", "pcs", "2.00", "", "C12346", "Glossy");

            // Login with no arguments uses account 12345 and password secret1, as the verify
            // checks below expect.
            string screen = Login();
            Assert.IsType<MainPageDetail>(Host.TopPage);
            Assert.Contains("[menu]", screen);
            var verify = Server.RequestsFor("custVerify").Last();
            Assert.Equal("C12345", verify["uId"]);
            Assert.Equal("secret1", verify["uPass"]);

            // The photo ids loaded on the device must match the account's photos on the server in
            // the same order.
            Assert.Equal(Server.FindAccount("12345").photos.Select(p => p.id), vellaNixCore.vellaNixCore.dicPhoto.Keys);
            // Categories are compared after sorting, so only the set of distinct categories
            // matters.
            Assert.Equal(Server.Products.Select(p => p.category).Distinct().OrderBy(c => c), vellaNixCore.vellaNixCore.SplashCategoryL.OrderBy(c => c));
            Assert.StartsWith("Done", braviNexClass.trGetProductInfo(""));
            Assert.Equal(Server.Products.Select(p => p.code).OrderBy(c => c),
                braviNexClass.sqRowHash.Rows.Cast<System.Data.DataRow>().Select(r => r["code"].ToString()).OrderBy(c => c));

            // Of the two seeded cart lines, only the one for the logged-in user C12345 is expected
            // to remain.
            braviNexClass.trGetDataFromSalesDb("cart_User", "1=1");
            Assert.Equal(new[] { "C12345" }, braviNexClass.sqRowHash.Rows.Cast<System.Data.DataRow>().Select(r => r["ref4"].ToString()));
            Assert.Empty(Host.Crashes);
        }

        [Fact]
        public void LoginErrorsShowUnderTheForm()
        {
            // Only the wrong-password login reaches the server. The bad id and the empty password
            // are rejected on the device, so the count ends at before + 1.
            int before = Server.RequestCount("custVerify");
            Login("12345", "wrong-password");
            Assert.IsType<LoginPage>(Host.TopPage);
            Assert.Equal("Error: Invalid user ID or password.", Message());
            Assert.Equal(before + 1, Server.RequestCount("custVerify"));

            Login("1234", "secret1");
            Assert.Equal(R.InvalidAgentID, Message());
            Login("12345", "");
            Assert.Equal(R.InvalidPassword, Message());
            Assert.IsType<LoginPage>(Host.TopPage);
            Assert.Equal(before + 1, Server.RequestCount("custVerify"));
        }

        [Fact]
        public void NewAppLogsInByItselfWithStoredIdAndSecurePassword()
        {
            Login();
            // The property holds the id with its "C" prefix followed by "-;-". The password is
            // kept apart in SecureStorage under the same key.
            Assert.Equal("C12345-;-", Host.App.Properties["IsLoginOrNot"]);
            Assert.Equal("secret1", Xamarin.Essentials.SecureStorage.GetAsync("IsLoginOrNot").Result);

            Relaunch();
            int before = Server.RequestCount("custVerify");
            // Showing the login page after a relaunch logs in without typing and sends exactly one
            // custVerify.
            Host.Show(new LoginPage());
            Assert.IsType<MainPageDetail>(Host.TopPage);
            Assert.Equal(before + 1, Server.RequestCount("custVerify"));
            var verify = Server.RequestsFor("custVerify").Last();
            Assert.Equal("C12345", verify["uId"]);
            Assert.Equal("secret1", verify["uPass"]);
            // The menu reads the stored login too: the password stays for later requests.
            Host.Tap("menu");
            // Opening the menu must leave the stored password in strUserPass.
            Assert.Equal("secret1", vellaNixCore.vellaNixCore.strUserPass);

            // The stored password stops working: the login typed by hand replaces it.
            var account = NewAccount("oldpass1");
            // The stored login is pointed at a new account with a wrong stored password, so the
            // automatic login fails and the login page stays.
            Host.App.Properties["IsLoginOrNot"] = "C" + account.id + "-;-";
            Xamarin.Essentials.SecureStorage.SetAsync("IsLoginOrNot", "stale99").Wait();
            Relaunch();
            Host.Show(new LoginPage());
            Assert.IsType<LoginPage>(Host.TopPage);
            // Only the password is typed, so the user id field must already hold the stored id.
            // The relaunch after that logs in by itself, which shows the typed password replaced
            // the stale one.
            Host.Type("trPassET", "oldpass1");
            Host.Tap("trLoginBtn");
            Assert.IsType<MainPageDetail>(Host.TopPage);
            Relaunch();
            Host.Show(new LoginPage());
            Assert.IsType<MainPageDetail>(Host.TopPage);
        }

        [Fact]
        public void LogoutFromMenuAndFromProfileClearsTheStoredLogin()
        {
            // The same checks run for both logout paths. The second pass logs in again after the
            // first pass has logged out.
            foreach (bool fromProfile in new[] { false, true })
            {
                Login();
                if (fromProfile)
                {
                    OpenProfile();
                    Host.Tap("trLogoutBut");
                }
                else
                {
                    Host.Tap("menu");
                    Host.Tap("trLogoutBtn");
                }
                Assert.Contains(R.ConfirmLogout, AlertText());
                Host.Answer("Yes");
                Assert.IsType<LoginPage>(Host.TopPage);
                Assert.Equal("", Field("trUserET"));
                // After logout the stored login property is gone, so the relaunch below sends no
                // custVerify.
                Assert.False(Host.App.Properties.ContainsKey("IsLoginOrNot"));

                Relaunch();
                int before = Server.RequestCount("custVerify");
                Host.Show(new LoginPage());
                Assert.IsType<LoginPage>(Host.TopPage);
                Assert.Equal(before, Server.RequestCount("custVerify"));
            }
        }

        [Fact]
        public void ForgotPasswordSendsResetRequestForRegisteredEmail()
        {
            Host.Show(new LoginPage());
            Host.Tap("trForgotPassLB");
            Assert.IsType<ResetPassword>(Host.TopPage);
            var account = NewAccount();
            int before = Server.ResetRequests.Count;
            Host.Type("trEmailET", account.email);
            Host.Tap("trSubmitBtn");
            Assert.Contains(R.RequestSubmit, AlertText());
            Assert.Equal(before + 1, Server.ResetRequests.Count);
            // The server finds the account by its email and records that account's id on the reset
            // request.
            Assert.Equal(account.id, Server.ResetRequests.Last().UserId);
        }

        [Fact]
        public void ResetPasswordRejectsUnknownAndEmptyEmail()
        {
            Host.Show(new ResetPassword());
            // An empty email is refused on the device with no custReqResetPass sent. An unknown
            // email reaches the server, which answers with an error and stores no reset request.
            int sent = Server.RequestCount("custReqResetPass"), before = Server.ResetRequests.Count;
            Host.Tap("trSubmitBtn");
            Assert.Contains(R.PleaseInputValid + " " + R.Email, AlertText());
            Assert.Equal(sent, Server.RequestCount("custReqResetPass"));
            // The alert is closed before the next submit, so AlertText then shows only the new
            // alert.
            Host.Answer("OK");

            Host.Type("trEmailET", "nobody@mail.example");
            Host.Tap("trSubmitBtn");
            Assert.Contains("Error: No account with the email nobody@mail.example", AlertText());
            Assert.Equal(before, Server.ResetRequests.Count);
        }

        [Fact]
        public void SignUpGivesIdAndPasswordThatLogIn()
        {
            // Drops the first 8 digits of the clock ticks, keeps the fast-changing rest, and
            // appends the incremented serial.
            string tag = DateTime.Now.Ticks.ToString().Substring(8) + ++serial;
            Host.Show(new trSignUpPage());
            Host.Type("trFirstNameET", "Dan");
            Host.Type("trLastNameET", "Lim");
            Host.Type("trICET", "77" + tag);
            Host.Type("trPhoneET", "0161234567");
            Host.Type("trEmailET", "dan" + tag + "@mail.example");
            Host.Tap("trSignUpBut");
            // Takes the new user id and password from the alert text; the id is then looked up on
            // the server and used to log in.
            var reply = Regex.Match(AlertText(), @"user ID is (\w+) and your password is (\w+)");
            Assert.True(reply.Success, AlertText());
            Assert.Equal("dan" + tag + "@mail.example", Server.FindAccount(reply.Groups[1].Value).email);
            Host.Answer("OK");

            Login(reply.Groups[1].Value, reply.Groups[2].Value);
            Assert.IsType<MainPageDetail>(Host.TopPage);
        }

        [Fact]
        public void ProfileShowsServerValuesAndSavesThem()
        {
            var account = NewAccount();
            Login(account.id, account.password);
            OpenProfile();
            // The page title shows the id with the "C" prefix.
            Assert.Equal("Profile - C" + account.id, Host.TopPage.Title);
            // Six fields are compared in order against the values NewAccount set.
            Assert.Equal(new[] { "Cara", "Ong", "0171234567", "cara" + account.id + "@mail.example", "Old Town", "Perak" },
                new[] { "trFirstNameET", "trLastNameET", "trPhoneET", "trEmailET", "trCityET", "trStateET" }.Select(Field));

            Host.Type("trFirstNameET", "Carla");
            Host.Type("trCityET", "New Town");
            Host.Tap("trSaveBut");
            Assert.Contains(R.SaveSuccess, AlertText());
            // The save changes the server's account object in place.
            Assert.Equal("Carla", account.nameFirst);
            Assert.Equal("New Town", account.addCity);
            Host.Answer("OK");

            // Reopening the profile must show the saved values, and the untouched last name keeps
            // its old value.
            OpenProfile();
            Assert.Equal("Carla", Field("trFirstNameET"));
            Assert.Equal("New Town", Field("trCityET"));
            Assert.Equal("Ong", Field("trLastNameET"));
        }

        [Fact]
        public void ProfileWithoutLastNameIsNotSent()
        {
            var account = NewAccount();
            Login(account.id, account.password);
            OpenProfile();
            int before = Server.RequestCount("custUpdateAgentProfile");
            // An empty last name stops the save on the device. No request is sent and the server
            // keeps "Ong".
            Host.Type("trLastNameET", "");
            Host.Tap("trSaveBut");
            Assert.Contains(R.PleaseInputValid + " " + R.LastName, AlertText());
            Assert.Equal(before, Server.RequestCount("custUpdateAgentProfile"));
            Assert.Equal("Ong", account.nameLast);
        }

        /// <summary>
        /// Logs in as the given account, then opens the change-password page from its profile.
        /// </summary>
        void OpenChangePassword(G1Server.Account account)
        {
            Login(account.id, account.password);
            OpenProfile();
            Host.Tap("trChangePassLB");
            Assert.IsType<ChangePasswordPage>(Host.TopPage);
        }

        /// <summary>
        /// The new password goes into both the new and the confirm fields before saving.
        /// </summary>
        void TypePasswords(string current, string next)
        {
            Host.Type("trCurPasswordET", current);
            Host.Type("trPasswordET", next);
            Host.Type("trConfirmPasswordET", next);
            Host.Tap("trSavePassBut");
        }

        [Fact]
        public void ChangedPasswordLogsInAndOldOneFails()
        {
            var account = NewAccount("oldpass1");
            OpenChangePassword(account);
            TypePasswords("oldpass1", "newpass2");
            Assert.Contains(R.PasswordUpdated, AlertText());
            // The server account, the stored login property and SecureStorage must all hold the
            // new password after the change.
            Assert.Equal("newpass2", account.password);
            Assert.Equal("C" + account.id + "-;-", Host.App.Properties["IsLoginOrNot"]);
            Assert.Equal("newpass2", Xamarin.Essentials.SecureStorage.GetAsync("IsLoginOrNot").Result);
            Host.Answer("OK");

            // After logging out, a hand-typed login with the old password gets a server error,
            // while the new password opens the main page.
            Host.Tap("menu");
            Host.Tap("trLogoutBtn");
            Host.Answer("Yes");
            Host.Type("trUserET", account.id);
            Host.Type("trPassET", "oldpass1");
            Host.Tap("trLoginBtn");
            Assert.StartsWith("Error:", Message());
            Host.Type("trPassET", "newpass2");
            Host.Tap("trLoginBtn");
            Assert.IsType<MainPageDetail>(Host.TopPage);
        }

        [Fact]
        public void WrongCurrentOrShortNewPasswordIsNotSent()
        {
            var account = NewAccount("oldpass1");
            OpenChangePassword(account);
            int before = Server.RequestCount("custChangePassword");
            // A wrong current password is caught on the device: no request is sent and the
            // current-password field is cleared.
            TypePasswords("wrongpass", "newpass2");
            Assert.Contains(R.InvalidCurrentPassword, AlertText());
            Assert.Equal("", Field("trCurPasswordET"));
            Host.Answer("OK");

            // The three-character new password is refused too. The request count and the server
            // password stay unchanged.
            TypePasswords("oldpass1", "abc");
            Assert.Contains(R.ValidPassword, AlertText());
            Assert.Equal(before, Server.RequestCount("custChangePassword"));
            Assert.Equal("oldpass1", account.password);
        }
    }
}
