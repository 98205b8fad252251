namespace CalvoDor2.Core.Helpers
{
    /// <summary>
    /// Constants used in slideshow operations for consistent timing and retry behavior.
    /// </summary>
    public static class SlideShowConstants
    {
        /// <summary>
        /// Maximum number of retry attempts when dispatcher operations fail.
        /// </summary>
        public const int MaxDispatcherRetryCount = 10;
        
        /// <summary>
        /// Delay in milliseconds between dispatcher retry attempts.
        /// </summary>
        public const int DispatcherRetryDelayMs = 50;
        
        /// <summary>
        /// Throttle delay in milliseconds to prevent rapid execution of UI operations.
        /// </summary>
        public const int ThrottleDelayMs = 200;
        
        /// <summary>
        /// Default timer value in seconds for countdown timers.
        /// </summary>
        public const int DefaultTimerValueSeconds = 10;
        
        /// <summary>
        /// Minimum allowed timer value in seconds for countdown timers.
        /// </summary>
        public const int MinimumTimerValueSeconds = 10;
    }
}
