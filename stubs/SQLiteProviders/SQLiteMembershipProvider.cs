// Stand-in for a SQLite ASP.NET membership provider (none is served by the registry), written from the
// program's callers (src/IdentityConfig.cs, the sign-in): users in aspnet_Users. Supported: create,
// get and validate a user. Passwords "Hashed" (base64 of SHA256 over salt bytes + UTF-16 password) or "Clear".
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Data.SQLite;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;

namespace DrateVex.Stubs
{
    public class SQLiteMembershipProvider : MembershipProvider
    {
        const string UserColumns = "UserId, Username, Email, PasswordQuestion, Comment, IsApproved, IsLockedOut, " +
            "CreateDate, LastLoginDate, LastActivityDate, LastPasswordChangedDate, LastLockoutDate";
        static readonly DateTime Never = new DateTime(1754, 1, 1);

        SQLiteStore store;
        int minRequiredPasswordLength, minRequiredNonAlphanumericCharacters;
        bool requiresQuestionAndAnswer, requiresUniqueEmail;
        MembershipPasswordFormat passwordFormat;

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
            store = new SQLiteStore(config);
            minRequiredPasswordLength = int.Parse(config["minRequiredPasswordLength"] ?? "7");
            minRequiredNonAlphanumericCharacters = int.Parse(config["minRequiredNonalphanumericCharacters"] ?? "1");
            requiresQuestionAndAnswer = bool.Parse(config["requiresQuestionAndAnswer"] ?? "true");
            requiresUniqueEmail = bool.Parse(config["requiresUniqueEmail"] ?? "true");
            // Encrypted is refused at start-up here, whereas ASP.NET's SqlMembershipProvider
            // accepts it and encrypts passwords with the machine key.
            passwordFormat = (MembershipPasswordFormat)Enum.Parse(typeof(MembershipPasswordFormat), config["passwordFormat"] ?? "Hashed", true);
            if (passwordFormat == MembershipPasswordFormat.Encrypted)
                throw new ProviderException("passwordFormat Encrypted is not supported; use Hashed or Clear.");
        }

        public override string ApplicationName
        {
            get { return store.ApplicationName; }
            set { store.ApplicationName = value; }
        }

