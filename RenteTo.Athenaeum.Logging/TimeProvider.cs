namespace RenteTo.Athenaeum.Logging
{
    using System;

    /// <summary>
    /// Provides a way to abstract system time from the rest of the codebase.
    /// </summary>
    public abstract class TimeProvider
    {
        /// <summary>
        /// The default provider reads the system clock, so Current is usable without any setup.
        /// </summary>
        private static TimeProvider current = new DefaultTimeProvider();

        /// <summary>
        /// Gets a reference to the currently configured time provider.
        /// </summary>
        /// <value>A reference to the currently configured time provider.</value>
        public static TimeProvider Current
        {
            get
            {
                return current;
            }

            set
            {
                // Null is rejected so that Current always returns an instance and callers never
                // need a null check.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                current = value;
            }
        }

        /// <summary>
        /// Gets the date and time in Coordinated Universal Time (UTC).
        /// </summary>
        /// <value>The date and time in Coordinated Universal Time (UTC).</value>
        public abstract DateTime UtcNow
        {
            get;
        }

        private class DefaultTimeProvider : TimeProvider
        {
            public override DateTime UtcNow
            {
                get
                {
                    // This is the real system time in UTC. Replacement providers are expected to
                    // return UTC as well.
                    return DateTime.UtcNow;
                }
            }
        }
    }
}
