/*
 * Appends timestamped UTF-8 lines to a log file. The file is opened once in the constructor, in
 * append mode with read sharing, and is closed by Dispose.
 */
using System;
using System.IO;
using System.Text;

namespace Dorrovan.SDK
{
    class FileLogger
    {
        public bool Enabled { get; set; }
        private FileStream _fileLog;
        private bool _disposed;
        public FileLogger(string fileLogName)
        {
            _fileLog = new FileStream(fileLogName, FileMode.Append, FileAccess.Write, FileShare.Read);
            _disposed = false;
        }
        public void Log(string tag, string message)
        {
            // Enabled defaults to false, so nothing is written until it is set. Each line is
            // flushed at once; for example, tag "RX" with message "ok" writes "[<now> RX]:ok"
            // followed by CRLF. Write errors are swallowed.
            if (Enabled)
            {
                try
                {
                    string strMessage = string.Format("[{0} {1}]:{2}\r\n", DateTime.Now.ToString(), tag, message);
                    byte[] log = UTF8Encoding.UTF8.GetBytes(strMessage);
                    _fileLog.Write(log, 0, log.Length);
                    _fileLog.Flush();
                }
                catch { }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool isUser)
        {
            if (!_disposed)
            {
                // Setting the flag first makes repeat calls do nothing. The finalizer passes
                // false, so that path leaves the stream alone.
                _disposed = true;
                if (isUser)
                {
                    _fileLog.Close();
                    _fileLog = null;
                }
            }
        }
        ~FileLogger()
        {
            Dispose(false);
        }
    }
}
