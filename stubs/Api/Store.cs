// Stands in for the app's backend database, its token service and its mail sender: members, sessions,
// tokens, OTPs, PINs, wallets, transactions, notifications, cards, documents and contacts, kept in
// memory per server instance and seeded from seed.json; mail goes to the console and an outbox file.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using JalteTo.Mobile.Core.Helpers;

namespace GaltaDor.Api
{
    #region Shapes (JSON names are the app's property names; answers go out camelCase)

    public class Member
    {
        public Guid GUID { get; set; }
        public string Remarks { get; set; } = "";
        public int LoyaltyMemberID { get; set; }
        public string Identifier { get; set; } = "";
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string NationalIDNumber { get; set; } = "";
        public string Address { get; set; } = "";
        public string PostalCode { get; set; } = "";
        public int? CityLocationID { get; set; }
        public string CityLocation { get; set; } = "";
        public int CountryID { get; set; }
        public string CountryDescription { get; set; } = "";
        public string Mobile { get; set; } = "";
        public string Email { get; set; } = "";
        public bool IsGeneric { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsDeleted { get; set; }
        public string Nickname { get; set; } = "";
        public DateTime? DateOfBirth { get; set; }
        public string ImageURL { get; set; } = "";
        public bool ReceiveNotification { get; set; }
        public bool ReceivePushNotification { get; set; }
        public int NotificationTypeID { get; set; }
        public DateTimeOffset? OTP_PIN_ValidUntil { get; set; }
        public bool ChangePINRequired { get; set; }
        public int SystemStatusID { get; set; } = Store.StatusApproved;
    }

    public class Session
    {
        public Guid? LoyaltyMemberSessionGUID { get; set; }
        public int LoyaltyMemberID { get; set; }
        public string Identifier { get; set; }
        public string Password { get; set; }
        public DateTimeOffset? LoginDate { get; set; }
        public DateTimeOffset? LogoutDate { get; set; }
        public int StatusID { get; set; }
        public int SystemApplicationID { get; set; }
        public byte SystemLoginTypeID { get; set; }
        public string Remarks { get; set; }
        public Member LoyaltyMember { get; set; }
        [JsonIgnore] public string Token { get; set; }
    }

    public class Transaction
    {
        public Guid GUID { get; set; } = Guid.NewGuid();
        public int WalletTransactionDetailID { get; set; }
        public string TransactionNo { get; set; }
        public DateTimeOffset TransactionDate { get; set; }
        public int SystemWalletTransactionTypeID { get; set; }
        public decimal Amount { get; set; }
        public string OutletDescription { get; set; }
        public string OutletImageUrl { get; set; }
        public string OutletIconUrl { get; set; }
        public string OutletBannerImageBackgroundColor { get; set; }
        public decimal? InvoiceAmount { get; set; }
    }

    public class Notification
    {
        public Guid GUID { get; set; } = Guid.NewGuid();
        public int MobileNotificationID { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public int SenderUserID { get; set; }
        public string Sender_FullName { get; set; }
        public DateTimeOffset NotificationDateTime { get; set; }
        public int MobileNotificationDetailID { get; set; }
        public Guid? MobileNotificationDetailGUID { get; set; }
        public bool IsRead { get; set; }
        public DateTimeOffset? DateRead { get; set; }
        public int? SystemTransactionTypeID { get; set; }
        public int? ItemID { get; set; }
    }

    public class Outlet
    {
        public Guid GUID { get; set; } = Guid.NewGuid();
        public string Code { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public string Address { get; set; }
        public int? OutletCategoryID { get; set; }
        public string OutletCategoryDescription { get; set; }
        public string Bio { get; set; }
        public string WebsiteUrl { get; set; }
        public string IconURL { get; set; }
        public string MapPinImage { get; set; }
        public string BannerColor { get; set; }
    }

    public class Country
    {
        public Guid GUID { get; set; } = Guid.NewGuid();
        public int CountryID { get; set; }
        public string Description { get; set; }
        [JsonIgnore] public List<City> Cities { get; set; } = new();
    }

    public class City
    {
        public Guid GUID { get; set; } = Guid.NewGuid();
        public int CityLocationID { get; set; }
        public string Description { get; set; }
    }

