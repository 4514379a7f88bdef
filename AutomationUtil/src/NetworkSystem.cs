/*
 * Sends SMTP mail, maps and clears network shares through net use commands, and finds the local
 * IPv4 address. The two mail methods build the message the same way. They split the To and Cc
 * strings on semicolons, skip empty entries, and attach only files that exist. They differ only in
 * how the SmtpClient is set up. Each operation except the IP lookup runs inside a TraceSystem
 * using block. The share helpers build one command string and pass it to
 * ProcessUtil.RunShellCommand.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using System.Net;
using System.IO.IsolatedStorage;
using System.Net.Sockets;

namespace AutomationUtil
{
    public class NetworkSystem
    {
        public static void SendEmail(string EmailServer, string Id, string Password,
            string EmailFrom, string EmailTo, string EmailCc,
            string Subject, string Content, string[] AttachedFiles, bool UseHtmlFormat)
        {
            using (TraceSystem trc = new TraceSystem("To:" + EmailTo + ", Cc:" + EmailCc + ", Server:" + EmailServer))
            {
                char[] splits = new char[] { ';' };
                // Split keeps empty items, so "a@x;;b@x;" yields four entries, two of them empty,
                // and the loops below skip those. EmailTo itself must be non-null.
                string[] sendTo = EmailTo.Split(splits);
                // A null or empty Cc becomes an empty array, so the Cc loop adds nothing.
                string[] sendCc = (EmailCc == null || EmailCc.Length < 1)
                    ? new string[] { } : EmailCc.Split(splits);

                using (SmtpClient sc = new SmtpClient(EmailServer))
                using (MailMessage mMsg = new MailMessage())
                {
                    mMsg.From = new MailAddress(EmailFrom);
                    mMsg.Subject = Subject;
                    mMsg.Body = Content;
                    mMsg.IsBodyHtml = UseHtmlFormat;

                    foreach (string str in sendTo)
                    {
                        if (str != null && str.Length > 0)
                            mMsg.To.Add(new MailAddress(str));
                    }
                    foreach (string str in sendCc)
                    {
                        if (str != null && str.Length > 0)
                            mMsg.CC.Add(new MailAddress(str));
                    }
                    if (AttachedFiles != null)
                    {
                        foreach (String filename in AttachedFiles)
                        {
                            if (filename != null)
                            {
                                if (filename.Length > 0)
                                {
                                    // Missing files are skipped silently rather than failing the
                                    // send.
                                    if (System.IO.File.Exists(filename))
                                    {
                                        mMsg.Attachments.Add(new Attachment(filename));
                                    }
                                }
                            }
                        }
                    }
                    // Credentials are set only for a non-empty Id; otherwise the client sends
                    // without them.
                    if (Id != null && Id.Length > 0)
                    {
                        sc.Credentials = new NetworkCredential(Id, Password);
                    }
                    sc.Send(mMsg);
                }
            }
        }

        public static void SendGmail(string Id, string Password, string EmailFrom, string EmailTo, string EmailCc,
            string Subject, string Content, string[] AttachedFiles, bool UseHtmlFormat)
        {
            using (TraceSystem trc = new TraceSystem("To:" + EmailTo + ", Cc:" + EmailCc + ", via Gmail"))
            {
                char[] splits = new char[] { ';' };
                string[] sendTo = EmailTo.Split(splits);
                string[] sendCc = (EmailCc == null || EmailCc.Length < 1)
                    ? new string[] { } : EmailCc.Split(splits);

                // The parameterless client takes its host and port from application configuration
                // until they are overwritten below.
                using (SmtpClient sc = new SmtpClient())
                using (MailMessage mMsg = new MailMessage())
                {
                    mMsg.From = new MailAddress(EmailFrom);
                    mMsg.Subject = Subject;
                    mMsg.Body = Content;
                    mMsg.IsBodyHtml = UseHtmlFormat;

                    foreach (string str in sendTo)
                    {
                        if (str != null && str.Length > 0)
                            mMsg.To.Add(new MailAddress(str));
                    }
                    foreach (string str in sendCc)
                    {
                        if (str != null && str.Length > 0)
                            mMsg.CC.Add(new MailAddress(str));
                    }
                    if (AttachedFiles != null)
                    {
                        foreach (String filename in AttachedFiles)
                        {
                            if (filename != null)
                            {
                                if (filename.Length > 0)
                                {
                                    if (System.IO.File.Exists(filename))
                                    {
                                        mMsg.Attachments.Add(new Attachment(filename));
                                    }
                                }
                            }
                        }
                    }
                    // The Gmail host, port and SSL are applied only when an Id is given. With an
                    // empty Id the send uses whatever the default client was created with.
                    if (Id != null && Id.Length > 0)
                    {
                        sc.Credentials = new NetworkCredential(Id, Password);
                        sc.EnableSsl = true;
                        // Port 587 with EnableSsl makes SmtpClient upgrade the connection with
                        // STARTTLS.
                        sc.Port = 587;
                        sc.Host = "smtp.gmail.com";
                    }
                    sc.Send(mMsg);
                }
            }
        }

        public static void NetUseIfRemotePath(string RemotePath, string DomainName, string UserName, string Password)
        {
            using (TraceSystem trc = new TraceSystem("remote path=" + RemotePath))
            {
                string cmd = "";

                // Only UNC paths beginning with two backslashes are mapped. Anything else is
                // logged at Verbose and ignored without an error.
                if (RemotePath == null || !RemotePath.StartsWith(@"\\"))
                {
                    trc.WriteLine(@"invalid remote path", TraceLevel.Verbose);
                    return;
                }

                // Each argument is wrapped in double quotes, so an embedded quote would end its
                // quoted span early and split the command line. Such input is logged and rejected.
                if (ContainsQuote(RemotePath) || ContainsQuote(DomainName) || ContainsQuote(UserName) || ContainsQuote(Password))
                {
                    trc.WriteLine(@"invalid character in net use argument", TraceLevel.Verbose);
                    return;
                }

                if (DomainName != null && DomainName.Length > 0)
                    cmd = "net use " + Quote(RemotePath) + " " + Quote(Password) + " /user:" + Quote(DomainName + @"\" + UserName);
                else
                    cmd = "net use " + Quote(RemotePath) + " " + Quote(Password) + " /user:" + Quote(UserName);

                ProcessUtil.RunShellCommand(cmd);
            }
        }

        private static bool ContainsQuote(string value)
        {
            // A null value counts as quote-free. Quote then turns it into an empty quoted
            // argument, because concatenating null yields an empty string.
            return value != null && value.IndexOf('"') >= 0;
        }

        private static string Quote(string value)
        {
            return "\"" + value + "\"";
        }

        public static void CleanNetUse()
        {
            using (TraceSystem trc = new TraceSystem())
            {
                // The asterisk targets every mapped connection, /d deletes them, and /y answers
                // yes to any confirmation prompt.
                string cmd = "net use * /d /y";
                ProcessUtil.RunShellCommand(cmd);
            }
        }

        /// <summary>
        /// Resolves the machine's own host name and returns the first IPv4 address in the order DNS
        /// lists them.
        /// </summary>
        public static string GetMyFirstIP()
        {
            String strHostName = System.Net.Dns.GetHostName();
            // Then using host name, get the IP address list..
            IPHostEntry ipHost = Dns.GetHostEntry(strHostName);

            foreach (IPAddress ipAddress in ipHost.AddressList)
            {
                // InterNetwork means IPv4, so IPv6 entries are passed over. If there is no IPv4
                // address, the method returns an empty string.
                if (ipAddress.AddressFamily == AddressFamily.InterNetwork)
                    return ipAddress.ToString();
            }
            return "";
        }
    }
}
