/*
 * Appends timestamped lines to per-day text files, with a general log under Log and a separate API
 * log under Log/API in the working directory, and removes old files from both folders. Each public
 * writer formats its message, adds it to the matching queue under that queue's lock, then starts a
 * background task that drains the queue into the file named for the current day. Calls return
 * before the line reaches disk. ClearLog runs on its own and deletes files older than the
 * configured number of days.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SelraNor.Data;

namespace SelraNor.Helpers
{
    public static class LogHelper
    {
        /// <summary>
        /// Pending general-log lines in arrival order; the queue object also serves as the lock for
        /// both enqueueing and draining.
        /// </summary>
        private static Queue<string> logQueue = new Queue<string>();
        private static Queue<string> apiQueue = new Queue<string>();
        /// <summary>
        /// Set while a drain of logQueue is running; read and written only inside the logQueue
        /// lock.
        /// </summary>
        private static bool logWriting = false;
        private static bool apiWriting = false;

        private static void WriteLog()
        {

            Task.Run(() =>
            {
                // Callers enqueue under the same lock, so one writer at a time drains the queue and
                // a message added meanwhile waits and is written by its own call. A failed write
                // keeps its messages queued for the next call.
                lock (logQueue)
                {
                    if (logWriting) return;
                    logWriting = true;
                    try
                    {
                        string path = Path.Combine(Environment.CurrentDirectory, "Log");
                        // The file name comes from the date when the drain runs, not when the
                        // message was queued, so a line queued just before midnight but drained
                        // after it lands in the next day's file.
                        string filename = $"log_{DateTime2.Now:yyyy-MM-dd}.txt";
                        string filePath = Path.Combine(path, filename);
                        if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                        // Opens in append mode and creates the file if it is absent, so lines from
                        // earlier drains and earlier runs are kept.
                        var sw = new StreamWriter(filePath, true);
                        try
                        {
                            // Writes everything queued so far, so one open of the file can cover
                            // the messages of several calls.
                            while (logQueue.Count > 0)
                            {
                                sw.WriteLine(logQueue.Dequeue());
                            }
                        }
                        finally
                        {
                            sw.Close();
                            sw.Dispose();
                        }
                    }
                    finally
                    {
                        logWriting = false;
                    }
                }
            });
        }
        public static void WriteLine(string message)
        {

            // Produces lines like "[dd/MM/yyyy] [HH:mm:ss] [INFO] : text"; Exception and Warning
            // differ only in the tag.
            var msg = $"[{DateTime2.Now:dd/MM/yyyy}] [{DateTime2.Now:HH:mm:ss}] [INFO] : {message}";
            // Enqueues under the lock so the queue is not changed while a drain of it is running.
            lock (logQueue) logQueue.Enqueue(msg);
            WriteLog();
        }
        public static void Exception(string message)
        {
            var msg = $"[{DateTime2.Now:dd/MM/yyyy}] [{DateTime2.Now:HH:mm:ss}] [EXCEPTION] : {message}";
            lock (logQueue) logQueue.Enqueue(msg);
            WriteLog();
        }
        public static void Warning(string message)
        {
            var msg = $"[{DateTime2.Now:dd/MM/yyyy}] [{DateTime2.Now:HH:mm:ss}] [WARNING] : {message}";
            lock (logQueue) logQueue.Enqueue(msg);
            WriteLog();
        }

        private static void WriteApi()
        {
            Task.Run(() =>
            {
                // Same locking as WriteLog.
                lock (apiQueue)
                {
                    if (apiWriting) return;
                    apiWriting = true;
                    try
                    {
                        // API lines go to a subfolder of Log and use the same per-day file name as
                        // the general log.
                        string path = Path.Combine(Environment.CurrentDirectory, "Log", "API");
                        string filename = $"log_{DateTime2.Now:yyyy-MM-dd}.txt";
                        string filePath = Path.Combine(path, filename);
                        if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                        var sw = new StreamWriter(filePath, true);
                        try
                        {
                            while (apiQueue.Count > 0)
                            {
                                sw.WriteLine(apiQueue.Dequeue());
                            }
                        }
                        finally
                        {
                            sw.Close();
                            sw.Dispose();
                        }
                    }
                    finally
                    {
                        apiWriting = false;
                    }
                }
            });
        }

        public static void API_WriteLine(string message)
        {
            // Same line format as WriteLine, sent to the API queue and folder.
            var msg = $"[{DateTime2.Now:dd/MM/yyyy}] [{DateTime2.Now:HH:mm:ss}] [INFO] : {message}";
            lock (apiQueue) apiQueue.Enqueue(msg);
            WriteApi();
        }

        public static void API_Exception(string message)
        {
            var msg = $"[{DateTime2.Now:dd/MM/yyyy}] [{DateTime2.Now:HH:mm:ss}] [EXCEPTION] : {message}";
            lock (apiQueue) apiQueue.Enqueue(msg);
            WriteApi();
        }

        public static void ClearLog()
        {

            Task.Run(() =>
            {
                // The 365-day default holds when the setting cannot be read, because any exception
                // from Config is swallowed.
                int keep = 365;
                try
                {
                    keep = Config.GetInt("Environment", "LogKeepDays");
                } catch { }

                // A value of zero or below turns pruning off entirely.
                if (keep < 1) return;

                try
                {
                    string path = Path.Combine(Environment.CurrentDirectory, "Log");
                    string[] files = Directory.GetFiles(path);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = Path.GetFileName(files[i]);
                        // Characters 4 to 13 of a name like log_yyyy-MM-dd.txt are the date part,
                        // which parses to midnight of that day.
                        var namePart = file.Substring(4, 10);
                        var date = DateTime.Parse(namePart);
                        // Only whole days count: with keep at 30, a file 31 days old is deleted,
                        // while one 30 days and some hours old is kept.
                        if (DateTime2.Now.Subtract(date).Days > keep) File.Delete(files[i]);
                    }
                }
                catch { }

                // The API folder is pruned in its own try, so a failure while pruning the general
                // folder does not stop it.
                try
                {
                    string path = Path.Combine(Environment.CurrentDirectory, "Log", "API");
                    string[] files = Directory.GetFiles(path);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string file = Path.GetFileName(files[i]);
                        var namePart = file.Substring(4, 10);
                        var date = DateTime.Parse(namePart);
                        if (DateTime2.Now.Subtract(date).Days > keep) File.Delete(files[i]);
                    }
                }
                catch { }

            });

        }
    }
}
