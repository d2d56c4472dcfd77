/*
 * Holds the in-memory demo state for the account and admin screens. DemoAccount keeps the current
 * plan, its expiry, balance and ledger, and stores its password only as a salted PBKDF2 hash.
 * AdminState gathers the editable settings together with lists of hooks, users, grants and
 * devices, and owns one DemoAccount that it creates itself.
 */
using System;
using System.Collections.Generic;

namespace dramelio
{
    internal sealed class DemoAccount
    {
        private byte[] salt;
        private byte[] passwordHash;
        /// <summary>
        /// Catalogue of purchasable plans. Plans[0] doubles as the basic plan that ExpiryText tests
        /// for, so its position in the array matters.
        /// </summary>
        public static readonly PlanOption[] Plans = {
            new PlanOption("基础版", "免费", 0, 0m, 3, 2, 1, false, false, "文件浏览与本地挂载"),
            new PlanOption("专业月度", "月付", 30, 6m, 8, 6, 4, true, false, "高级云功能，按月使用"),
            new PlanOption("专业年度", "年付", 365, 60m, 12, 10, 6, true, false, "高级云功能，按年使用"),
            new PlanOption("终身会员", "永久", 0, 480m, 20, 16, 12, true, false, "长期使用高级云功能"),
            new PlanOption("轻享终身", "永久", 0, 180m, 6, 4, 2, false, false, "更多连接和挂载额度"),
            new PlanOption("App 专业版", "永久", 0, 120m, 3, 2, 1, false, true, "桌面与移动端专业权益"),
            new PlanOption("组合套餐", "永久", 0, 550m, 20, 16, 12, true, true, "云端和客户端专业权益"),
            new PlanOption("无障碍优惠", "永久", 0, 290m, 20, 16, 12, true, false, "无障碍优惠方案示例") };
        public PlanOption Plan = Plans[1];
        /// <summary>
        /// Set independently of the default plan, so a new account shows an expiry 24 days out.
        /// </summary>
        public DateTime? Expires = DateTime.Today.AddDays(24);
        public string Email = "studio@example.test";
        public string Nickname = "dramelio工作室";
        public bool SignedIn = true, Verified = true, TwoFactor;
        public decimal Balance = 24m;
        public readonly List<string> Ledger = new() { "演示期初余额    +24.00    余额 ¥24.00" };
        public bool Redeemed, ReferralCreated;
        public DateTime? PasswordChanged;

        /// <summary>
        /// With an expiry set, shows the date and a suffix. Without one, Plans[0] shows
        /// basic-entitlement text and any other plan shows long-term validity.
        /// </summary>
        public string ExpiryText => Expires.HasValue ? Expires.Value.ToString("yyyy-MM-dd") + " 到期" : Plan == Plans[0] ? "基础权益" : "长期有效";

        public DemoAccount() => SetPassword("dramelio-Demo-01");

        /// <summary>
        /// Derives a key from the candidate using the stored salt and the same 40000 SHA-256
        /// iterations, then ORs together the XOR of every byte pair. The loop always runs to the
        /// end instead of stopping at the first mismatch, so the comparison time does not depend on
        /// where the bytes differ.
        /// </summary>
        public bool CheckPassword(string value)
        {
            using var derive = new System.Security.Cryptography.Rfc2898DeriveBytes(value, salt, 40000, System.Security.Cryptography.HashAlgorithmName.SHA256);
            var actual = derive.GetBytes(passwordHash.Length);
            var difference = 0;
            for (var i = 0; i < actual.Length; i++) difference |= actual[i] ^ passwordHash[i];
            return difference == 0;
        }

        /// <summary>
        /// A new 16-byte random salt is drawn on every call, so setting the same password twice
        /// stores different hashes. CheckPassword depends on these iteration and hash settings
        /// staying the same as its own.
        /// </summary>
        public void SetPassword(string value)
        {
            using var random = System.Security.Cryptography.RandomNumberGenerator.Create();
            salt = new byte[16];
            random.GetBytes(salt);
            using var derive = new System.Security.Cryptography.Rfc2898DeriveBytes(value, salt, 40000, System.Security.Cryptography.HashAlgorithmName.SHA256);
            passwordHash = derive.GetBytes(32);
        }

        /// <summary>
        /// A plan with zero or negative days clears the expiry. Otherwise the expiry counts from
        /// today, not from the old expiry, so any remaining time is dropped.
        /// </summary>
        public void Apply(PlanOption plan)
        {
            Plan = plan;
            Expires = plan.Days <= 0 ? null : DateTime.Today.AddDays(plan.Days);
        }
    }

    /// <summary>
    /// Mutable bag of demo settings that screens read and write directly. Numeric fields left unset
    /// start at zero.
    /// </summary>
    internal sealed class AdminState
    {
        public string DeviceName = "工作室主机", TempPath = "D:\\dramelio\\Temp", CachePath = "D:\\dramelio\\Cache", Eviction = "最近最少使用", Channel = "正式版", UpdateProxy = "", BlockedApps = "", CertSource = "证书文件", CertificateLabel = "演示证书.pem", PrivateKeyLabel = "演示密钥.key";
        public int StartDelay, DownloadLimit, UploadLimit, UploadDelay, CacheSeconds = 60, CacheGB = 8, ServerPort = 19798, MaxPreprocess = 2, MaxUploads = 3;
        /// <summary>
        /// The largest file, in MiB, that an uploaded folder takes in.
        /// </summary>
        public int MaxMB = 4096;
        public bool Https, PersistCache = true, DavEnabled;
        public string Ignored = ".tmp, .part";
        public readonly List<string> Priority = new() { "挂载写入", "备份", "复制任务", "远程上传" };
        public readonly List<Hook> Hooks = new();
        public readonly DemoAccount Account = new();
        public bool AccountAccess = true, AccountReadOnly, GuestAccess, GuestReadOnly = true, DavLog;
        public Entry AccountRoot, GuestRoot;
        public readonly List<DavUser> DavUsers = new();
        public readonly List<ApiGrant> Grants = new();
        public readonly List<ClientDevice> Devices = new()
        {
            new ClientDevice { Name = "工作室主机", Platform = "Windows", Address = "192.0.2.10", Version = "2.0", Current = true, Seen = DateTime.Now },
            new ClientDevice { Name = "归档工作站", Platform = "Windows", Address = "192.0.2.21", Version = "1.0", Seen = DateTime.Now.AddMinutes(-18) }
        };
    }
}
