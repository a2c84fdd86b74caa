namespace Lantedor.DeviceIntegration.Drivers.Onvif
{
	/// <summary>
	/// Holds only the conformance flag; the parameterless constructor leaves it false, not the
	/// driver-wide setting.
	/// </summary>
	public class PlaybackConfiguration
	{
		public PlaybackConfiguration()
		{}

		/// <summary>
		/// The flag is get-only, so it can be set only through this constructor.
		/// </summary>
		public PlaybackConfiguration(bool isOnvifConformantMode)
		{
			IsOnvifConformantMode = isOnvifConformantMode;
		}

		/// <summary>
		/// Indicate if we must customized media responses to be better suited for NVRs like Dahua and HikVision
		/// </summary>
		public bool IsOnvifConformantMode { get; }
	}
}
