// Stand-in for the maker's shared utility libraries (Lantedor.Utils, Lantedor.VideoSurveillance.Common and its Linq
// namespace, Lantedor.Sentinel.Common.Utilities). Only the members that the plug-in uses, written from its calls.
using System;
using System.Collections.Generic;

namespace Lantedor.Utils
{
    /// <summary>
    /// Formats times for the logs.
    /// </summary>
    public static class LogFormatExtensions
    {
        /// <summary>The time as hours, minutes, seconds and milliseconds.</summary>
        public static String ToLogTime(this DateTime time)
        {
            return time.ToString("HH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>The span in milliseconds.</summary>
        public static String ToLogSpan(this TimeSpan span)
        {
            return span.TotalMilliseconds.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " ms";
        }
    }
}

namespace Lantedor.VideoSurveillance.Common
{
    /// <summary>
    /// Argument checks.
    /// </summary>
    public static class Guard
    {
        /// <summary>Throws <see cref="ArgumentNullException"/> when the argument is null.</summary>
        public static void ArgumentNotNull(Object argument, String name)
        {
            if (argument == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        /// <summary>Gives the argument as a <typeparamref name="T"/>; throws <see cref="ArgumentException"/> when it isn't one.</summary>
        public static T ObjectIsInstanceOf<T>(Object argument, String name)
        {
            if (argument is T result)
            {
                return result;
            }

            throw new ArgumentException($"Expected an instance of {typeof(T).Name}, got {argument?.GetType().Name ?? "null"}", name);
        }
    }

    /// <summary>
    /// A frame size.
    /// </summary>
    public struct Resolution
    {
        /// <summary>Initializes a new instance of the <see cref="Resolution"/> struct.</summary>
        public Resolution(Int32 width, Int32 height)
        {
            Width = width;
            Height = height;
        }

        /// <summary>Width in pixels.</summary>
        public Int32 Width { get; }

        /// <summary>Height in pixels.</summary>
        public Int32 Height { get; }
    }

    /// <summary>
    /// Marks a method that the host's debug mode offers to call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DebugMethodAttribute : Attribute
    {
        /// <summary>Name shown for the method.</summary>
        public String DisplayName { get; set; }

        /// <summary>Whether the method is left out of the lists.</summary>
        public Boolean IsHidden { get; set; }
    }
}

namespace Lantedor.VideoSurveillance.Common.Linq
{
    /// <summary>
    /// Extensions of sequences.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>Joins the strings with a separator.</summary>
        public static String StringJoin(this IEnumerable<String> values, String separator)
        {
            return String.Join(separator, values);
        }
    }
}

namespace Lantedor.Sentinel.Common.Utilities
{
    /// <summary>
    /// Extensions of events.
    /// </summary>
    public static class EventHandlerExtensions
    {
        /// <summary>Raises the event, if anyone listens.</summary>
        public static void Raise<T>(this EventHandler<T> handler, Object sender, T args)
        {
            handler?.Invoke(sender, args);
        }
    }
}
