/*
 * Appends timestamped, UTF-8 lines to a log file while Enabled is true. The file is opened for
 * appending at construction and stays open until Dispose closes it.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace Dorrovan.SDK2
{
    internal class FileLogger
    {
        private FileStream _fileLog;
        private bool _disposed;
        /// <summary>
        /// Starts false, so nothing is written until a caller turns logging on.
        /// </summary>
        public bool Enabled { get; set; }

        public FileLogger(string fileLogName)
        {
            // FileShare.Read lets other processes read the log while it is open but not write to
            // it. The constructor throws if the file cannot be opened.
            this._fileLog = new FileStream(fileLogName, FileMode.Append, FileAccess.Write, FileShare.Read);
            this._disposed = false;
        }

        public void Log(string tag, string message)
        {
            if (this.Enabled)
            {
                try
                {
                    // Each write is flushed immediately, so lines survive a crash. Write errors
                    // are ignored, including writes after Dispose has nulled the stream.
                    string s = string.Format("[{0} {1}]:{2}\r\n", DateTime.Now.ToString(), tag, message);
                    byte[] bytes = Encoding.UTF8.GetBytes(s);
                    this._fileLog.Write(bytes, 0, bytes.Length);
                    this._fileLog.Flush();
                }
                catch
                {
                }
            }
        }

        public void Dispose()
        {    
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the first call does any work. On the finalizer path (isUser false) the stream is
        /// left alone, because it may already have been finalized.
        /// </summary>
        private void Dispose(bool isUser)
        {
            if (!this._disposed)
            {
                this._disposed = true;
                if (isUser)
                {
                    this._fileLog.Close();
                    this._fileLog = null;
                }
            }
        }

        ~FileLogger()
        {
            this.Dispose(false);
        }
    }
}
