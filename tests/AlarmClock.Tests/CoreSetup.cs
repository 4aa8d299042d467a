/*
 * Builds the app's core without the Android side, for tests that construct view models directly.
 * It clears the IoC container and every static field, then registers the SQLite connection factory
 * on a new folder, the messenger, the JSON converter and itself as view dispatcher, and then
 * initializes App.
 */
using System;
using System.IO;
using AlarmClock.MVVM;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using MvvmCross.Plugins.Json;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Plugins.Sqlite;

namespace AlarmClock.Tests
{
    // The core joined as a Setup joins it (plugins, then App), on a fresh database; navigation goes nowhere
    internal sealed class CoreSetup : IMvxViewDispatcher, IDisposable
    {
        private readonly string _folder = NewFolder();

        public static string NewFolder()
        {
            return Path.Combine(Path.GetTempPath(), "alarmclock-" + Guid.NewGuid().ToString("N"));
        }

        public CoreSetup()
        {
            // Both resets run before the registrations, so no earlier test's singletons or statics
            // remain.
            Mvx.Reset();
            AppSetup.NewProcess();
            Mvx.RegisterSingleton<IMvxSqliteConnectionFactory>(new MvxSqliteConnectionFactory(_folder));
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<IMvxJsonConverter>(new MvxJsonConverter());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(this);
            new App().Initialize();
        }

        public static T Construct<T>()
        {
            return (T)Mvx.IocConstruct(typeof(T));
        }

        /// <summary>
        /// Navigation requests report success without showing anything, so view models can navigate
        /// freely.
        /// </summary>
        public bool ShowViewModel(MvxViewModelRequest request)
        {
            return true;
        }

        public bool ChangePresentation(MvxPresentationHint hint)
        {
            return true;
        }

        public void Dispose()
        {
            Mvx.Reset();
            Directory.Delete(_folder, true);
        }
    }
}
