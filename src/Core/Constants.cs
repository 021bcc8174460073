namespace MyWays.Core
{
	/// <summary>
	/// Codes shared by the service and the screens; the motif and mode codes of Assets/Motifs.xml
	/// and Assets/Modes.xml start at 1.
	/// </summary>
	public static class Constants
	{
		public const int MOTIF_INVALID = -1;
		public const int MOTIF_UNDEFINED = 0;
		public const int MOTIF_WAIT = 8;

		public const int MODE_NO_DEP = 0;
		public const int MODE_UNDEFINED = -1;

		// ms before the alert and choice screens validate themselves
		public const int AUTO_VALID_DELAY = 30000;

		public enum TripOperations
		{
			Undefined,
			TripChange,
			GotoStop
		}
	}
}
