// Stands in for the app's servers: the loyalty backend's routes, its token service
// (connect/token, called by the app's IdentityService), the mail it sends (console and outbox file) and
// the two Azure recognition services the app calls (Document Intelligence prebuilt-businessCard and
// Vision Read, see Recognition.cs). Listens on http://127.0.0.1:5080 unless --urls says otherwise.
//
// Sign-in design: the app asks for a token BEFORE route 1 (with the typed identifier and PIN hash, or with
// empty credentials, in which case it uses the client credentials grant), and a failed token request would
// end the sign-in in a NullReferenceException instead of the 401/404/403/426/408 dialogs. So the password
// grant answers any request of a known client: the token carries the member only when identifier and PIN
// hash sign in (the same check as route 1), otherwise it is a client-level token. Route 1 then does the
// member check itself, answers 401/404/403/426/408, and on success binds the presented token to the member.
// Member routes need a token that carries a member (401 otherwise); sign-out revokes the presented token.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using GaltaDor.Api;

ApiServer.Build(args).Run();

namespace GaltaDor.Api
{
    public static class ApiServer
    {
        #region Build

        /// <summary>
        /// Builds a server with its own fresh state. Options (command line or environment): --urls
        /// (default http://127.0.0.1:5080), --Seed (default seed.json beside the program), --Outbox or
        /// GALTADOR_OUTBOX (default ./outbox.txt).
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);

            var seedPath = builder.Configuration["Seed"] ?? Path.Combine(AppContext.BaseDirectory, "seed.json");
            var outboxPath = builder.Configuration["Outbox"] ?? Environment.GetEnvironmentVariable("GALTADOR_OUTBOX") ?? Path.Combine(Directory.GetCurrentDirectory(), "outbox.txt");
            builder.Services.AddSingleton(new Store(seedPath, outboxPath));
            builder.Services.AddSingleton<Recognition>();

