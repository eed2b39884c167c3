/*
 * Per-app state: the signed-in user, the device name, and the stored "DeviceId" preference, which
 * is null when it was never set.
 */
using mPassCore.Models;
using Xamarin.Essentials;

namespace mPass.Helpers
{
    public class Essentials
    {
        public User CurrentUser { get; set; }
        public string DeviceName => DeviceInfo.Name;
        public string DeviceId => Preferences.Get("DeviceId", null);
    }
}
