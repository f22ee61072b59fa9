/*
 * Launcher activity that plays a Lottie splash animation, starts authentication through Helper
 * when it is created, and opens MainActivity once the animation ends. NoHistory keeps the splash
 * out of the back stack, so pressing back from MainActivity does not return to it.
 */
using Android.App;
using Android.Content;
using Android.Animation;
using Android.Views;
using Android.OS;
using Com.Airbnb.Lottie;
using lk.Core;

namespace lk.Droid
{
    [Activity(Theme = "@style/MainTheme.Splash",
            Icon = "@mipmap/ic_launcher",
            RoundIcon = "@mipmap/ic_round_launcher",
            MainLauncher = true,
            NoHistory = true,
            ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class SplashActivity : Activity, Animator.IAnimatorListener
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.splashscreen_transparent);

            LottieAnimationView animationView = FindViewById<LottieAnimationView>(Resource.Id.animation_view);
            // Registering this activity as the listener is what makes OnAnimationEnd run and move
            // on to MainActivity.
            animationView.AddAnimatorListener(this);

            Helper.StartAuth();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        public void OnAnimationCancel(Animator animation)
        {
            // Do nothing
        }

        public void OnAnimationEnd(Animator animation)
        {
            // This is the only navigation in the activity, so the splash stays on screen until the
            // animation finishes.
            StartActivity(new Intent(global::Android.App.Application.Context, typeof(MainActivity)));
        }

        public void OnAnimationRepeat(Animator animation)
        {
            //Do nothing
        }

        public void OnAnimationStart(Animator animation)
        {
            //Do Nothing
        }
    }
}
