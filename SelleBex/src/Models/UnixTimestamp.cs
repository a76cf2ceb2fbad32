using System;

namespace SelleBex.Models
{
    /// <summary>
    /// A point in time as whole seconds since 1970-01-01 UTC. A DateTime of unspecified kind is
    /// taken as UTC.
    /// </summary>
    public class UnixTimestamp
    {
        public long SecondsSinceEpoch { get; }

        private UnixTimestamp(long secondsSinceEpoch)
        {
            SecondsSinceEpoch = secondsSinceEpoch;
        }

        public static UnixTimestamp FromDateTime(DateTime dateTime)
        {
            var utc = dateTime.Kind == DateTimeKind.Local
                ? dateTime.ToUniversalTime()
                : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            return new UnixTimestamp(new DateTimeOffset(utc).ToUnixTimeSeconds());
        }
    }
}
