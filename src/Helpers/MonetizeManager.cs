/*
 * Holds constant identifiers for ad units on Android, iOS and UWP and for two in-app purchase
 * products. The purchase products also have separate Android identifiers.
 */
using Xamarin.Essentials;
namespace mPass.Helpers
{
	public static class MonetizeManager
	{
		#region Ad Unit IDs
		public const string Android_AdUnitId = "YOUR_ANDROID_AD_UNIT_ID";
		public const string iOS_AdUnitId = "YOUR_IOS_AD_UNIT_ID";
		public const string UWP_AdUnitId = "YOUR_UWP_AD_UNIT_ID";
		#endregion

		#region Purchase IDs
		public const string MPASS_PRO_ONE = "mpassonepro";
		public const string MPASS_PRO_FULL = "mpassfullpro";
		#endregion

        #region Android Purchase IDs
        /// <summary>
        /// Android product identifiers differ from the shared ones above.
        /// </summary>
        public const string ANDROID_MPASS_PRO_ONE = "onepro";
        public const string ANDROID_MPASS_PRO_FULL = "fullpro";
        #endregion
    }
}
