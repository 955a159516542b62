/*
 * Appends log entries to one file and keeps it near a fixed size by moving it to a single .bak
 * backup once it grows past 1 MiB. WriteLog is meant as a LoggedEntry handler. It serializes its
 * work with a lock because entries arrive on thread-pool threads.
 */
using System;
using System.IO;

namespace UWPAppTuner
{
    class LoggerWriter
    {
        private readonly string fileName;
        private readonly object syncLock = new object();

        private static readonly int MAX_LOG_SIZE = 1048576; //1MB

        public LoggerWriter(String file)
        {
            fileName = file;
        }

        /// <summary>
        /// Returns true when the next entry starts a fresh file, either because none exists or
        /// because the old one was just moved aside. The caller then leaves out the leading line
        /// break.
        /// </summary>
        private Boolean RotateLog()
        {
            FileInfo info = new FileInfo(fileName);
            if (info.Exists)
            {
                if (info.Length > MAX_LOG_SIZE)
                {
                    String file = fileName + ".bak";
                    // Only one backup is kept: an existing .bak is deleted before the move.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                    File.Move(fileName, file);
                    return true;
                }
                return false;
            }

            return true;
        }

        public void WriteLog(Object sender, String message)
        {
            lock (syncLock)
            {
                try
                {
                    if (RotateLog())
                    {
                        File.AppendAllText(fileName, message);
                    }
                    else
                    {
                        // Each entry is preceded rather than followed by CRLF, so the file has no
                        // trailing line break.
                        File.AppendAllText(fileName, "\r\n" + message);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unable to write to log " + e.ToString());
                }
            }
        }
    }
}