    public class Reason
    {
        public Guid GUID { get; set; } = Guid.NewGuid();
        public int ReasonID { get; set; }
        public string Description { get; set; }
        public int SystemReasonTypeID { get; set; }
    }

    public class AccountRemovalRequest
    {
        public Guid GUID { get; set; }
        public string Remarks { get; set; }
        public int LoyaltyMemberID { get; set; }
        public int? ReasonID { get; set; }
        public string Content { get; set; }
        public int CreatedBy { get; set; }
    }

    public class Signup
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public int? CityLocationID { get; set; }
        public string CityLocation { get; set; }
        public int? CountryID { get; set; }
        public string Mobile { get; set; }
        public string NationalIDNumber { get; set; }
        public string PostalCode { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public bool IsAgree_Notifications { get; set; }
    }

    public class ChangePinParameter
    {
        public Guid? LoyaltyMemberGUID { get; set; }
        public int LoyaltyMemberID { get; set; }
        public string CurrentPinEnc { get; set; }
        public string NewPinEnc { get; set; }
        public string ConfirmPinEnc { get; set; }
        public bool IsRecoveryMode { get; set; }
    }

    public class ChangePasswordParameter
    {
        public int LoyaltyMemberID { get; set; }
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
        public string ConfirmPassword { get; set; }
        public bool IsRecoveryMode { get; set; }
    }

    public class SearchParameter { public string SearchText { get; set; } }
    public class PageParameter { public int Skip { get; set; } public int Take { get; set; } }
    public class OtpRequest { public string Email { get; set; } public string DeviceUniqueID { get; set; } }

    public class NotificationParameter
    {
        public int LoyaltyMemberID { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        public DateTimeOffset? ReadAt { get; set; }
        public int MobileNotificationDetailID { get; set; }
        public int MobileNotificationID { get; set; }
    }

    public class DeviceInstallation
    {
        [JsonPropertyName("installationId")] public string InstallationId { get; set; }
        [JsonPropertyName("platform")] public string Platform { get; set; }
        [JsonPropertyName("pushChannel")] public string PushChannel { get; set; }
        [JsonPropertyName("tags")] public List<string> Tags { get; set; } = new();
    }

    #endregion

    #region State

    /// <summary>A member with what only the server knows: the PIN hashes, the wallet and the member's own lists.</summary>
    public class Account
    {
        public Member Member;
        public string PinHash;
        public string TemporaryPinHash;
        public int WalletBalanceID;
        public List<Transaction> Transactions = new();
        public List<Notification> Notifications = new();
        public JsonArray Vcards = new();
        public JsonArray Documents = new();
        /// <summary>Contacts as the app posts them (PascalCase JSON), by GUID.</summary>
        public Dictionary<Guid, JsonObject> Contacts = new();
        public decimal Balance => Transactions.Sum(x => x.Amount);
    }

    /// <summary>
    /// An issued bearer token. Member is set when the token was granted for a member's identifier and PIN
    /// hash, or when a sign-in (route 1) succeeded with it; tokens of the app's client alone carry no member.
    /// OTPs are kept per token: the app's validate call sends only the code.
    /// </summary>
    public class Token
    {
        public string Value;
        public string RefreshToken;
        public string ClientId;
        public DateTimeOffset Expires;
        public bool Revoked;
        public bool Guest;
        public Account Account;
        public List<(int Code, string Email, DateTimeOffset Created)> Otps = new();
        public Dictionary<string, DateTimeOffset> VerifiedEmails = new(StringComparer.OrdinalIgnoreCase);
    }

    public record Mail(DateTimeOffset Sent, string To, string Subject, string Body);

    #endregion

    /// <summary>The whole server state of one instance. Callers lock Gate around every use.</summary>
    public class Store
    {
        #region Constants

        public const int StatusApproved = 14;
        public const int StatusRequireApproval = 17;
        public const int SessionActive = 1;
        public const int TransactionEarn = 1;
        public const int TransactionRedeem = 2;
        public static readonly TimeSpan OtpLifetime = TimeSpan.FromMinutes(5);
        public static readonly TimeSpan OtpVerificationLifetime = TimeSpan.FromMinutes(15);
        public static readonly TimeSpan TemporaryPinLifetime = TimeSpan.FromMinutes(15);
        public static readonly TimeSpan SignUpTemporaryPinLifetime = TimeSpan.FromHours(24);

