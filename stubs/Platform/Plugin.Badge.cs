// Stand-in for the Xamarin.Badge.Plugin package, written for this app: the app icon's badge is printed.
using System;

namespace Plugin.Badge
{
    public class CrossBadge
    {
        public static CrossBadge Current { get; } = new CrossBadge();

        public void SetBadge(int badgeNumber) => Console.WriteLine($"[badge] {badgeNumber}");
        public void ClearBadge() => Console.WriteLine("[badge] cleared");
    }
}
