/*
 * Holds one process-wide SftpClient built from the arguments of the first GetInstance call; later
 * calls return that same object and ignore their own arguments. GetSftpClient connects lazily,
 * opening the session only when the client is not already connected, so callers may ask for the
 * client before each use without reconnecting.
 */
using Renci.SshNet;

namespace InfoCollect
{
    public partial class SftpClientSingleton
    {
        private static readonly object SftpLock = new object();
        private static volatile SftpClientSingleton _instance;
        private SftpClient _sftp;
        private string log_filePath;

        private SftpClientSingleton(string remoteIp, int port, string username, string password, string logFilePath)
        {
            _sftp = new SftpClient(remoteIp, port, username, password);
            log_filePath = logFilePath;
        }

        public SftpClient GetSftpClient()
        {
            if (!_sftp.IsConnected)
            {
                _sftp.Connect();
            }

            return _sftp;
        }
        public static SftpClientSingleton GetInstance(string remoteIp, int port, string username, string password, string logFilePath)
        {
            if (_instance == null)
            {
                lock (SftpLock)
                {
                    // The second check inside the lock stops two racing threads from each building
                    // an instance.
                    if (_instance == null)
                    {
                        _instance = new SftpClientSingleton(remoteIp, port, username, password, logFilePath);
                    }
                }
            }

            return _instance;
        }

    }

}
