// Stands in for the app's remote services (mpass-api, vault-api, vault-service, password-manager-api,
// logo-service): all their paths on one server, each answer in the JSON envelope ApiCaller reads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using mPassCore.Engine.PasswordAnalyzer;
using mPassCore.Implementations;
using mPassCore.Models;
using mPassCore.Responses.Password;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VaultServer
{
    public static class Server
    {
        static string host; // scheme and host of the request being answered, for mailed links

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            var app = builder.Build();
            var logos = Path.Combine(AppContext.BaseDirectory, "logos");

            Post<UserInfo>(app, "/api/register", (u, _) =>
            {
                if (Store.Users.ContainsKey(Key(u.Email)))
                    return No("This e-mail is already registered.");
                var m = Store.Users[Key(u.Email)] = new Member { User = new User { Email = Key(u.Email), DeviceId = NewId() }, Password = u.Password, ConfirmCode = NewId() };
                SendLink(m);
                return Ok(m.User);
            }, true);
            Post<string>(app, "/api/email/send", (e, _) => Store.Users.TryGetValue(Key(e), out var m) ? SendLink(m) : No("This e-mail is not registered."), true);
            app.MapGet("/api/email/confirm", (HttpContext c, string email, string code) => Answer(c, _ =>
                Store.Users.TryGetValue(Key(email), out var m) && m.ConfirmCode == code ? Ok(m.Confirmed = true) : No("This link is not valid."), true));

            Post<UserInfo>(app, "/api/login", (u, _) =>
            {
                if (!Store.Users.TryGetValue(Key(u.Email), out var m) || m.Password != u.Password)
                    return No("Wrong e-mail or password.");
                if (!m.Confirmed)
                    return No("Please confirm your e-mail address first.", RestrictionType.EmailConfirmation);
                Store.Tokens[m.User.Token = NewId()] = m;
                return u.DeviceId != m.User.DeviceId && !m.AllowMultiple
                    ? No("This account is registered on another device.", RestrictionType.MultipleDevices, m.User) : Ok(m.User);
            }, true);

            Post<UserOTP>(app, "/api/otp/send", (o, _) =>
            {
                if (!Store.Users.TryGetValue(Key(o.Email), out var m))
                    return No("This e-mail is not registered.");
                Store.Mail(m.User.Email, $"your {o.Reason} code: {m.Codes[o.Reason + ""] = Random.Shared.Next(100000, 1000000)}");
                return Ok(true);
            }, true);
            Post<UserOTP>(app, "/api/otp/verify", (o, _) =>
            {
                var m = Check(o.Email, o.Reason, o.OTP);
                if (m == null)
                    return No("Wrong code.");
                m.DeviceChecked |= o.Reason == "reset device";
                return Ok(true);
            }, true);
            Post<UserInfo>(app, "/api/user/device/update", (_, m) =>
            {
                if (!m.DeviceChecked)
                    return No("Verify the code sent to your e-mail first.");
                m.DeviceChecked = false;
                return Ok(m.User.DeviceId = NewId());
            });
            Post<UserPassword>(app, "/api/user/password/reset", (p, _) =>
            {
                var m = Check(p.Email, "change password", p.OTP);
                if (m == null)
                    return No("Wrong code.");
                m.Password = p.NewPassword;
                return Ok(true);
            }, true);
            Post<bool>(app, "/api/user/device/multiple", (on, m) =>
                m.User.IsPremium ? Ok(m.AllowMultiple = on) : No("Several devices need a premium account.", RestrictionType.Premium));
            Post<User>(app, "/api/user/update", (u, m) =>
            {
                m.User.FirstName = u.FirstName;
                m.User.LastName = u.LastName;
                m.User.Username = u.Username;
                m.User.Country = u.Country;
                return Ok(m.User);
            });
            Post<User>(app, "/api/user/premium/update", (u, m) =>
            {
                m.User.IsPremium = u.IsPremium;
                m.User.ExpiryDate = u.ExpiryDate;
                return Ok(true);
            });
            Post<UserPurchase>(app, "/api/user/purchase/save", (p, m) => Save(m, p));
            Post<UserPurchase>(app, "/api/user/purchase/update", (p, m) => Save(m, p));
            Post<List<UserPurchase>>(app, "/api/user/purchase/updateall", (l, m) => { l.ForEach(p => Save(m, p)); return Ok(true); });

            Vault(app, "account", "/api/account", m => m.Accounts, x => x.Id, (x, id) => { x.Id = id; x.LastUpdated = DateTime.Now; }, 10);
            Vault(app, "note", "/api/note", m => m.Notes, x => x.Id, (x, id) => { x.Id = id; x.LastUpdated = DateTime.Now; }, 10);
            Vault(app, "category", "/api/categories", m => m.Categories, x => x.Id, (x, id) => x.Id = id, int.MaxValue);

            Get(app, "/api/user/stats", m =>
            {
                var all = m.Accounts;
                var compromised = all.Where(x => Store.Breached.Contains(x.Password)).ToList();
                var weak = all.Where(x => PasswordCheck.GetPasswordStrength(x.Password) < PasswordStrength.Medium).ToList();
                var reused = all.Where(x => all.Count(o => o.Password == x.Password) > 1).ToList();
                var safe = all.Except(compromised).Except(weak).Except(reused).ToList();
                return Ok(new DashboardStats
                {
                    allAccounts = all.Count, allNotes = m.Notes.Count, safeAccounts = safe, weakAccounts = weak,
                    compromisedAccounts = compromised, vulnerableAccounts = reused, reusedPasswordCount = reused.Count,
                    safetyScore = all.Count == 0 ? 0 : 100.0 * safe.Count / all.Count
                });
            });
            Post<string>(app, "/api/password/check", (p, _) =>
                Ok((int)(Store.Breached.Contains(p) ? PasswordVulnerability.VeryWeak : PasswordVulnerability.Strong)));

            Post<string>(app, "/api/logos", (term, _) => Ok(Directory.GetFiles(logos, "*.png")
                .Where(f => Path.GetFileNameWithoutExtension(f).Contains(term, StringComparison.OrdinalIgnoreCase))
                .Select(f => new { URL = Path.GetFileName(f) })), true);
            app.MapGet("/logos/{name}", (string name) =>
                File.Exists(Path.Combine(logos, name)) ? Results.File(Path.Combine(logos, name), "image/png") : Results.NotFound());
            return app;
        }

        // The user's list, and new (free vaults hold up to freeLimit), update and delete by Id.
        static void Vault<T>(WebApplication app, string name, string list, Func<Member, List<T>> items, Func<T, string> id, Action<T, string> stamp, int freeLimit)
        {
            Get(app, list, m => Ok(items(m)));
            Post<T>(app, $"/api/{name}/new", (x, m) =>
            {
                if (!m.User.IsPremium && items(m).Count >= freeLimit)
                    return No($"A free vault holds {freeLimit} items of a kind. Go premium for an unlimited vault.", RestrictionType.Premium);
                stamp(x, NewId());
                items(m).Add(x);
                return Ok(x);
            });
            Post<T>(app, $"/api/{name}/update", (x, m) =>
            {
                var i = items(m).FindIndex(o => id(o) == id(x));
                if (i < 0)
                    return No("This item is not in your vault.");
                stamp(x, id(x));
                items(m)[i] = x;
                return Ok(x);
            });
            Post<T>(app, $"/api/{name}/delete", (x, m) =>
                items(m).RemoveAll(o => id(o) == id(x)) > 0 ? Ok(true) : No("This item is not in your vault."));
        }

        static void Post<T>(WebApplication app, string path, Func<T, Member, ApiResponse> f, bool open = false) =>
            app.MapPost(path, async (HttpContext c) =>
            {
                var body = JsonConvert.DeserializeObject<T>(await new StreamReader(c.Request.Body).ReadToEndAsync());
                return Answer(c, m => f(body, m), open);
            });

        static void Get(WebApplication app, string path, Func<Member, ApiResponse> f) =>
            app.MapGet(path, (HttpContext c) => Answer(c, f, false));

        // One call at a time on the store; calls that are not open need the bearer token of a sign-in.
        static IResult Answer(HttpContext c, Func<Member, ApiResponse> f, bool open)
        {
            lock (Store.Users)
            {
                host = $"{c.Request.Scheme}://{c.Request.Host}";
                Store.Tokens.TryGetValue(c.Request.Headers.Authorization.ToString().Replace("Bearer ", ""), out var m);
                var answer = m == null && !open ? No("Please sign in again.") : f(m);
                return Results.Content(JsonConvert.SerializeObject(answer), "application/json");
            }
        }

        static ApiResponse Ok(object response) => new ApiResponse { Successful = true, Response = JToken.FromObject(response) };

        static ApiResponse No(string error, RestrictionType restriction = RestrictionType.None, object response = null) =>
            new ApiResponse { ErrorMessage = error, Restriction = restriction, Response = response == null ? null : JToken.FromObject(response) };

        static ApiResponse SendLink(Member m)
        {
            Store.Mail(m.User.Email, $"confirm your e-mail: {host}/api/email/confirm?email={Uri.EscapeDataString(m.User.Email)}&code={m.ConfirmCode}");
            return Ok(true);
        }

        static Member Check(string email, string reason, int code) =>
            Store.Users.TryGetValue(Key(email), out var m) && m.Codes.TryGetValue(reason + "", out var c) && c == code && m.Codes.Remove(reason + "") ? m : null;

        static ApiResponse Save(Member m, UserPurchase p)
        {
            m.Purchases.RemoveAll(o => o.Id == p.Id);
            m.Purchases.Add(p);
            return Ok(true);
        }

        static string Key(string email) => (email ?? "").Trim().ToLowerInvariant();

        static string NewId() => Guid.NewGuid().ToString("N");
    }
}
