using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net.Appender;
using log4net.Core;

namespace Brimeto.Logging
{
    /// <summary>
    /// Creates a rolling log file. Log lines are queued and written after a short interval, or at once
    /// when the queue reaches a quarter of the max size. Existing log lines are removed by replacing them with newly
    /// written lines. The only requirements are to set the file path and layout.
    /// </summary>
    public class RollingLineFileAppender : AppenderSkeleton
    {
        /// <summary>
        /// When writing log files, only write if the size will not exceed the maximum file size.
        /// If exceeded, any current writes are held, the log is then rewritten without the oldest lines
        /// then the current writes are merged into the end of the file, the file length is then changed to remove those lines
        /// that may have have exceeded the maximum file size.
        /// </summary>
        const int _logWriteMultiplier = 4;
        /// <summary>
        /// Milliseconds before queued lines are written. With a 20 MB maximum, a quarter is
        /// 5,242,880 bytes, and a new line that would push the queue past that writes the queue at
        /// once.
        /// </summary>
        const int _logWriteInterval = 1000;

        /// <summary>
        ///  Timer performance
        /// </summary>
        private Stopwatch _timer = new Stopwatch();  // Total time spent logging
        private long _timeTakenMS;
        private bool _isInitialised = false;

        /// <summary>
        /// Use a queue, since writes are synchronous and its very rare unless at initialisation the inflow of logs
        /// is faster than the speed of the log writes. Also gives space for an asynchronous implementation.
        /// Improved by using FIFO queue and splitting the processing.
        /// </summary>
        private ConcurrentQueue<byte[]> _logQueue;
        private Task _logQueueTask = null;
        /// <summary>
        /// There is at most one pending timer. It is one-shot and is cleared when it fires.
        /// </summary>
        private Timer _logQueueWriteTimer = null;
        private object _logQueueWriteSync = new object();
        /// <summary>
        /// Rewrites run one at a time: an append that finds no running task can rewrite at the same
        /// moment as a task the timer has just started, and both move the same streams.
        /// </summary>
        private readonly object _logRewriteSync = new object();
        private int _bytesInQueue;


        private FileStream _logStreamRead;
        private BinaryReader _binaryReader;
        private FileStream _logStreamWrite;
        private bool _isClosed = true;
        /// <summary>
        /// The maximum size in bytes, computed once when the file is opened, for example 20 MB
        /// gives 20 × 1024 × 1024 = 20,971,520.
        /// </summary>
        private int _maxFileSizeBytes;

        /// <summary>
        /// Gets or sets the maximum size that the output file is allowed to reach.
        /// When the file reaches this size the oldest lines are removed.
        /// </summary>
        public int MaximumFileSizeMB { get; set; } = 20;
        public String File { get; set; }
        public Boolean AppendToFile { get; set; }


        public RollingLineFileAppender()
        {
            _logQueueWriteSync = new ManualResetEventSlim(false);
        }

        /// <summary>
        /// The time taken by each append is added to _timeTakenMS.
        /// </summary>
        protected override void Append(LoggingEvent loggingEvent)
        {
            _timer.Restart();
            PerformAppend(loggingEvent);
            _timer.Stop();

            _timeTakenMS += _timer.ElapsedMilliseconds;
        }

        protected override void OnClose()
        {
            // This takes the same lock that appends use, so no line is queued while the file is
            // closing.
            lock (_logQueueWriteSync)
            {
                _isClosed = true;
                if (_logQueueTask != null)
                {
                    // The writer task is waited on before the final write, so two writes never run
                    // on the streams at once.
                    var task = _logQueueTask;
                    _logQueueTask = null;
                    task.Wait();
                    task.Dispose();
                }
                if (_logQueue != null)
                {
                    // The footer goes through the queue, so it is written after every line still
                    // waiting.
                    byte[] footerBytes = Encoding.UTF8.GetBytes(Layout.Footer ?? String.Empty);
                    _logQueue.Enqueue(footerBytes);
                    _bytesInQueue += footerBytes.Length;
                    lock (_logRewriteSync) OnRewriteLog();

                }
                // The references are cleared before the streams are closed, so a later write finds
                // null and returns early.
                var br = _binaryReader;
                var lsr = _logStreamRead;
                var lsw = _logStreamWrite;
                _binaryReader = null;
                _logStreamRead = null;
                _logStreamWrite = null;
                if (br != null)
                {
                    br.Close();
                    br.Dispose();
                }
                if (lsr != null)
                {
                    lsr.Close();
                    lsr.Dispose();
                }
                if (lsw != null)
                {
                    lsw.Close();
                    lsw.Dispose();
                }
                base.OnClose();
            }
        }