        public override int MinRequiredPasswordLength { get { return minRequiredPasswordLength; } }
        public override int MinRequiredNonAlphanumericCharacters { get { return minRequiredNonAlphanumericCharacters; } }
        public override bool RequiresQuestionAndAnswer { get { return requiresQuestionAndAnswer; } }
        public override bool RequiresUniqueEmail { get { return requiresUniqueEmail; } }
        public override MembershipPasswordFormat PasswordFormat { get { return passwordFormat; } }
        /// <summary>
        /// This is fixed to empty, and any passwordStrengthRegularExpression in config is ignored,
        /// so new passwords are never checked against a pattern; SqlMembershipProvider reads that
        /// setting and rejects passwords that don't match it.
        /// </summary>
        public override string PasswordStrengthRegularExpression { get { return ""; } }
        /// <summary>
        /// This is fixed to false whatever the config says, while SqlMembershipProvider reads
        /// enablePasswordReset and defaults it to true.
        /// </summary>
        public override bool EnablePasswordReset { get { return false; } }
        public override bool EnablePasswordRetrieval { get { return false; } }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion,
            string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            status = Check(username, password, email, passwordQuestion, passwordAnswer, providerUserKey);
            if (status != MembershipCreateStatus.Success)
                return null;
            using (var conn = store.Open())
            {
                string appId = store.ApplicationId(conn);
                if (SQLiteStore.UserId(conn, appId, username) != null)
                    status = MembershipCreateStatus.DuplicateUserName;
                else if (requiresUniqueEmail && SQLiteStore.Scalar(conn,
                    "SELECT 1 FROM aspnet_Users WHERE LoweredEmail = @p0 AND ApplicationId = @p1", email.ToLowerInvariant(), appId) != null)
                    status = MembershipCreateStatus.DuplicateEmail;
                else if (providerUserKey != null && SQLiteStore.Scalar(conn,
                    "SELECT 1 FROM aspnet_Users WHERE UserId = @p0", providerUserKey.ToString()) != null)
                    status = MembershipCreateStatus.DuplicateProviderUserKey;
                if (status != MembershipCreateStatus.Success)
                    return null;

                string userId = (providerUserKey ?? Guid.NewGuid()).ToString();
                var saltBytes = new byte[16];
                using (var rng = RandomNumberGenerator.Create())
                    rng.GetBytes(saltBytes);
                string salt = Convert.ToBase64String(saltBytes);
                DateTime now = DateTime.Now;
                SQLiteStore.Execute(conn, "INSERT INTO aspnet_Users (UserId, Username, LoweredUsername, ApplicationId, Email, LoweredEmail, " +
                    "Password, PasswordFormat, PasswordSalt, PasswordQuestion, PasswordAnswer, IsApproved, IsAnonymous, LastActivityDate, " +
                    "LastLoginDate, LastPasswordChangedDate, CreateDate, IsLockedOut, LastLockoutDate, FailedPasswordAttemptCount, " +
                    "FailedPasswordAttemptWindowStart, FailedPasswordAnswerAttemptCount, FailedPasswordAnswerAttemptWindowStart) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, 0, @p12, @p12, @p12, @p12, 0, @p13, 0, @p13, 0, @p13)",
                    userId, username, username.ToLowerInvariant(), appId, email, email == null ? null : email.ToLowerInvariant(),
                    Encode(password, passwordFormat, salt), passwordFormat.ToString(), salt, passwordQuestion,
                    passwordAnswer == null ? null : Encode(passwordAnswer, passwordFormat, salt), isApproved, now, Never);
                return ReadUser(conn, userId);
            }
        }

        /// <summary>
        /// Only these checks run before the insert: unlike SqlMembershipProvider, CreateUser here
        /// raises no ValidatingPassword event, so a handler attached to that event never sees new
        /// passwords.
        /// </summary>
        MembershipCreateStatus Check(string username, string password, string email, string question, string answer, object key)
        {
            if (string.IsNullOrEmpty(username))
                return MembershipCreateStatus.InvalidUserName;
            if (password == null || password.Length < minRequiredPasswordLength
                || password.Count(c => !char.IsLetterOrDigit(c)) < minRequiredNonAlphanumericCharacters)
                return MembershipCreateStatus.InvalidPassword;
            if (requiresQuestionAndAnswer && string.IsNullOrEmpty(question))
                return MembershipCreateStatus.InvalidQuestion;
            if (requiresQuestionAndAnswer && string.IsNullOrEmpty(answer))
                return MembershipCreateStatus.InvalidAnswer;
            if (requiresUniqueEmail && string.IsNullOrEmpty(email))
                return MembershipCreateStatus.InvalidEmail;
            if (key != null && !(key is Guid))
                return MembershipCreateStatus.InvalidProviderUserKey;
            return MembershipCreateStatus.Success;
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            using (var conn = store.Open())
            {
                string userId = SQLiteStore.UserId(conn, store.ApplicationId(conn), username);
                return userId == null ? null : GetUser(conn, userId, userIsOnline);
            }
        }

        /// <summary>
        /// A null key fails with NullReferenceException, and a key of any type is looked up as its
        /// text, whereas SqlMembershipProvider throws ArgumentNullException for null and
        /// ArgumentException for a key that is not a Guid.
        /// </summary>
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            using (var conn = store.Open())
                return GetUser(conn, providerUserKey.ToString(), userIsOnline);
        }

        MembershipUser GetUser(SQLiteConnection conn, string userId, bool userIsOnline)
        {
            if (userIsOnline)
                SQLiteStore.Execute(conn, "UPDATE aspnet_Users SET LastActivityDate = @p0 WHERE UserId = @p1", DateTime.Now, userId);
            return ReadUser(conn, userId);
        }

        MembershipUser ReadUser(SQLiteConnection conn, string userId)
        {
            using (var cmd = SQLiteStore.Command(conn, "SELECT " + UserColumns + " FROM aspnet_Users WHERE UserId = @p0", userId))
            using (var r = cmd.ExecuteReader())
            {
                if (!r.Read())
                    return null;
                Func<int, string> text = i => r.IsDBNull(i) ? null : r.GetString(i);
                return new MembershipUser(Name, r.GetString(1), new Guid(r.GetString(0)), text(2), text(3), text(4),
                    r.GetBoolean(5), r.GetBoolean(6), r.GetDateTime(7), r.GetDateTime(8), r.GetDateTime(9), r.GetDateTime(10), r.GetDateTime(11));
            }
        }

        /// <summary>
        /// A wrong password only returns false: no failed attempt is counted and the user is never
        /// locked out, whereas SqlMembershipProvider counts failures and locks the user after
        /// maxInvalidPasswordAttempts within the attempt window.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || password == null)
                return false;
            using (var conn = store.Open())
            {
                string appId = store.ApplicationId(conn);
                string userId, stored, format, salt;
                using (var cmd = SQLiteStore.Command(conn, "SELECT UserId, Password, PasswordFormat, PasswordSalt FROM aspnet_Users " +
                    "WHERE LoweredUsername = @p0 AND ApplicationId = @p1 AND IsApproved AND NOT IsLockedOut", username.ToLowerInvariant(), appId))
                using (var r = cmd.ExecuteReader())
                {
                    if (!r.Read())
                        return false;
                    userId = r.GetString(0); stored = r.GetString(1); format = r.GetString(2); salt = r.GetString(3);
                }
                var rowFormat = (MembershipPasswordFormat)Enum.Parse(typeof(MembershipPasswordFormat), format, true);
                if (rowFormat == MembershipPasswordFormat.Encrypted || Encode(password, rowFormat, salt) != stored)
                    return false;
                DateTime now = DateTime.Now;
                SQLiteStore.Execute(conn, "UPDATE aspnet_Users SET LastLoginDate = @p0, LastActivityDate = @p0 WHERE UserId = @p1", now, userId);
                return true;
            }
        }

        static string Encode(string password, MembershipPasswordFormat format, string salt)
        {
            if (format == MembershipPasswordFormat.Clear)
                return password;
            byte[] saltBytes = Convert.FromBase64String(salt), passwordBytes = Encoding.Unicode.GetBytes(password);
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(saltBytes.Concat(passwordBytes).ToArray()));
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword) { throw new NotSupportedException(); }
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string email) { throw new NotSupportedException(); }
        public override int MaxInvalidPasswordAttempts { get { throw new NotSupportedException(); } }
        public override int PasswordAttemptWindow { get { throw new NotSupportedException(); } }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
    }
}