        #endregion

        #region Fields

        public readonly object Gate = new();
        public readonly List<Account> Accounts = new();
        public readonly List<Country> Countries = new();
        public readonly List<Reason> Reasons = new();
        public readonly List<Outlet> Outlets = new();
        public readonly Dictionary<string, Token> Tokens = new();
        public readonly Dictionary<Guid, Session> Sessions = new();
        public readonly Dictionary<string, DeviceInstallation> Installations = new();
        public readonly List<AccountRemovalRequest> RemovalRequests = new();
        public readonly Dictionary<Guid, (byte[] Bytes, string Extension)> MediaFiles = new();
        public readonly List<Mail> Outbox = new();
        public readonly Dictionary<string, string> Clients = new();
        public string PasswordKey;
        public string GuestIdentifier;
        public string GuestPinHash;
        public TimeSpan TokenLifetime;
        public string OutboxPath;
        int _nextNotificationID = 1, _nextTransactionID = 1, _nextWalletID = 1;

        #endregion

        #region Seed

        public Store(string seedPath, string outboxPath)
        {
            OutboxPath = outboxPath;
            var opts = new JsonSerializerOptions(JsonSerializerDefaults.Web);
            var seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();

            PasswordKey = (string)seed["passwordKey"];
            foreach (var c in seed["clients"].AsArray())
                Clients[(string)c["clientId"]] = (string)c["clientSecret"];
            GuestIdentifier = (string)seed["guest"]["identifier"];
            GuestPinHash = Hash((string)seed["guest"]["pin"]);
            TokenLifetime = TimeSpan.FromSeconds((int)seed["tokenLifetimeSeconds"]);

            foreach (var c in seed["countries"].AsArray())
            {
                var country = c.Deserialize<Country>(opts);
                country.Cities = c["cities"].Deserialize<List<City>>(opts);
                Countries.Add(country);
            }
            Reasons.AddRange(seed["reasons"].Deserialize<List<Reason>>(opts));
            Outlets.AddRange(seed["outlets"].Deserialize<List<Outlet>>(opts));

            var subjects = seed["notificationTexts"].Deserialize<List<string[]>>(opts);
            foreach (var m in seed["members"].AsArray())
            {
                var account = new Account { Member = m.Deserialize<Member>(opts) };
                var member = account.Member;
                if (member.GUID == Guid.Empty) member.GUID = Guid.NewGuid();
                if (string.IsNullOrEmpty(member.Identifier)) member.Identifier = member.Email;
                FillPlaceNames(member);
                account.PinHash = m["pin"] != null ? Hash((string)m["pin"]) : null;
                if (m["temporaryPin"] != null)
                {
                    account.TemporaryPinHash = Hash((string)m["temporaryPin"]);
                    member.OTP_PIN_ValidUntil = DateTimeOffset.Now.AddMinutes((double)m["temporaryPinValidMinutes"]);
                }
                account.WalletBalanceID = _nextWalletID++;
                GenerateTransactions(account, (int?)m["transactionCount"] ?? 0);
                GenerateNotifications(account, (int?)m["notificationCount"] ?? 0, (int?)m["unreadCount"] ?? 0, subjects);
                if (m["vcard"] is JsonObject vcard) account.Vcards.Add(SeedVcard(vcard.DeepClone().AsObject(), member));
                foreach (var d in m["documents"]?.AsArray() ?? new JsonArray())
                    account.Documents.Add(SeedDocument(d.DeepClone().AsObject(), account));
                foreach (var c in m["contacts"]?.AsArray() ?? new JsonArray())
                    SaveContact(account, SeedRow(c.DeepClone().AsObject(), member), null);
                Accounts.Add(account);
            }
        }

