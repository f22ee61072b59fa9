// Stand-in for Lottie.Forms' AnimationView. Nothing is drawn here: a play (PlayAnimation, or
// AutoPlay turned on) runs one pass and then raises OnFinishedAnimation on the main thread, as a
// non-repeating Lottie animation ends.
using System;
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode { Restart = 1, Reverse = 2 }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(object), typeof(AnimationView));
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false,
            propertyChanged: (b, o, n) => { if ((bool)n) ((AnimationView)b).PlayAnimation(); });
        public static readonly BindableProperty RepeatModeProperty = BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);
        public static readonly BindableProperty IsAnimatingProperty = BindableProperty.Create(nameof(IsAnimating), typeof(bool), typeof(AnimationView), false);

        public object Animation { get => GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public RepeatMode RepeatMode { get => (RepeatMode)GetValue(RepeatModeProperty); set => SetValue(RepeatModeProperty, value); }
        public bool IsAnimating { get => (bool)GetValue(IsAnimatingProperty); private set => SetValue(IsAnimatingProperty, value); }

        public event EventHandler OnFinishedAnimation;

        /// <summary>
        /// In this stub the animation ignores RepeatMode and ends on the next main-thread pass,
        /// whereas Lottie plays the animation's frames over its duration before raising
        /// OnFinishedAnimation.
        /// </summary>
        public void PlayAnimation()
        {
            IsAnimating = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                IsAnimating = false;
                OnFinishedAnimation?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
