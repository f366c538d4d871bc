// Stand-in for Indy for .NET's Indy.Sockets.POP3 client, which no package registry serves. Only the members that
// DrabeTra's mail scan calls are here; the POP3 work is handed to MailKit's Pop3Client. Connect logs in, as Indy's does.
using System;
using MailKit.Net.Pop3;
using MailKit.Security;

namespace Indy.Sockets
{
    public class POP3 : IDisposable
    {
        private Pop3Client client;

        public string Host;
        public int Port;
        public string Username;
        public string Password;

        public void Connect()
        {
            Disconnect();
            client = new Pop3Client();
            client.Connect(Host, Port, SecureSocketOptions.None);
            client.Authenticate(Username, Password);
        }

        /// <summary>The number of messages in the mailbox.</summary>
        public int CheckMessages()
        {
            return client.GetMessageCount();
        }

        public void Disconnect()
        {
            if (client != null && client.IsConnected)
            {
                client.Disconnect(true);
            }
        }

        public void Dispose()
        {
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }
    }
}
