// Stand-in for the device framework's range type (Aurora.Api.Devices.Range<T>).
using System;

namespace Aurora.Api.Devices
{
    public class Range<T> where T : IComparable<T>
    {
        public T Min { get; set; }
        public T Max { get; set; }

        /// <summary>
        /// Both ends are inside the range.
        /// </summary>
        public bool InRange(T value)
        {
            return value.CompareTo(Min) >= 0 && value.CompareTo(Max) <= 0;
        }

        public static explicit operator Range<T>((T Min, T Max) range)
        {
            return new Range<T> { Min = range.Min, Max = range.Max };
        }
    }
}
