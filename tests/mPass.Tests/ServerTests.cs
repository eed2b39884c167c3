using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using mPassCore.Implementations;
using mPassCore.Models;
using mPassCore.Responses.Password;
using VaultServer;
using Xunit;

namespace mPass.Tests
{
    // The VaultServer's rules, called through mPassCore's ApiCaller.
    public class ServerTests
    {
        const string Pw = "Secret#Pass2024";

        static readonly Lazy<Task<string>> Url = new Lazy<Task<string>>(async () =>
        {
            var app = Server.Create(new[] { "--urls", "http://127.0.0.1:0" });
            await app.StartAsync();
            return app.Urls.First();
        });

        static async Task<ApiResponse> Post<T>(string path, T body, string token = null) => await ApiCaller.Post(await Url.Value + path, body, token);

        static async Task<ApiResponse> Get(string path, string token) => await ApiCaller.Get(await Url.Value + path, token);

        // The last word of the last mail to that address: a link or a code.
        static string Mail(string email) => Store.Mails.Last(m => m.To == email).Text.Split(' ').Last();

        static Task<ApiResponse> Login(string email, string deviceId, string password = Pw) =>
            Post("/api/login", new UserInfo { Email = email, Password = password, DeviceId = deviceId });

        static async Task<(string Email, string DeviceId)> SignUp(bool confirm = true)
        {
            var email = Guid.NewGuid().ToString("N") + "@mail.example";
            var user = (await Post("/api/register", new UserInfo { Email = email, Password = Pw })).Response.ToObject<User>();
            if (confirm)
                Assert.True((await ApiCaller.Get(Mail(email))).Successful);
            return (email, user.DeviceId);
        }

        static async Task<string> SignIn()
        {
            var (email, device) = await SignUp();
            return (await Login(email, device)).Response.ToObject<User>().Token;
        }

        [Fact]
        public async Task SignInAnswers()
        {
            var (fresh, _) = await SignUp(false);
            Assert.Equal(RestrictionType.EmailConfirmation, (await Login(fresh, null)).Restriction);
            Assert.False((await Post("/api/register", new UserInfo { Email = fresh, Password = Pw })).Successful);

            var (email, device) = await SignUp();
            var wrong = await Login(email, device, "wrong");
            Assert.False(wrong.Successful);
            Assert.Equal(RestrictionType.None, wrong.Restriction);

            var other = await Login(email, "another phone");
            Assert.Equal(RestrictionType.MultipleDevices, other.Restriction);
            var token = other.Response.ToObject<User>().Token;
            Assert.Equal(RestrictionType.Premium, (await Post("/api/user/device/multiple", true, token)).Restriction);

            var ok = await Login(email, device);
            Assert.True(ok.Successful);
            Assert.Equal(email, ok.Response.ToObject<User>().Email);

            await Post("/api/user/premium/update", new User { IsPremium = true }, token);
            Assert.True((await Post("/api/user/device/multiple", true, token)).Successful);
            Assert.True((await Login(email, "another phone")).Successful);
        }

        [Fact]
        public async Task CodesCheckValueAndReason()
        {
            var (email, _) = await SignUp();
            var token = (await Login(email, "new phone")).Response.ToObject<User>().Token;
            Assert.False((await Post("/api/user/device/update", new UserInfo(), token)).Successful);

            await Post("/api/otp/send", new UserOTP { Email = email, Reason = "change password" });
            var passwordCode = int.Parse(Mail(email));
            Assert.False((await Post("/api/otp/verify", new UserOTP { Email = email, OTP = passwordCode, Reason = "reset device" })).Successful);

            await Post("/api/otp/send", new UserOTP { Email = email, Reason = "reset device" });
            var code = int.Parse(Mail(email));
            Assert.False((await Post("/api/otp/verify", new UserOTP { Email = email, OTP = code % 999999 + 1, Reason = "reset device" })).Successful);
            Assert.True((await Post("/api/otp/verify", new UserOTP { Email = email, OTP = code, Reason = "reset device" })).Successful);
            var device = (await Post("/api/user/device/update", new UserInfo(), token)).Response.ToString();

            Assert.True((await Post("/api/user/password/reset", new UserPassword { Email = email, NewPassword = "N3w#Password", OTP = passwordCode })).Successful);
            Assert.True((await Login(email, device, "N3w#Password")).Successful);
        }

        [Fact]
        public async Task FreeVaultHoldsTenAccountsAndTenNotes()
        {
            var token = await SignIn();
            for (var i = 0; i < 10; i++)
            {
                Assert.True((await Post("/api/account/new", new Account { AccountName = "a" + i }, token)).Successful);
                Assert.True((await Post("/api/note/new", new Note { NoteName = "n" + i }, token)).Successful);
            }
            Assert.Equal(RestrictionType.Premium, (await Post("/api/account/new", new Account(), token)).Restriction);
            Assert.Equal(RestrictionType.Premium, (await Post("/api/note/new", new Note(), token)).Restriction);

            await Post("/api/user/premium/update", new User { IsPremium = true }, token);
            Assert.True((await Post("/api/account/new", new Account(), token)).Successful);
            Assert.Equal(11, (await Get("/api/account", token)).Response.Count());
        }

        [Fact]
        public async Task StatsOfOwnAccounts()
        {
            var token = await SignIn();
            var empty = (await Get("/api/user/stats", token)).Response.ToObject<DashboardStats>();
            Assert.Equal(0, empty.safetyScore);
            Assert.Empty(empty.safeAccounts);

            foreach (var password in new[] { "password", "abc", "Tr0ub4dor&3xyz!", "S4me#Passw0rd!", "S4me#Passw0rd!" })
                await Post("/api/account/new", new Account { Password = password }, token);
            var stats = (await Get("/api/user/stats", token)).Response.ToObject<DashboardStats>();
            Assert.Equal(5, stats.allAccounts);
            Assert.Equal(new[] { "password" }, stats.compromisedAccounts.Select(a => a.Password));
            Assert.Equal(new[] { "password", "abc" }, stats.weakAccounts.Select(a => a.Password));
            Assert.Equal(2, stats.vulnerableAccounts.Count);
            Assert.Equal(2, stats.reusedPasswordCount);
            Assert.Equal(new[] { "Tr0ub4dor&3xyz!" }, stats.safeAccounts.Select(a => a.Password));
            Assert.Equal(20, stats.safetyScore);
        }

        [Fact]
        public async Task PasswordCheckVerdicts()
        {
            var token = await SignIn();
            Assert.Equal(PasswordVulnerability.VeryWeak, (PasswordVulnerability)int.Parse((await Post("/api/password/check", "qwerty", token)).Response.ToString()));
            Assert.Equal(PasswordVulnerability.Strong, (PasswordVulnerability)int.Parse((await Post("/api/password/check", "Tr0ub4dor&3xyz!", token)).Response.ToString()));
        }

        [Fact]
        public async Task LogoSearchMatchesNames()
        {
            Assert.Equal("google.png", (await Post("/api/logos", "GOO")).Response.Single()["URL"].ToString());
            Assert.Empty((await Post("/api/logos", "nothing")).Response);
            var png = await new HttpClient().GetByteArrayAsync(await Url.Value + "/logos/google.png");
            Assert.Equal(0x89, png[0]);
        }
    }
}
