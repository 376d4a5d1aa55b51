/*
 * Defines minimum and maximum length bounds for device and wireless network settings, each held as
 * a Length pair in a static field.
 */
namespace LorreLor.Data
{
	public static class Limits
	{
		public static Length DeviceName = new Length(1, 16);
		public static Length DeviceId = new Length(1, 16);
		public static Length WlanInfraSSID = new Length(1, 32);
		public static Length WlanAPSSID = new Length(1, 32);
		public static Length WlanInfraUserName = new Length(1, 32);
		public static Length WlanInfraUserPassword = new Length(1, 64);
		public static Length WlanInfraPSK = new Length(5, 63);
		public static Length WlanAPPSK = new Length(5, 63);

		/// <summary>
		/// Stores the two bounds exactly as given to the constructor and does no checking of its
		/// own.
		/// </summary>
		public struct Length
		{
			public int MinLength { get; }
			public int MaxLength { get; }
			public Length(int minLength, int maxLength)
			{
				MinLength = minLength;
				MaxLength = maxLength;
			}
		}
	}
}