        /// <summary>Transactions over the past months: mostly earnings of 5% of an invoice at an outlet, every fifth a redemption.</summary>
        void GenerateTransactions(Account account, int count)
        {
            var random = new Random(account.Member.LoyaltyMemberID);
            var date = DateTimeOffset.Now.Date.AddHours(18);
            for (int i = 0; i < count; i++)
            {
                var outlet = Outlets[random.Next(Outlets.Count)];
                var invoice = Math.Round((decimal)(random.Next(300, 9000) + random.Next(0, 100) / 100.0), 2);
                bool redeem = i % 5 == 4;
                date = date.AddHours(-random.Next(20, 120));
                account.Transactions.Add(new Transaction
                {
                    WalletTransactionDetailID = _nextTransactionID,
                    TransactionNo = $"TRX-{date:yyMMdd}-{_nextTransactionID++:D5}",
                    TransactionDate = new DateTimeOffset(date),
                    SystemWalletTransactionTypeID = redeem ? TransactionRedeem : TransactionEarn,
                    Amount = redeem ? -Math.Round(invoice * 0.02m, 2) : Math.Round(invoice * 0.05m, 2),
                    InvoiceAmount = invoice,
                    OutletDescription = outlet.Description,
                    OutletImageUrl = outlet.ImageUrl,
                    OutletIconUrl = outlet.IconURL,
                    OutletBannerImageBackgroundColor = outlet.BannerColor,
                });
            }
        }

        /// <summary>Notifications from the seed's texts ({0} outlet, {1} first name, {2} number), newest first; the newest `unread` are unread.</summary>
        void GenerateNotifications(Account account, int count, int unread, List<string[]> texts)
        {
            var date = DateTimeOffset.Now.AddHours(-2);
            for (int i = 0; i < count; i++)
            {
                var text = texts[i % texts.Count];
                var outlet = Outlets[i % Outlets.Count];
                AddNotification(account, string.Format(text[0], outlet.Description, account.Member.FirstName, i + 1), string.Format(text[1], outlet.Description, account.Member.FirstName, i + 1), date, i >= unread);
                date = date.AddHours(-31);
            }
        }

        public Notification AddNotification(Account account, string subject, string content, DateTimeOffset date, bool isRead)
        {
            var n = new Notification
            {
                MobileNotificationID = _nextNotificationID,
                MobileNotificationDetailID = 1000 + _nextNotificationID++,
                MobileNotificationDetailGUID = Guid.NewGuid(),
                Subject = subject,
                Content = content,
                SenderUserID = 1,
                Sender_FullName = "Loyalty Team",
                NotificationDateTime = date,
                IsRead = isRead,
                DateRead = isRead ? date.AddHours(1) : null,
            };
            account.Notifications.Add(n);
            return n;
        }

        /// <summary>The base row fields (BaseModelTable) a stored row carries.</summary>
        static JsonObject SeedRow(JsonObject row, Member owner)
        {
            row["GUID"] ??= Guid.NewGuid().ToString();
            row["IsActive"] ??= true;
            row["IsDeleted"] ??= false;
            row["CreatedBy"] ??= owner.LoyaltyMemberID;
            row["CreatedDate"] ??= DateTimeOffset.Now.AddDays(-30).ToString("o");
            return row;
        }

        JsonObject SeedVcard(JsonObject vcard, Member member)
        {
            SeedRow(vcard, member);
            int vcardID = (int)vcard["VcardID"];
            foreach (var list in new[] { "Phones", "Addresses", "Links" })
                foreach (var child in vcard[list]?.AsArray() ?? new JsonArray())
                {
                    SeedRow(child.AsObject(), member);
                    child["VcardID"] = vcardID;
                }
            vcard["FullName"] ??= $"{vcard["FirstName"]} {vcard["LastName"]}";
            vcard["FormattedName"] ??= vcard["FullName"]?.ToString();
            vcard["VcardData"] ??= VcardText(vcard);
            return vcard;
        }

