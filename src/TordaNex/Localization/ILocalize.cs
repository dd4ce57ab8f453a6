/*
 * One call that returns the current culture from whatever implements it.
 */
using System.Globalization;

namespace TordaNex
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
    }
}
