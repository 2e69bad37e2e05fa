/*
 * Declares a three-state lock enum and a static version string.
 */
namespace AppUpdate
{
	enum lockState
	{
		Trial = 0,
		Locked = 1,
		Unlocked = 2
	}

	class NotifoDefines
	{
		public static string APP_VERSION = "2.0";
	}
}