        /// <summary>The QR text of a card: a vCard 3.0 built from its fields.</summary>
        static string VcardText(JsonObject v)
        {
            string S(JsonNode n) => n?.ToString() ?? "";
            var lines = new List<string> { "BEGIN:VCARD", "VERSION:3.0", $"N:{S(v["LastName"])};{S(v["FirstName"])};;;", $"FN:{S(v["FullName"])}" };
            if (S(v["CompanyName"]) != "") lines.Add($"ORG:{S(v["CompanyName"])}" + (S(v["DepartmentName"]) != "" ? $";{S(v["DepartmentName"])}" : ""));
            if (S(v["JobTitle"]) != "") lines.Add($"TITLE:{S(v["JobTitle"])}");
            foreach (var p in v["Phones"]?.AsArray() ?? new JsonArray()) lines.Add($"TEL;TYPE={S(p["PhoneType"]).ToUpperInvariant()}:{S(p["Phone"])}");
            if (S(v["Email"]) != "") lines.Add($"EMAIL;TYPE=WORK:{S(v["Email"])}");
            foreach (var a in v["Addresses"]?.AsArray() ?? new JsonArray()) lines.Add($"ADR;TYPE={S(a["AddressType"]).ToUpperInvariant()}:;;{S(a["Address"])};{S(a["CityLocation"])};;{S(a["PostalCode"])};{S(a["Country"])}");
            if (S(v["WebsiteUrl"]) != "") lines.Add($"URL:{S(v["WebsiteUrl"])}");
            lines.Add("END:VCARD");
            return string.Join("\r\n", lines);
        }

        static JsonObject SeedDocument(JsonObject doc, Account account)
        {
            SeedRow(doc, account.Member);
            var vcard = account.Vcards.FirstOrDefault();
            doc["MappingValueID"] ??= vcard?["VcardID"]?.GetValue<int>() ?? 0;
            doc["MappingValueGUID"] ??= vcard?["GUID"]?.ToString() ?? Guid.Empty.ToString();
            return doc;
        }

        #endregion

        #region Members and sign-in

        public string Hash(string pin) => Encryption.GenerateHash(pin, PasswordKey);

        public Account FindByIdentifier(string identifier)
        {
            identifier = (identifier ?? "").Trim();
            if (identifier.Length == 0) return null;
            return Accounts.FirstOrDefault(a => string.Equals(a.Member.Email, identifier, StringComparison.OrdinalIgnoreCase)
                || string.Equals(a.Member.Identifier, identifier, StringComparison.OrdinalIgnoreCase)
                || (a.Member.Mobile.Length > 0 && Digits(a.Member.Mobile) == Digits(identifier)));
        }

        public Account FindByEmail(string email) => string.IsNullOrWhiteSpace(email) ? null
            : Accounts.FirstOrDefault(a => string.Equals(a.Member.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));

        public Account FindByGuid(Guid? guid) => Accounts.FirstOrDefault(a => a.Member.GUID == guid);
        public Account FindByID(int id) => Accounts.FirstOrDefault(a => a.Member.LoyaltyMemberID == id);

        static string Digits(string s) => new string((s ?? "").Where(char.IsDigit).ToArray());

        /// <summary>
        /// The sign-in check shared by the token endpoint and route 1, as LoyaltyMemberSessionService reads the
        /// status: 404 unknown identifier, 403 disabled or deleted, 426 registration in review, 408 the
        /// temporary PIN matches but has expired, 401 wrong PIN, 200 signed in (own PIN, or a valid temporary PIN).
        /// </summary>
        public (int Status, Account Account) CheckSignIn(string identifier, string pinHash)
        {
            var account = FindByIdentifier(identifier);
            if (account == null) return (404, null);
            var m = account.Member;
            if (!m.IsActive || m.IsDeleted) return (403, account);
            if (m.SystemStatusID == StatusRequireApproval) return (426, account);
            if (account.TemporaryPinHash != null && pinHash == account.TemporaryPinHash)
                return m.OTP_PIN_ValidUntil < DateTimeOffset.Now ? (408, account) : (200, account);
            return account.PinHash != null && pinHash == account.PinHash ? (200, account) : (401, account);
        }

        public void SetPin(Account account, string pinHash)
        {
            account.PinHash = pinHash;
            account.TemporaryPinHash = null;
            account.Member.OTP_PIN_ValidUntil = null;
            account.Member.ChangePINRequired = false;
        }

