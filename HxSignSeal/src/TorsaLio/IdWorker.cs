/*
 * Generates increasing 64-bit ids under a lock on the instance: milliseconds since twepoch sit
 * above bit 22, the 10-bit worker number in bits 12–21 and a 12-bit counter for ids within one
 * millisecond below.
 */
using System;

namespace TorsaLio
{
    /// <summary>
    /// 递增唯一ID：毫秒时间(41位) + 机器号(10位) + 序号(12位)
    /// </summary>
    public class IdWorker
    {
        private static readonly DateTime twepoch = new DateTime(2015, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private long workerId;
        private long sequence = 0L;
        private long lastTimestamp = -1L;

        public IdWorker(long workerId)
        {
            // Only the low 10 bits are kept, so 1025 becomes 1 and clashes with worker 1.
            this.workerId = workerId & 0x3FF;
        }

        public long nextId()
        {
            lock (this)
            {
                // Math.Max holds the time at lastTimestamp if the clock goes back; after 4096 ids
                // in one millisecond the counter wraps to 0 and the timestamp moves one
                // millisecond ahead.
                long timestamp = Math.Max((long)(DateTime.UtcNow - twepoch).TotalMilliseconds, lastTimestamp);
                sequence = timestamp == lastTimestamp ? (sequence + 1) & 0xFFF : 0;
                if (timestamp == lastTimestamp && sequence == 0)
                    timestamp++;
                lastTimestamp = timestamp;
                return (timestamp << 22) | (workerId << 12) | sequence;
            }
        }
    }
}
