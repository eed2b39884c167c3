/*
 * Declares a call that returns the device's current culture for localization.
 */
using System.Globalization;

namespace mPass.Interfaces
{
    public interface ILocalize
    {

        CultureInfo GetCurrentCultureInfo();
    }
}