        /// <summary>A new 4-digit temporary PIN, mailed to the member; the member must change it after signing in.</summary>
        public void IssueTemporaryPin(Account account, TimeSpan lifetime)
        {
            var pin = RandomNumberGenerator.GetInt32(1000, 10000).ToString();
            account.TemporaryPinHash = Hash(pin);
            account.Member.OTP_PIN_ValidUntil = DateTimeOffset.Now.Add(lifetime);
            account.Member.ChangePINRequired = true;
            SendMail(account.Member.Email, "Your temporary PIN", $"Your temporary PIN is {pin}. It is valid until {account.Member.OTP_PIN_ValidUntil:yyyy-MM-dd HH:mm}. You will be asked to choose a new PIN after signing in.");
        }

        public void FillPlaceNames(Member m)
        {
            var country = Countries.FirstOrDefault(c => c.CountryID == m.CountryID);
            if (country != null) m.CountryDescription = country.Description;
            var city = Countries.SelectMany(c => c.Cities).FirstOrDefault(c => c.CityLocationID == m.CityLocationID);
            if (city != null) m.CityLocation = city.Description;
        }

        public (bool Email, bool Mobile) Duplicates(string email, string mobile, Account except)
        {
            bool dupEmail = !string.IsNullOrWhiteSpace(email) && Accounts.Any(a => a != except && string.Equals(a.Member.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
            bool dupMobile = Digits(mobile).Length > 0 && Accounts.Any(a => a != except && Digits(a.Member.Mobile) == Digits(mobile));
            return (dupEmail, dupMobile);
        }

        #endregion

        #region Tokens

        static string NewSecret() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public Token IssueToken(string clientId, Account account, bool guest)
        {
            var token = new Token { Value = NewSecret(), RefreshToken = NewSecret(), ClientId = clientId, Account = account, Guest = guest, Expires = DateTimeOffset.Now.Add(TokenLifetime) };
            Tokens[token.Value] = token;
            return token;
        }

        public Token FindToken(string value) =>
            value != null && Tokens.TryGetValue(value, out var t) && !t.Revoked && t.Expires > DateTimeOffset.Now ? t : null;

        #endregion

        #region Contacts and media

        /// <summary>
        /// Stores a contact as posted. Its card image and thumbnail (base64 bytes) are kept as media files
        /// served at {baseUrl}media/{GUID}, and the contact's MediaFile*_ fields point at them.
        /// </summary>
        public JsonObject SaveContact(Account account, JsonObject contact, string baseUrl)
        {
            var guid = Guid.Parse((string)contact["GUID"]);
            foreach (var kind in new[] { "BusinessCardImage", "BusinessCardThumbnail" })
            {
                if (contact["Media_" + kind] is not JsonObject media || baseUrl == null) continue;
                var bytes = media["MediaBytes"] is JsonValue b && b.TryGetValue(out string base64) ? Convert.FromBase64String(base64) : null;
                var mediaGuid = Guid.Parse((string)media["GUID"]);
                if (bytes != null && bytes.Length > 0)
                    MediaFiles[mediaGuid] = (bytes, (string)media["FileExtension"] ?? "");
                if (!MediaFiles.ContainsKey(mediaGuid)) continue;
                var url = $"{baseUrl}media/{mediaGuid}";
                media["MediaURL"] = url;
                contact["MediaFileGUID_" + kind] = mediaGuid.ToString();
                contact["MediaFileUrl_" + kind] = url;
            }
            if ((bool?)contact["IsDeleted"] == true) contact["DeletedDate"] ??= DateTimeOffset.Now.ToString("o");
            else contact["ModifiedDate"] = DateTimeOffset.Now.ToString("o");
            account.Contacts[guid] = contact;
            return contact;
        }

        #endregion

        #region Mail

        /// <summary>What the backend would e-mail: printed, appended to the outbox file and kept in Outbox.</summary>
        public void SendMail(string to, string subject, string body)
        {
            var mail = new Mail(DateTimeOffset.Now, to, subject, body);
            Outbox.Add(mail);
            var line = $"{mail.Sent:yyyy-MM-dd HH:mm:ss} To: {to} Subject: {subject}  Body: {body}";
            Console.WriteLine("MAIL " + line);
            if (!string.IsNullOrEmpty(OutboxPath))
                File.AppendAllText(OutboxPath, line + Environment.NewLine);
        }

        #endregion
    }
}
