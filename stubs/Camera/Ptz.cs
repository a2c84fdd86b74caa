// Stand-in camera (see README.md): the PTZ patterns of each media profile.
using System.Collections.Generic;
using System.Threading.Tasks;
using Lantedor.DeviceIntegration.Protocol.Onvif;

namespace Lantedor.DeviceIntegration.Stubs
{
    /// <summary>
    /// The PTZ patterns of one media profile, numbered from 1.
    /// </summary>
    public sealed class StandInPatterns
    {
        /// <summary>
        /// Patterns 1 to <paramref name="count"/>, none recorded.
        /// </summary>
        public StandInPatterns(int count)
        {
            Count = count;
        }

        /// <summary>
        /// The number of patterns the profile offers.
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// The numbers of the recorded patterns.
        /// </summary>
        public HashSet<int> Recorded { get; } = new HashSet<int>();

        /// <summary>
        /// The number of the pattern being recorded, if any.
        /// </summary>
        public int? BeingRecorded { get; set; }

        /// <summary>
        /// The number of the pattern running, if any.
        /// </summary>
        public int? Running { get; set; }
    }

    public sealed partial class StandInCamera
    {
        /// <summary>
        /// The PTZ patterns, by media profile token.
        /// </summary>
        public Dictionary<string, StandInPatterns> Patterns { get; } = new Dictionary<string, StandInPatterns>();

        /// <summary>
        /// The patterns of the profile; an unknown profile, or a pattern number outside them, is refused.
        /// </summary>
        internal StandInPatterns PatternsOf(string profileToken, int? patternNumber = null)
        {
            if (!Patterns.TryGetValue(profileToken, out StandInPatterns patterns))
            {
                throw BadRequest($"The camera has no PTZ patterns for profile {profileToken}.");
            }
            if (patternNumber < 1 || patternNumber > patterns.Count)
            {
                throw BadRequest($"The camera has no pattern {patternNumber}.");
            }
            return patterns;
        }
    }

    internal sealed partial class StandInClient : ILantedorPtzPatternsClient
    {
        public Task<int> GetNumberOfPatternsAsync(string profileToken)
        {
            return Answer("GetNumberOfPatterns", camera => camera.PatternsOf(profileToken).Count);
        }

        public Task StartPatternRecordingAsync(string profileToken, int patternNumber)
        {
            return Answer("StartPatternRecording", camera =>
            {
                StandInPatterns patterns = camera.PatternsOf(profileToken, patternNumber);
                patterns.Running = null;
                patterns.BeingRecorded = patternNumber;
            });
        }

        public Task EndPatternRecordingAsync(string profileToken, int patternNumber)
        {
            return Answer("EndPatternRecording", camera =>
            {
                StandInPatterns patterns = camera.PatternsOf(profileToken, patternNumber);
                if (patterns.BeingRecorded != patternNumber)
                {
                    throw StandInCamera.BadRequest($"Pattern {patternNumber} is not being recorded.");
                }
                patterns.BeingRecorded = null;
                patterns.Recorded.Add(patternNumber);
            });
        }

        public Task RunPatternAsync(string profileToken, int patternNumber)
        {
            return Answer("RunPattern", camera =>
            {
                StandInPatterns patterns = camera.PatternsOf(profileToken, patternNumber);
                if (!patterns.Recorded.Contains(patternNumber))
                {
                    throw StandInCamera.BadRequest($"Pattern {patternNumber} is not recorded.");
                }
                patterns.Running = patternNumber;
            });
        }

        public Task ClearPatternAsync(string profileToken, int patternNumber)
        {
            return Answer("ClearPattern", camera =>
            {
                StandInPatterns patterns = camera.PatternsOf(profileToken, patternNumber);
                patterns.Recorded.Remove(patternNumber);
                if (patterns.BeingRecorded == patternNumber)
                {
                    patterns.BeingRecorded = null;
                }
                if (patterns.Running == patternNumber)
                {
                    patterns.Running = null;
                }
            });
        }
    }
}
