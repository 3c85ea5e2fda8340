/*
 * Replays recorded GNSS data from a stream as framed blocks, each made of a 2-byte length, a
 * 4-byte millisecond offset and then the payload. Open resets the counters and the timer, so each
 * replay starts afresh. OnReadData then reads one block per call. Unless fast replay is set, it
 * waits until the stopwatch started at the first read reaches that block's offset, so blocks come
 * out with their recorded timing. A short header read, zero payload bytes or an exception returns
 * false, and an exception also flags the connection as ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;

namespace Brimeto.PacificBay.Connections.Replay
{
    public class GNSSReplayConnection : ReplayConnection
    {
        private Stopwatch _dataTimer;

        public ulong TotalBlocksRead { get; private set; }

        private ulong CurrentBlockIndex { get; set; }

        public GNSSReplayConnection(string replayFilePath)
            : base(replayFilePath)
        {
        }

        public GNSSReplayConnection(Stream stream)
            : base(stream, false)
        {
        }

        public GNSSReplayConnection(Stream stream, bool transferOwnership)
            : base(stream, transferOwnership)
        {
        }

        public override bool Open()
        {
            // Clearing the timer makes the next read start a new stopwatch, so block offsets count
            // from the reopen.
            _dataTimer = null;
            TotalBlocksRead = 0;
            CurrentBlockIndex = 0;

            return base.Open();
        }

        protected override bool OnReadData(ref byte[] connectionData)
        {
            UInt16 dataLength = 0;
            UInt32 waitMilliseconds = 0;
            int bytesRead;

            byte[] dataLengthBytes = new byte[2];
            byte[] waitMillisecondsBytes = new byte[4];
            var stream = Stream;
            if (stream == null)
                return false;

            try
            {
                // The stopwatch starts on the first block read, so each waitMilliseconds is an
                // offset from that moment, not a gap since the previous block.
                var stopWatch = _dataTimer;
                if (stopWatch == null)
                {
                    stopWatch = new Stopwatch();
                    stopWatch.Start();
                    _dataTimer = stopWatch;
                }

                if (!ReadStream(stream, dataLengthBytes, 0, 2, out bytesRead))
                {
                    return false;
                }

                if (!ReadStream(stream, waitMillisecondsBytes, 0, 4, out bytesRead))
                {
                    return false;
                }

                // Both header fields are read as little-endian values.
                dataLength = ByteOrdering.Convert(BitConverter.ToUInt16(dataLengthBytes, 0), ByteOrderType.LittleEndian);
                waitMilliseconds = ByteOrdering.Convert(BitConverter.ToUInt32(waitMillisecondsBytes, 0), ByteOrderType.LittleEndian);
                connectionData = new byte[dataLength];

                if (!ReadStream(stream, connectionData, 0, dataLength, out bytesRead))
                {
                    return false;
                }

	            // Odd but true! If zero bytes were read, then thats end of file
	            if (bytesRead == 0)
	            {
		            return false;
	            }

                CurrentBlockIndex += 1;

                // If fewer bytes came back than the header states, the array is trimmed: a header
                // of 100 with 60 bytes read gives the caller a 60-byte array.
                if (dataLength != bytesRead)
                {
                    Array.Resize(ref connectionData, bytesRead);
                }

                var elapsedMilliseconds = stopWatch.ElapsedMilliseconds;
                var settings = Settings as ReplayConnectionSettings;
                // Settings that are not ReplayConnectionSettings always get timed replay.
                if (settings == null || settings != null && !Settings.FastReplay)
                {
                    // With an offset of 500 ms and 320 ms elapsed, this waits 180 ms; a block
                    // already past its offset is returned at once.
                    if (elapsedMilliseconds < waitMilliseconds)
                    {
                        var task = new ManualResetEvent(false);
                        task.WaitOne((int)(waitMilliseconds - elapsedMilliseconds), false);
                        task.Close();
                    }
                }

                // Be pragmatic about numbers being useful as well as technically correct!
                // We clearly don't mean the number of bytes read! Its too hard to fix.
                TotalBlocksRead += 1;
            }
            catch (Exception ex)
            {
                Log.Instance<GNSSReplayConnection>(this).Error(ex.Message, ex);
                // An exception flags the connection as ended as well as returning false.
                IsEndOfConnection = true;
                return false;
            }

            return true;
        }
    }
}