        private bool OpenFileIfClosed()
        {
            // After a successful open this always returns true. After a failure, the open is tried
            // again on each append.
            if (_isInitialised) return true;

            try
            {
                var directory = Path.GetDirectoryName(File);
                // A bare file name has no directory part; it is opened in the current directory.
                if (directory != String.Empty && !Directory.Exists(directory))
                    Directory.CreateDirectory(directory);
                FileStream logStreamRead = null;
                FileStream logStreamWrite = null;
                if (AppendToFile)
                {
                    // The write stream allows readers, and the read stream opened below allows
                    // writers, so both handles can stay open on one file.
                    logStreamWrite = new FileStream(File, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
                }
                else
                {
                    logStreamWrite = new FileStream(File, FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                // New bytes are written at the end, and in Create mode the end is the start.
                logStreamWrite.Seek(0, SeekOrigin.End);
                // The read stream is opened after the write stream, so the file already exists.
                logStreamRead = new FileStream(File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                _binaryReader = new BinaryReader(logStreamRead);
                _logStreamRead = logStreamRead;
                _logStreamWrite = logStreamWrite;
                _maxFileSizeBytes = MaximumFileSizeMB * 1024 * 1024;
                _isClosed = false;
                _isInitialised = true;
                return true;
            }
            catch (Exception)
            {
            }
            _logStreamRead = null;
            _logStreamWrite = null;
            // On failure nothing is kept open and the event is dropped.
            return false;
        }

        private void PerformAppend(LoggingEvent loggingEvent)
        {
            if (!OpenFileIfClosed()) return;
            if (_isClosed) return;
            var logString = String.Empty;
            // If the lock is held, for example during OnClose, this event is dropped instead of
            // blocking.
            if (!Monitor.TryEnter(_logQueueWriteSync)) return;
            try
            {
                if (_logQueue == null)
                {
                    _logQueue = new ConcurrentQueue<byte[]>();
                    // The header goes only in front of the first event, because the queue is created
                    // only once.
                    logString = Layout.Header;
                }

                logString += this.RenderLoggingEvent(loggingEvent);
                byte[] logStringBytes = Encoding.UTF8.GetBytes(logString);
                // A line that would take the queue past a quarter of the maximum file size writes the
                // queue now instead of waiting for the timer.
                if ((_bytesInQueue + logStringBytes.Length) > (_maxFileSizeBytes / _logWriteMultiplier))
                {
                    // Clear any writes in progress, then queue our log string
                    Task t = _logQueueTask;
                    if (t == null || t.IsCompleted)
                    {
                        lock (_logRewriteSync) OnRewriteLog();
                    }
                    else
                    {
                        // If the writer task is still running, this waits for it, because that task
                        // drains the same queue.
                        t.Wait();
                    }
                    _logQueue.Enqueue(logStringBytes);
                    _bytesInQueue += logStringBytes.Length;
                    StartTimer();
                }
                else
                {
                    _logQueue.Enqueue(logStringBytes);
                    _bytesInQueue += logStringBytes.Length;
                    // Write after 1 second or once a quarter of the maximum file size is queued
                    StartTimer();

                }
            }
            finally
            {
                Monitor.Exit(_logQueueWriteSync);
            }
        }

        /// <summary>
        /// Write to the log file, optimised to assume that queued lines are
        /// barely exceeding the maximum allowed filesize.
        /// </summary>
        private void OnRewriteLog()
        {
            // Local copies are taken, so a close that clears the fields makes this method return,
            // not fail partway.
            var logStreamRead = _logStreamRead;
            var logStreamWrite = _logStreamWrite;
            if (logStreamRead == null || logStreamWrite == null) return;
            byte[] lineBytes = null;
            byte[] existingBytes = null;
            byte[] newBytes = null;
            long length = 0;
            long removeLength = 0;
            var existingLength = 0;
            var numLines = 0;
            var continueLoop = true;
            // Only lines already in the queue are drained. Once they are all taken, they have been
            // joined into one buffer, in order; lines queued meanwhile wait for the next write.
            numLines = _logQueue.Count;
            while (continueLoop)
            {
                if (numLines > 0)
                {
                    if (!_logQueue.TryDequeue(out lineBytes)) continue;
                    _bytesInQueue -= lineBytes.Length;
                }

                if (numLines == 0)
                {
                    continueLoop = false;
                }
                else
                {
                    if (existingBytes != null) existingLength = existingBytes.Length;
                    else existingLength = 0;
                    newBytes = new byte[existingLength + lineBytes.Length];
                    if (existingBytes != null)
                        Buffer.BlockCopy(existingBytes, 0, newBytes, 0, existingBytes.Length);
                    Buffer.BlockCopy(lineBytes, 0, newBytes, existingLength, lineBytes.Length);
                    existingBytes = newBytes;
                    numLines--;
                }
            }

            if (existingBytes == null || existingBytes.Length == 0)
                return;
            length = logStreamWrite.Length;
            removeLength = 0;
            // The oldest lines are removed only when the new bytes would make the file larger than
            // the maximum.
            if ((length + existingBytes.Length) > _maxFileSizeBytes)
            {
                logStreamRead.Seek(0, SeekOrigin.Begin);
                // Whole lines are skipped until at least as many bytes as the new data have been
                // read. For 100 new bytes and 60-byte lines, two lines (120 bytes) are removed.
                while (logStreamRead.Position < (existingBytes.Length))
                {
                    removeLength += ReadLine(_binaryReader);
                }
                logStreamWrite.Seek(0, SeekOrigin.Begin);
                // The rest of the file after the removed lines is shifted to the start.
                logStreamRead.CopyTo(logStreamWrite);

                // The tail left behind by the shift is cut off, and the new bytes are then
                // appended at the end.
                logStreamWrite.SetLength(length - removeLength);
                logStreamWrite.Seek(0, SeekOrigin.End);
            }
            logStreamWrite.Write(existingBytes, 0, existingBytes.Length);
            logStreamWrite.Flush();
        }

        /// <summary>
        /// Returns the number of bytes read, including the '\n'. Bytes are read one at a time, so
        /// a character of several bytes counts each of them.
        /// </summary>
        private int ReadLine(BinaryReader binaryReader)
        {
            int chars = 0;
            char c = '\0';
            bool loop = true;
            while (loop)
            {
                c = (char)binaryReader.ReadByte();
                if (c == '\n')
                {
                    loop = false;
                }
                chars++;
            }
            return chars;
        }
        private void StartTimer()
        {
            // A timer that is already pending covers this line too, so appends within one interval
            // share one write.
            if (_logQueueWriteTimer != null) return;
            _logQueueWriteTimer = new Timer((state) =>
            {
                StartTask();
            }, null, _logWriteInterval, -1);
        }
        private void StopTimer()
        {
            var timer = _logQueueWriteTimer;
            _logQueueWriteTimer = null;
            if (timer == null) return;
            timer.Dispose();
        }
        private void StartTask()
        {
            StopTimer();
            var task = _logQueueTask;
            // If a write is still running, no second one is started. Lines queued meanwhile wait
            // for the next timer or the size threshold.
            if (task != null && !task.IsCompleted) return;
            if (task != null)
            {
                task.Dispose();
                _logQueueTask = null;
            }
            // Writing runs on a task, so the timer callback returns at once.
            task = new Task(() => { lock (_logRewriteSync) OnRewriteLog(); });
            task.Start();
            _logQueueTask = task;
        }

    }

}
