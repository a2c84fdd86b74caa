namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
    /// <summary>
    /// Provides a method to generate sequence types file names.
    /// </summary>
    public static class SequenceFileNameGenerator
    {
        /// <summary>
        /// Generate a file name for a given sequence
        /// The method is not guaranteed to generate unique file names for each sequence.
        /// </summary>
        /// <param name="sequence">The sequence..</param>
        /// <returns>The file name.</returns>
        public static string Generate(OnvifSequence sequence)
        {
            // Tokens are escaped so that '=' and ';' inside a token cannot be read as the
            // separators of the name format.
            var escapedRecordingToken = Escape(sequence.RecordingToken.Token);
            var escapedTrackToken = Escape(sequence.TrackToken.Token);

            // Example: recording "r;1" and track "t" give
            // "recording=r\;1;track=t;time=<start>-<end>". The times use the current culture's
            // DateTime formatting.
            return $"recording={escapedRecordingToken};track={escapedTrackToken};time={sequence.StartTime}-{sequence.EndTime}";
        }

        private static string Escape(string input)
        {
            // Backslashes must be doubled first. Otherwise the backslashes added for '=' and ';'
            // would themselves be doubled.
            return input
                .Replace(@"\", @"\\")
                .Replace(@"=", @"\=")
                .Replace(@";", @"\;");
        }
    }
}
