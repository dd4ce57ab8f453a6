/*
 * Adds one pinch recognizer and rescales Content from it: a pinch's start saves Content.Scale,
 * each update sets that saved scale times the gesture's factor, and the gesture's end changes
 * nothing.
 */
using System;
using Xamarin.Forms;

namespace TordaNex.ViewModels
{
    // Zooms its content (the prescription image) on a pinch, never below its own size.
    public class PinchToZoomContainer : ContentView
    {
        double currentScale = 1;
        double startScale = 1;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
            }
            if (e.Status == GestureStatus.Running)
            {
                // E.g. a start of 2 and a factor of 0.4 give 0.8, raised to 1; there is no upper
                // limit.
                currentScale = Math.Max(1, startScale * e.Scale);
                Content.Scale = currentScale;
            }
        }
    }
}
