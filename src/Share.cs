/*
 * Holds one published share: the drive it came from, a copied entry tree, an access code and an
 * optional expiry.
 */
using System;
using System.IO.Compression;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.TextFormatting;

namespace dramelio
{
    sealed class Share
    {
        public Drive Drive;
        public Entry Contents;
        public string Id, Name, Code;
        public DateTime? Expires;
        public bool Revoked;
        public DateTime Created = DateTime.Now;
        public string Url => "https://dramelio.example.test/s/" + Id;
        /// <summary>
        /// Revoked wins over expiry; a null Expires never expires, and any other date counts as
        /// expired once it is earlier than the current time.
        /// </summary>
        public string Status => Revoked ? "已撤销" : Expires is { } d && d < DateTime.Now ? "已过期" : "有效";
    }
}
