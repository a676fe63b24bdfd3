/*
 * Stand-in for the FTP client library that SecureDir uses, with just the members that its form
 * calls. The FTP work is handed on to FluentFTP: CommandSent is raised for each command sent to the
 * server, TransferCompleteEx after each Put.
 */
using System;
using System.Net;
using FluentFTP;
using FluentFTP.Exceptions;

namespace EnterpriseDT.Net.Ftp
{
    public delegate void FTPMessageHandler(object sender, FTPMessageEventArgs e);

    public delegate void TransferHandler(object sender, TransferEventArgs e);

    public class FTPMessageEventArgs : EventArgs
    {
        private string message;

        public FTPMessageEventArgs(string message)
        {
            this.message = message;
        }

        public string Message
        {
            get { return message; }
        }
    }

    public class TransferEventArgs : EventArgs
    {
        private string localFilePath;
        private string remoteFilename;

        public TransferEventArgs(string localFilePath, string remoteFilename)
        {
            this.localFilePath = localFilePath;
            this.remoteFilename = remoteFilename;
        }

        public string LocalFilePath
        {
            get { return localFilePath; }
        }

        public string RemoteFilename
        {
            get { return remoteFilename; }
        }
    }

    public class FTPClient
    {
        private const string CommandPrefix = "Command:  ";
        private FtpClient client;
        private string remoteHost;

        public event FTPMessageHandler CommandSent;

        public event TransferHandler TransferCompleteEx;

        public string RemoteHost
        {
            get { return remoteHost; }
            set { remoteHost = value; }
        }

        /// <summary>
        /// Prepares the connection to RemoteHost; FluentFTP opens it together with the login.
        /// </summary>
        public void Connect()
        {
            client = new FtpClient(remoteHost);
            client.LegacyLogger = Log;
        }

        /// <summary>
        /// Connects and logs in; throws when the server refuses either.
        /// </summary>
        public void Login(string user, string password)
        {
            client.Credentials = new NetworkCredential(user, password);
            client.Connect();
        }

        public void ChDir(string dir)
        {
            client.SetWorkingDirectory(dir);
        }

        public void Put(string localPath, string remoteFile)
        {
            if (client.UploadFile(localPath, remoteFile) != FtpStatus.Success)
                throw new FtpException("Upload von " + localPath + " fehlgeschlagen.");
            if (TransferCompleteEx != null)
                TransferCompleteEx(this, new TransferEventArgs(localPath, remoteFile));
        }

        public void Delete(string remoteFile)
        {
            client.DeleteFile(remoteFile);
        }

        /// <summary>
        /// Ends the session; does nothing when the client is not connected.
        /// </summary>
        public void Quit()
        {
            if (client != null && client.IsConnected)
                client.Disconnect();
        }

        private void Log(FtpTraceLevel level, string message)
        {
            if (CommandSent != null && message.StartsWith(CommandPrefix))
                CommandSent(this, new FTPMessageEventArgs(message.Substring(CommandPrefix.Length)));
        }
    }
}
