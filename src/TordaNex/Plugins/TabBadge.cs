using Xamarin.Forms;

namespace TordaNex.Plugins
{
    // The text of the badge shown on a page's tab.
    public static class TabBadge
    {
        public static BindableProperty BadgeTextProperty = BindableProperty.CreateAttached("BadgeText", typeof(string), typeof(TabBadge), default(string));

        public static string GetBadgeText(BindableObject view)
        {
            return (string)view.GetValue(BadgeTextProperty);
        }
    }
}
