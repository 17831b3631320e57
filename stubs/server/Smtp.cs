// Stand-in for the restaurant's mail server: SMTP with STARTTLS (a self-signed certificate this machine is
// made to trust) and AUTH LOGIN/PLAIN; each accepted message is written to the mailbox folder as a .eml file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace CyviDorServer
{
    /// <summary>
    /// Runs an SMTP server on loopback. Start binds an IPv4 listener (port 0 is resolved to the
    /// real free port) and then tries IPv6 on the same port. Each listener's Accept loop hands
    /// every connection to its own Session task until Stop cancels the shared token and stops the
    /// listeners. A session works as a small state machine: EHLO offers STARTTLS before encryption
    /// and AUTH only after it, MAIL needs a signed-in user, RCPT needs MAIL, DATA needs a
    /// recipient, and STARTTLS clears the user and envelope. Each stored message gets
    /// X-Envelope-From, X-Recipients and X-Authenticated-User lines ahead of its text. The
    /// certificate is made again when it is missing or expires within a day.
    /// </summary>
    class SmtpServer
    {
        readonly Dictionary<string, string> accounts;
        readonly string mailbox;
        readonly X509Certificate2 certificate;
        readonly List<TcpListener> listeners = new List<TcpListener>();
        readonly CancellationTokenSource stop = new CancellationTokenSource();

        public SmtpServer(JsonArray accounts, string mailboxDir)
        {
            this.accounts = accounts.ToDictionary(a => (string)a["user"], a => (string)a["password"], StringComparer.OrdinalIgnoreCase);
            mailbox = Path.GetFullPath(mailboxDir);
            Directory.CreateDirectory(mailbox);
            certificate = Certificate(Path.Combine(Path.GetDirectoryName(mailbox), "smtp-localhost.pfx"));
        }

        // The certificate is kept beside the mailbox so that it is made trusted (CurrentUser Root store) only once.
        static X509Certificate2 Certificate(string path)
        {
            X509Certificate2 cert = File.Exists(path) ? X509CertificateLoader.LoadPkcs12FromFile(path, null) : null;
            if (cert == null || cert.NotAfter < DateTime.Now.AddDays(1))
            {
                using RSA rsa = RSA.Create(2048);
                // A name of its own: trust anchors are looked up by subject, and other "CN=localhost" certificates in the store hide it.
                var req = new CertificateRequest("CN=localhost, OU=CyviDor SMTP " + Guid.NewGuid().ToString("N"), rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var san = new SubjectAlternativeNameBuilder();
                san.AddDnsName("localhost");
                san.AddIpAddress(IPAddress.Loopback);
                san.AddIpAddress(IPAddress.IPv6Loopback);
                req.CertificateExtensions.Add(san.Build());
                req.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                req.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, true));
                req.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                using X509Certificate2 made = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(5));
                File.WriteAllBytes(path, made.Export(X509ContentType.Pkcs12));
                cert = X509CertificateLoader.LoadPkcs12FromFile(path, null);
            }
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            if (store.Certificates.Find(X509FindType.FindByThumbprint, cert.Thumbprint, false).Count == 0)
                store.Add(X509CertificateLoader.LoadCertificate(cert.RawData));
            return cert;
        }

        /// <summary>Listens on localhost (IPv4 and, when possible, IPv6); port 0 picks a free port. Returns the port.</summary>
        public int Start(int port)
        {
            var v4 = new TcpListener(IPAddress.Loopback, port);
            v4.Start();
            listeners.Add(v4);
            port = ((IPEndPoint)v4.LocalEndpoint).Port;
            try
            {
                var v6 = new TcpListener(IPAddress.IPv6Loopback, port);
                v6.Start();
                listeners.Add(v6);
            }
            catch (SocketException) { }
            foreach (var l in listeners)
                _ = Accept(l);
            return port;
        }

        public void Stop()
        {
            stop.Cancel();
            foreach (var l in listeners) l.Stop();
        }

        async Task Accept(TcpListener listener)
        {
            while (!stop.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(stop.Token); }
                catch (Exception) { return; }
                _ = Session(client);
            }
        }

        async Task Session(TcpClient client)
        {
            using (client)
            {
                Stream stream = client.GetStream();
                // Latin-1 keeps every byte of the message as it came.
                var reader = new StreamReader(stream, Encoding.Latin1, false, 1);
                var writer = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
                bool tls = false;
                string user = null, from = null;
                var recipients = new List<string>();
                try
                {
                    await writer.WriteLineAsync("220 localhost CyviDor SMTP stand-in ready");
                    string line;
                    while ((line = await reader.ReadLineAsync(stop.Token)) != null)
                    {
                        string verb = line.Split(' ')[0].ToUpperInvariant();
                        string arg = line.Length > verb.Length ? line.Substring(verb.Length + 1).Trim() : "";
                        switch (verb)
                        {
                            case "EHLO":
                            case "HELO":
                                from = null; recipients.Clear();
                                await writer.WriteLineAsync("250-localhost greets " + arg);
                                await writer.WriteLineAsync(tls ? "250-AUTH LOGIN PLAIN" : "250-STARTTLS");
                                await writer.WriteLineAsync("250 SIZE 10485760");
                                break;
                            case "STARTTLS":
                                if (tls) { await writer.WriteLineAsync("503 5.5.1 TLS already active"); break; }
                                await writer.WriteLineAsync("220 2.0.0 Ready to start TLS");
                                var ssl = new SslStream(stream);
                                await ssl.AuthenticateAsServerAsync(certificate);
                                stream = ssl; tls = true; user = null; from = null; recipients.Clear();
                                reader = new StreamReader(stream, Encoding.Latin1, false, 1);
                                writer = new StreamWriter(stream, Encoding.Latin1) { NewLine = "\r\n", AutoFlush = true };
                                break;
                            case "AUTH":
                                if (!tls) { await writer.WriteLineAsync("538 5.7.11 Encryption required for requested authentication mechanism"); break; }
                                string[] a = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                                string name = null, password = null;
                                if (a.Length > 0 && a[0].ToUpperInvariant() == "PLAIN")
                                {
                                    string plain = a.Length > 1 ? a[1] : await Ask(writer, reader, "");
                                    string[] p = Decode(plain).Split('\0');
                                    if (p.Length == 3) { name = p[1]; password = p[2]; }
                                }
                                else if (a.Length > 0 && a[0].ToUpperInvariant() == "LOGIN")
                                {
                                    name = Decode(a.Length > 1 ? a[1] : await Ask(writer, reader, "VXNlcm5hbWU6"));
                                    password = Decode(await Ask(writer, reader, "UGFzc3dvcmQ6"));
                                }
                                else { await writer.WriteLineAsync("504 5.5.4 Unrecognized authentication type"); break; }
                                if (name != null && accounts.TryGetValue(name, out string expected) && expected == password)
                                {
                                    user = name;
                                    await writer.WriteLineAsync("235 2.7.0 Authentication successful");
                                }
                                else await writer.WriteLineAsync("535 5.7.8 Authentication credentials invalid");
                                break;
                            case "MAIL":
                                if (user == null) { await writer.WriteLineAsync("530 5.7.0 Authentication required"); break; }
                                from = Address(arg);
                                recipients.Clear();
                                await writer.WriteLineAsync("250 2.1.0 OK");
                                break;
                            case "RCPT":
                                if (from == null) { await writer.WriteLineAsync("503 5.5.1 MAIL first"); break; }
                                recipients.Add(Address(arg));
                                await writer.WriteLineAsync("250 2.1.5 OK");
                                break;
                            case "DATA":
                                if (recipients.Count == 0) { await writer.WriteLineAsync("503 5.5.1 RCPT first"); break; }
                                await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                                var data = new StringBuilder();
                                string l;
                                while ((l = await reader.ReadLineAsync(stop.Token)) != null && l != ".")
                                    data.Append(l.StartsWith("..") ? l.Substring(1) : l).Append("\r\n");
                                string id = DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
                                string head = $"X-Envelope-From: {from}\r\nX-Recipients: {string.Join(", ", recipients)}\r\nX-Authenticated-User: {user}\r\n";
                                Directory.CreateDirectory(mailbox);
                                await File.WriteAllTextAsync(Path.Combine(mailbox, id + ".eml"), head + data, Encoding.Latin1);
                                from = null; recipients.Clear();
                                await writer.WriteLineAsync("250 2.0.0 OK queued as " + id);
                                break;
                            case "RSET":
                                from = null; recipients.Clear();
                                await writer.WriteLineAsync("250 2.0.0 OK");
                                break;
                            case "NOOP":
                                await writer.WriteLineAsync("250 2.0.0 OK");
                                break;
                            case "QUIT":
                                await writer.WriteLineAsync("221 2.0.0 Bye");
                                return;
                            default:
                                await writer.WriteLineAsync("502 5.5.2 Command not recognized");
                                break;
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        static async Task<string> Ask(StreamWriter writer, StreamReader reader, string prompt)
        {
            await writer.WriteLineAsync("334 " + prompt);
            return await reader.ReadLineAsync() ?? "";
        }

        static string Decode(string b64)
        {
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(b64.Trim())); }
            catch (FormatException) { return ""; }
        }

        static string Address(string arg)
        {
            int s = arg.IndexOf('<'), e = arg.IndexOf('>');
            return s >= 0 && e > s ? arg.Substring(s + 1, e - s - 1) : arg.Substring(arg.IndexOf(':') + 1).Trim();
        }
    }
}
