/*
 * Immutable pair of start and end times; the constructor accepts them in any order without
 * checking.
 */
using System;

namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    public class TimeRange
    {
        public TimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; }

        public DateTime End { get; }
    }
}
