/*
 * Picks the digital or analog version of the first screen from the stored clock layout, then shows
 * the view and sets its slide animation. The first time either first-screen view model is shown,
 * no animation is applied. After that, views slide forward, or slide backward when the session
 * asks for a reversed transition.
 */
using Android.OS;
using MvvmCross.Droid.Views;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

using AlarmClock.MVVM.Services;

namespace AlarmClock.Droid
{
    public class DorvefenAndroidActivityPresenter : MvxAndroidViewPresenter
    {
        /// <summary>
        /// Only the first show of either first-screen view model sees false here, so only that
        /// opening display skips the animation.
        /// </summary>
        private bool firstViewCreatedOnce;

        public override void Show(MvxViewModelRequest request)
        {
            if (request.ViewModelType == typeof(MVVM.ViewModels.FirstViewModel))
            {
                ClockLayout currentLayout = Mvx.Resolve<ILayoutDataService>().Get();

                // A missing layout, or one with Id 0, falls back to the digital view.
                if (currentLayout != null && currentLayout.Id != 0 && !currentLayout.IsDigital)
                {
                    request.ViewModelType = typeof(MVVM.ViewModels.FirstAnalogViewModel);
                }
                else
                {
                    request.ViewModelType = typeof(MVVM.ViewModels.FirstViewModel);
                }
            }

            base.Show(request);

            if (request.ViewModelType == typeof(MVVM.ViewModels.FirstViewModel) || request.ViewModelType == typeof(MVVM.ViewModels.FirstAnalogViewModel))
            {
                if (!firstViewCreatedOnce)
                {
                    firstViewCreatedOnce = true;

                    return;
                }
            }

            if (Activity != null)
            {
                if (!MVVM.Session.ShouldReverseTransition)
                {
                    Activity.OverridePendingTransition(AlarmClock.Droid.Resource.Animation.slide_in, AlarmClock.Droid.Resource.Animation.slide_out);
                }
                else
                {
                    Activity.OverridePendingTransition(AlarmClock.Droid.Resource.Animation.slide_in_reverse, AlarmClock.Droid.Resource.Animation.slide_out_reverse);

                    // Cleared after one use, so the next transition slides forward again unless
                    // the flag is set anew.
                    MVVM.Session.ShouldReverseTransition = false;
                }
            }
        }
    }
}
