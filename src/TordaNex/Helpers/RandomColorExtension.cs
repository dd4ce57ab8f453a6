/*
 * Gives XAML a random opaque colour, each red, green and blue channel drawn from 0 to 255 by one
 * shared Random, every time the markup is evaluated.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TordaNex.Helpers
{
    public class RandomColorExtension : IMarkupExtension
    {
        static readonly Random random = new Random();

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return Color.FromRgb(random.Next(256), random.Next(256), random.Next(256));
        }
    }
}
