/*
 * Wires MvvmCross up for Android. It creates the shared App, chooses the app's activity presenter,
 * and registers services in two steps. InitializeFirstChance registers the messenger, SQLite, file
 * store and JSON converter over the app's files folder before the base setup runs.
 * InitializeLastChance creates the AlarmScheduler before finishing the base setup.
 */
using Android.Content;
using AlarmClock.Droid.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.File;
using MvvmCross.Plugins.Json;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.Sqlite;

namespace AlarmClock.Droid
{
    public class Setup : MvxAndroidSetup
    {
        public Setup(Context applicationContext) : base(applicationContext)
        {
        }

        protected override IMvxApplication CreateApp()
        {
            return new MVVM.App();
        }

        protected override void InitializeFirstChance()
        {
            string folder = ApplicationContext.FilesDir.AbsolutePath;

            // These are registered before base.InitializeFirstChance, so the rest of setup and the
            // App resolve these instances. The SQLite databases and stored files both live under
            // FilesDir.
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxSqliteConnectionFactory>(new MvxSqliteConnectionFactory(folder));
            Mvx.RegisterSingleton<IMvxFileStore>(new MvxFileStore(folder));
            Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());

            base.InitializeFirstChance();
        }

        protected override void InitializeLastChance()
        {
            // AlarmScheduler resolves the messenger in its constructor, so it is created only
            // here, after the messenger is registered.
            Mvx.RegisterSingleton(new AlarmScheduler(ApplicationContext));
            base.InitializeLastChance();
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new DorvefenAndroidActivityPresenter();
        }
    }
}
