using System;

namespace Welrero.CommunicationCentre.Core.EntityCore.Extensions
{
    /// <summary>
    /// How TypeHelper treats date and time values while it converts them between a member and a
    /// stored value. Several names stand for the same option.
    /// </summary>
    [Flags]
    public enum ConversionOptions
    {
        /// <summary>Values are converted to the target type only.</summary>
        None = 0,
        Default = None,
        NoConversion = None,

        /// <summary>
        /// The store keeps universal time and the member local time: a value read for the member
        /// becomes local time, a value written for the store becomes universal time.
        /// </summary>
        ConvertToLocalTime = 1,
        ConvertToLocal = ConvertToLocalTime,
        ToLocalTime = ConvertToLocalTime,
        ConvertDateTimeOffsetToLocalTime = ConvertToLocalTime,
        ConvertDateTimeToLocalRepresentation = ConvertToLocalTime,

        /// <summary>A date and time of unspecified kind is taken as local time.</summary>
        AssumeLocalTime = 2,
        SetDateTimeKind = AssumeLocalTime,

        /// <summary>A date and time of unspecified kind is taken as universal time.</summary>
        Utc = 4
    }
}