            var app = builder.Build();
            MapTokenEndpoint(app);
            MapPublicRoutes(app);
            var api = app.MapGroup("").AddEndpointFilter(RequireToken);
            MapSessionRoutes(api);
            MapMemberRoutes(api);
            MapNotificationRoutes(api);
            MapDataRoutes(api);
            Recognition.Map(app);
            return app;
        }

        #endregion

        #region Helpers

        static Token CallerToken(HttpContext c) => (Token)c.Items["token"];
        static Account Me(HttpContext c) => CallerToken(c).Account;
        static string BaseUrl(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/";

        /// <summary>Every route but the token endpoint, countries, cities and media needs a valid bearer token.</summary>
        static async ValueTask<object> RequireToken(EndpointFilterInvocationContext context, EndpointFilterDelegate next)
        {
            var http = context.HttpContext;
            var store = http.RequestServices.GetRequiredService<Store>();
            var header = http.Request.Headers.Authorization.ToString();
            Token token;
            lock (store.Gate)
                token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.FindToken(header[7..].Trim()) : null;
            // This 401 carries no WWW-Authenticate: Bearer header. Under OAuth 2.0 bearer-token
            // usage, a protected resource must send that header when it rejects a request.
            if (token == null)
                return Results.Unauthorized();
            http.Items["token"] = token;
            return await next(context);
        }

        static async Task<JsonObject> ReadObject(HttpRequest request) =>
            JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true })?.AsObject();

        static async Task<JsonArray> ReadArray(HttpRequest request) =>
            JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync(), new JsonNodeOptions { PropertyNameCaseInsensitive = true })?.AsArray();

        #endregion

        #region Token endpoint

        static void MapTokenEndpoint(WebApplication app)
        {
            app.MapPost("connect/token", async (HttpContext c, Store store) =>
            {
                var form = await c.Request.ReadFormAsync();
                string clientId = form["client_id"], clientSecret = form["client_secret"];
                var auth = c.Request.Headers.Authorization.ToString();
                if (auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..].Trim())).Split(':', 2);
                    clientId = WebUtility.UrlDecode(pair[0]);
                    clientSecret = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : "";
                }

                lock (store.Gate)
                {
                    // When the client authenticated with a Basic header, OAuth 2.0 requires the
                    // 401 invalid_client answer to carry a WWW-Authenticate header; this one does
                    // not.
                    if (clientId == null || !store.Clients.TryGetValue(clientId, out var secret) || secret != clientSecret)
                        return Results.Json(new { error = "invalid_client" }, statusCode: 401);

                    Token token;
                    switch ((string)form["grant_type"])
                    {
                        case "client_credentials":
                            token = store.IssueToken(clientId, null, false);
                            break;
                        case "password":
                            string username = form["username"], password = form["password"];
                            if (username == store.GuestIdentifier && password == store.GuestPinHash)
                                token = store.IssueToken(clientId, null, true);
                            else
                            {
                                // Wrong identifier or PIN hash still yields a token without a
                                // member here. An OAuth 2.0 password grant answers such
                                // credentials with invalid_grant and status 400.
                                var (status, account) = store.CheckSignIn(username, password);
                                token = store.IssueToken(clientId, status == 200 ? account : null, false);
                            }
                            break;
                        case "refresh_token":
                            var old = store.Tokens.Values.FirstOrDefault(t => t.RefreshToken == form["refresh_token"] && !t.Revoked && t.ClientId == clientId);
                            if (old == null)
                                return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
                            old.Revoked = true;
                            token = store.IssueToken(clientId, old.Account, old.Guest);
                            break;
                        default:
                            return Results.Json(new { error = "unsupported_grant_type" }, statusCode: 400);
                    }
                    // No Cache-Control: no-store header is added to this token response, although
                    // OAuth 2.0 requires one on token responses.
                    return Results.Json(new Dictionary<string, object>
                    {
                        ["access_token"] = token.Value,
                        ["token_type"] = "Bearer",
                        ["expires_in"] = (int)store.TokenLifetime.TotalSeconds,
                        ["refresh_token"] = token.RefreshToken,
                    });
                }
            }).DisableAntiforgery();
        }

        #endregion

        #region Routes without a token (countries, cities, stored media files)

        static void MapPublicRoutes(WebApplication app)
        {
            app.MapGet("api/Country", (Store store) => { lock (store.Gate) return Results.Ok(store.Countries.ToList()); });

            app.MapGet("api/CityLocation/{countryID:int}", (int countryID, Store store) =>
            {
                lock (store.Gate)
                    return Results.Ok(store.Countries.FirstOrDefault(c => c.CountryID == countryID)?.Cities.ToList() ?? new List<City>());
            });

            // The card images of uploaded contacts, which the app shows through their MediaFileUrl_ fields.
            app.MapGet("media/{guid:guid}", (Guid guid, Store store) =>
            {
                lock (store.Gate)
                {
                    if (!store.MediaFiles.TryGetValue(guid, out var file)) return Results.NotFound();
                    var type = file.Extension.TrimStart('.').ToLowerInvariant() switch { "png" => "image/png", "gif" => "image/gif", "webp" => "image/webp", _ => "image/jpeg" };
                    return Results.File(file.Bytes, type);
                }
            });
        }

        #endregion

        #region Sessions (routes 1-3)

        static void MapSessionRoutes(RouteGroupBuilder api)
        {
            // Route 1: sign-in.
            api.MapPost("api/LoyaltyMemberSession", (HttpContext c, Session body, Store store) =>
            {
                lock (store.Gate)
                {
                    var (status, account) = store.CheckSignIn(body.Identifier, body.Password);
                    if (status != 200)
                        return Results.StatusCode(status);

                    var token = CallerToken(c);
                    token.Account = account;
                    token.Guest = false;
                    var session = new Session
                    {
                        LoyaltyMemberSessionGUID = body.LoyaltyMemberSessionGUID is Guid g && g != Guid.Empty ? g : Guid.NewGuid(),
                        LoyaltyMemberID = account.Member.LoyaltyMemberID,
                        Identifier = body.Identifier.Trim(),
                        LoginDate = DateTimeOffset.Now,
                        StatusID = Store.SessionActive,
                        SystemApplicationID = body.SystemApplicationID,
                        SystemLoginTypeID = body.SystemLoginTypeID,
                        LoyaltyMember = account.Member,
                        Token = token.Value,
                    };
                    store.Sessions[session.LoyaltyMemberSessionGUID.Value] = session;
                    Console.WriteLine($"Sign-in: {account.Member.Email} (session {session.LoyaltyMemberSessionGUID})");
                    return Results.Ok(session);
                }
            });

            // Route 2: sign-out. A status other than active closes the session and takes the member off the presented
            // token (and the sign-in's): member routes answer 401 to it, while it still passes as the app's client token,
            // with which the app removes its device installation right after (SettingsService.Logout).
            api.MapPut("api/LoyaltyMemberSession", (HttpContext c, Session body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    if (body.LoyaltyMemberSessionGUID is not Guid g || !store.Sessions.TryGetValue(g, out var session) || session.LoyaltyMemberID != me.Member.LoyaltyMemberID)
                        return Results.NotFound();
                    if (body.StatusID != Store.SessionActive && session.LogoutDate == null)
                    {
                        session.StatusID = body.StatusID;
                        session.LogoutDate = DateTimeOffset.Now;
                        CallerToken(c).Account = null;
                        if (store.Tokens.TryGetValue(session.Token, out var loginToken)) loginToken.Account = null;
                        Console.WriteLine($"Sign-out: {me.Member.Email} (session {g})");
                    }
                    return Results.Ok(session);
                }
            });

            // Route 3: sign-up. A new member is approved, gets a temporary PIN by mail and must change it.
            api.MapPost("api/LoyaltyMemberSession/SignUp", (Signup body, Store store) =>
            {
                lock (store.Gate)
                {
                    var (dupEmail, dupMobile) = store.Duplicates(body.Email, body.Mobile, null);
                    bool valid = !string.IsNullOrWhiteSpace(body.Email) && !dupEmail && !dupMobile;
                    if (!valid)
                        return Results.Ok(new { GUID = Guid.Empty, IsValid = false, IsEmailDuplicate = dupEmail, IsMobileDuplicate = dupMobile, LoyaltyMemberID = 0 });

                    var member = new Member
                    {
                        GUID = Guid.NewGuid(),
                        LoyaltyMemberID = store.Accounts.Max(a => a.Member.LoyaltyMemberID) + 1,
                        Identifier = body.Email.Trim(),
                        Email = body.Email.Trim(),
                        FirstName = body.FirstName ?? "",
                        LastName = body.LastName ?? "",
                        Mobile = body.Mobile ?? "",
                        Address = body.Address ?? "",
                        PostalCode = body.PostalCode ?? "",
                        NationalIDNumber = body.NationalIDNumber ?? "",
                        CityLocationID = body.CityLocationID,
                        CityLocation = body.CityLocation ?? "",
                        CountryID = body.CountryID ?? 0,
                        DateOfBirth = body.DateOfBirth,
                        ReceiveNotification = body.IsAgree_Notifications,
                        SystemStatusID = Store.StatusApproved,
                    };
                    store.FillPlaceNames(member);
                    var account = new Account { Member = member, WalletBalanceID = store.Accounts.Max(a => a.WalletBalanceID) + 1 };
                    store.Accounts.Add(account);
                    store.IssueTemporaryPin(account, Store.SignUpTemporaryPinLifetime);
                    return Results.Ok(new { member.GUID, IsValid = true, IsEmailDuplicate = false, IsMobileDuplicate = false, member.LoyaltyMemberID });
                }
            });
        }

        #endregion

        #region Member (routes 4-14)

        static object PinResult(bool ok, bool current = true, bool confirm = true, bool otp = true) =>
            new { IsSuccessful = ok, IsCurrentPinValid = current, IsConfirmPinValid = confirm, IsOTPValid = otp };

        /// <summary>An OTP for this e-mail was validated with this token within the last 15 minutes; it is used up.</summary>
        static bool TakeVerifiedEmail(Token token, string email)
        {
            if (email == null || !token.VerifiedEmails.TryGetValue(email, out var at) || at.Add(Store.OtpVerificationLifetime) < DateTimeOffset.Now)
                return false;
            token.VerifiedEmails.Remove(email);
            return true;
        }

        static void MapMemberRoutes(RouteGroupBuilder api)
        {
            // Route 4 (the GUID in the path is the caller's; the token's member answers).
            api.MapGet("api/LoyaltyMember/GetProfile/{guid?}", (HttpContext c, Store store) =>
            {
                lock (store.Gate) return Me(c) is Account me ? Results.Ok(me.Member) : Results.Unauthorized();
            });

            // Routes 5 and 6: look a member up by e-mail (before sign-in).
            foreach (var name in new[] { "GetByMail", "CheckEmail" })
                api.MapPost("api/LoyaltyMember/" + name, (SearchParameter body, Store store) =>
                {
                    lock (store.Gate) return store.FindByEmail(body?.SearchText) is Account a ? Results.Ok(a.Member) : Results.NotFound();
                });

            // Route 7.
            api.MapPost("api/LoyaltyMember/UpdateProfile", (HttpContext c, Member body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    var (dupEmail, dupMobile) = store.Duplicates(body.Email, body.Mobile, me);
                    if (dupEmail || dupMobile || string.IsNullOrWhiteSpace(body.Email))
                        return Results.Ok(new { IsSuccess = false, IsEmailDuplicate = dupEmail, IsMobileDuplicate = dupMobile });
                    var m = me.Member;
                    if (string.Equals(m.Identifier, m.Email, StringComparison.OrdinalIgnoreCase))
                        m.Identifier = body.Email.Trim();
                    m.Email = body.Email.Trim();
                    m.Mobile = body.Mobile ?? "";
                    m.FirstName = body.FirstName ?? "";
                    m.LastName = body.LastName ?? "";
                    m.Nickname = body.Nickname ?? "";
                    m.NationalIDNumber = body.NationalIDNumber ?? "";
                    m.Address = body.Address ?? "";
                    m.PostalCode = body.PostalCode ?? "";
                    m.CountryID = body.CountryID;
                    m.CountryDescription = body.CountryDescription ?? "";
                    m.CityLocationID = body.CityLocationID;
                    m.CityLocation = body.CityLocation ?? "";
                    m.DateOfBirth = body.DateOfBirth;
                    m.ImageURL = body.ImageURL ?? "";
                    m.ReceiveNotification = body.ReceiveNotification;
                    m.ReceivePushNotification = body.ReceivePushNotification;
                    m.NotificationTypeID = body.NotificationTypeID;
                    store.FillPlaceNames(m);
                    return Results.Ok(new { IsSuccess = true, IsEmailDuplicate = false, IsMobileDuplicate = false, LoyaltyMember = m });
                }
            });

            // Route 8. The member's password is the secret the app signs in with (Settings.Password), i.e. the PIN hash.
            api.MapPost("api/LoyaltyMember/ChangePassword", (HttpContext c, ChangePasswordParameter body, Store store) =>
            {
                lock (store.Gate)
                {
                    Account account;
                    if (body.IsRecoveryMode)
                    {
                        account = store.FindByID(body.LoyaltyMemberID);
                        if (account == null) return Results.NotFound();
                        if (!TakeVerifiedEmail(CallerToken(c), account.Member.Email))
                            return Results.Ok(new { IsSuccessful = false, IsCurrentPasswordValid = true, IsOTPValid = false });
                    }
                    else
                    {
                        account = Me(c);
                        if (account == null) return Results.Unauthorized();
                        if (body.CurrentPassword != account.PinHash)
                            return Results.Ok(new { IsSuccessful = false, IsCurrentPasswordValid = false, IsOTPValid = true });
                    }
                    bool ok = !string.IsNullOrEmpty(body.NewPassword) && body.NewPassword == body.ConfirmPassword;
                    if (ok) store.SetPin(account, body.NewPassword);
                    return Results.Ok(new { IsSuccessful = ok, IsCurrentPasswordValid = true, IsOTPValid = true });
                }
            });

            // Route 9: set the initial PIN (no current PIN; only while a change is required), change it
            // (current PIN checked) or recover it (an OTP validated with this token first).
            api.MapPost("api/LoyaltyMember/ChangePin", (HttpContext c, ChangePinParameter body, Store store) =>
            {
                lock (store.Gate)
                {
                    Account account;
                    if (body.IsRecoveryMode)
                    {
                        account = store.FindByGuid(body.LoyaltyMemberGUID) ?? store.FindByID(body.LoyaltyMemberID);
                        if (account == null) return Results.NotFound();
                        if (!TakeVerifiedEmail(CallerToken(c), account.Member.Email))
                            return Results.Ok(PinResult(false, otp: false));
                    }
                    else
                    {
                        account = Me(c);
                        if (account == null) return Results.Unauthorized();
                        bool currentValid = string.IsNullOrEmpty(body.CurrentPinEnc)
                            ? account.Member.ChangePINRequired
                            : body.CurrentPinEnc == account.PinHash || body.CurrentPinEnc == account.TemporaryPinHash;
                        if (!currentValid)
                            return Results.Ok(PinResult(false, current: false));
                    }
                    if (string.IsNullOrEmpty(body.NewPinEnc) || body.NewPinEnc != body.ConfirmPinEnc)
                        return Results.Ok(PinResult(false, confirm: false));
                    store.SetPin(account, body.NewPinEnc);
                    return Results.Ok(PinResult(true));
                }
            });

            // Route 10: a new temporary PIN by mail (valid 15 minutes); the member must change it after signing in.
            api.MapPost("api/LoyaltyMember/RequestNewOtpPin", (ChangePinParameter body, Store store) =>
            {
                lock (store.Gate)
                {
                    if ((store.FindByGuid(body.LoyaltyMemberGUID) ?? store.FindByID(body.LoyaltyMemberID)) is not Account account)
                        return Results.NotFound();
                    store.IssueTemporaryPin(account, Store.TemporaryPinLifetime);
                    return Results.Ok(PinResult(true));
                }
            });

            // Route 11: newest first.
            api.MapPost("api/LoyaltyMember/GetTransactionHistory", (HttpContext c, PageParameter body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    return Results.Ok(me.Transactions.OrderByDescending(t => t.TransactionDate).Skip(Math.Max(0, body.Skip)).Take(body.Take > 0 ? body.Take : 30).ToList());
                }
            });

            // Route 12.
            api.MapGet("api/LoyaltyMember/GetWalletBalance/{guid?}", (HttpContext c, Store store) =>
            {
                lock (store.Gate)
                    return Me(c) is Account me ? Results.Ok(new { me.WalletBalanceID, Amount = me.Balance }) : Results.Unauthorized();
            });

            // Route 13: a 4-digit code (no leading zero: the app sends it back as an int) mailed to the given address.
            api.MapPost("api/OTP/generate", (HttpContext c, OtpRequest body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (string.IsNullOrWhiteSpace(body?.Email))
                        return Results.Ok(new { IsSuccessful = false, IsExpired = false });
                    int code = System.Security.Cryptography.RandomNumberGenerator.GetInt32(1000, 10000);
                    CallerToken(c).Otps.Add((code, body.Email.Trim(), DateTimeOffset.Now));
                    store.SendMail(body.Email.Trim(), "Your OTP", $"{code}");
                    return Results.Ok(new { IsSuccessful = true, IsExpired = false });
                }
            });

            // Route 14: the code must have been generated with the same token; it expires after 5 minutes and is used once.
            api.MapPost("api/OTP/validate/{otp:int}", (HttpContext c, int otp, Store store) =>
            {
                lock (store.Gate)
                {
                    var token = CallerToken(c);
                    var match = token.Otps.LastOrDefault(o => o.Code == otp);
                    if (match.Email == null)
                        return Results.Ok(new { IsSuccessful = false, IsExpired = false });
                    token.Otps.Remove(match);
                    if (match.Created.Add(Store.OtpLifetime) < DateTimeOffset.Now)
                        return Results.Ok(new { IsSuccessful = false, IsExpired = true });
                    token.VerifiedEmails[match.Email] = DateTimeOffset.Now;
                    return Results.Ok(new { IsSuccessful = true, IsExpired = false });
                }
            });
        }

        #endregion

        #region Notifications (routes 15-19)

        static void MapNotificationRoutes(RouteGroupBuilder api)
        {
            const string root = "api/MobileNotification/Mobile/";

            // Route 15: newest first; Take 0 means a page of 30.
            api.MapPost(root + "Inbox", (HttpContext c, NotificationParameter body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    return Results.Ok(me.Notifications.OrderByDescending(n => n.NotificationDateTime).Skip(Math.Max(0, body.Skip)).Take(body.Take > 0 ? body.Take : 30).ToList());
                }
            });

            // Route 16: answers the parameter back, which is how the app knows it worked.
            api.MapPost(root + "UpdateRead", (HttpContext c, NotificationParameter body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    if (me.Notifications.FirstOrDefault(n => n.MobileNotificationDetailID == body.MobileNotificationDetailID) is not Notification n)
                        return Results.NotFound();
                    n.IsRead = true;
                    n.DateRead ??= body.ReadAt ?? DateTimeOffset.Now;
                    return Results.Ok(body);
                }
            });

            // Route 17.
            api.MapPost(root + "Detail", (HttpContext c, NotificationParameter body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    return me.Notifications.FirstOrDefault(n => n.MobileNotificationID == body.MobileNotificationID) is Notification n ? Results.Ok(n) : Results.NotFound();
                }
            });

            // Route 18.
            api.MapPost(root + "UnreadCount", (HttpContext c, Store store) =>
            {
                lock (store.Gate) return Me(c) is Account me ? Results.Ok(me.Notifications.Count(n => !n.IsRead)) : Results.Unauthorized();
            });

            // Route 19: answers how many were marked.
            api.MapPost(root + "MarkAllAsRead", (HttpContext c, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    var unread = me.Notifications.Where(n => !n.IsRead).ToList();
                    unread.ForEach(n => { n.IsRead = true; n.DateRead = DateTimeOffset.Now; });
                    return Results.Ok(unread.Count);
                }
            });
        }

        #endregion

        #region Outlets, reasons, removal requests, cards, documents, contacts, devices (routes 20-31)

        static void MapDataRoutes(RouteGroupBuilder api)
        {
            // Route 20.
            api.MapGet("api/outlet", (Store store) => { lock (store.Gate) return Results.Ok(store.Outlets.ToList()); });

            // Route 21.
            api.MapGet("api/Reason/{type:int}", (int type, Store store) =>
            {
                lock (store.Gate) return Results.Ok(store.Reasons.Where(r => r.SystemReasonTypeID == type).ToList());
            });

            // Route 22.
            api.MapPost("api/AccountRemovalRequest", (HttpContext c, AccountRemovalRequest body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    if (body.GUID == Guid.Empty) body.GUID = Guid.NewGuid();
                    body.LoyaltyMemberID = me.Member.LoyaltyMemberID;
                    store.RemovalRequests.Add(body);
                    var reason = store.Reasons.FirstOrDefault(r => r.ReasonID == body.ReasonID)?.Description;
                    Console.WriteLine($"Account removal request from {me.Member.Email}: {reason}: {body.Content}");
                    return Results.Ok(body);
                }
            });

            // Route 25: the member's own card with its phones, addresses and links.
            api.MapGet("api/Vcard", (HttpContext c, Store store) =>
            {
                lock (store.Gate) return Me(c) is Account me ? Results.Ok(me.Vcards.DeepClone()) : Results.Unauthorized();
            });

            // Route 26: the documents attached to the member's card.
            api.MapGet("api/MediaFileMapping", (HttpContext c, Store store) =>
            {
                lock (store.Gate) return Me(c) is Account me ? Results.Ok(me.Documents.DeepClone()) : Results.Unauthorized();
            });

            // Route 27: the member's contacts that are not deleted, without image bytes (the images are at their URLs).
            api.MapGet("api/contact", (HttpContext c, Store store) =>
            {
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    var list = new JsonArray();
                    foreach (var contact in me.Contacts.Values.Where(x => (bool?)x["IsDeleted"] != true))
                    {
                        var copy = contact.DeepClone().AsObject();
                        copy.Remove("Media_BusinessCardImage");
                        copy.Remove("Media_BusinessCardThumbnail");
                        list.Add(copy);
                    }
                    return Results.Ok(list);
                }
            });

            // Route 28: one contact; answered with the same GUID (and its media, now with URLs).
            api.MapPost("api/contact", async (HttpContext c, Store store) =>
            {
                var contact = await ReadObject(c.Request);
                lock (store.Gate)
                    return Me(c) is Account me ? Results.Ok(store.SaveContact(me, contact, BaseUrl(c))) : Results.Unauthorized();
            });

            // Route 29: the pending rows, soft deletions included.
            api.MapPost("api/contact/Range", async (HttpContext c, Store store) =>
            {
                var contacts = await ReadArray(c.Request);
                lock (store.Gate)
                {
                    if (Me(c) is not Account me) return Results.Unauthorized();
                    var saved = new JsonArray();
                    foreach (var contact in contacts.OfType<JsonObject>().ToList())
                        saved.Add(store.SaveContact(me, (JsonObject)contact.DeepClone(), BaseUrl(c)));
                    return Results.Ok(saved);
                }
            });

            // Route 30: push registration of a device (tags: tenant and member GUIDs).
            api.MapPost("api/AzureNotification/UpdateInstallation", (DeviceInstallation body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (string.IsNullOrEmpty(body.InstallationId)) return Results.BadRequest();
                    store.Installations[body.InstallationId] = body;
                    return Results.Ok(body);
                }
            });

            // Route 31: answers the removed registration (or the request when there was none).
            api.MapPost("api/AzureNotification/DeleteInstallation", (DeviceInstallation body, Store store) =>
            {
                lock (store.Gate)
                {
                    if (string.IsNullOrEmpty(body.InstallationId)) return Results.BadRequest();
                    return Results.Ok(store.Installations.Remove(body.InstallationId, out var removed) ? removed : body);
                }
            });
        }

        #endregion
    }
}
