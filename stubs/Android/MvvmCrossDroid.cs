// Replaces the Android part of MvvmCross 4 (MvvmCross.Droid): the setup that joins the app to the portable core,
// the splash activity that runs it, activities that get their view model from the navigation request, the
// presenter that shows view model XViewModel with activity XView, and the binding of layouts' local:MvxBind.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Location;
using MvxPlugins.Geocoder;
using StandIn;

namespace MvvmCross.Droid.Views
{
    public class MvxActivity : Activity
    {
        public IMvxViewModel ViewModel { get; set; }

        /// <summary>Loads the view model of the navigation request the intent names (before the app's OnCreate body).</summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            var key = Intent?.GetStringExtra(MvxAndroidViewPresenter.RequestExtra);
            if (ViewModel == null && key != null && MvxAndroidViewPresenter.Requests.Remove(key, out var request))
                ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request);
        }

        /// <summary>Inflates the layout and binds its local:MvxBind attributes to the view model.</summary>
        public override void SetContentView(int layoutResID)
        {
            base.SetContentView(layoutResID);
            if (ViewModel != null)
                foreach (var view in Device.All(Content).Where(v => v.Binding != null))
                    foreach (var binding in view.Binding.Split(';').Where(b => b.Trim().Length > 0))
                        MvxBinding.Bind(view, binding, ViewModel);
        }
    }

    /// <summary>Runs the app's Setup once per device start, then shows the app's first view model.</summary>
    public abstract class MvxSplashScreenActivity : MvxActivity
    {
        private readonly int resourceId;
        private bool navigated;

        protected MvxSplashScreenActivity(int resourceId)
        {
            this.resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            if (!Device.SetupDone)
            {
                var setup = GetType().Assembly.GetTypes().First(t => t.Name == "Setup" && typeof(MvxAndroidSetup).IsAssignableFrom(t));
                ((MvxAndroidSetup)System.Activator.CreateInstance(setup, ApplicationContext)).Initialize();
                Device.SetupDone = true;
            }
            base.OnCreate(bundle);
            if (resourceId != 0)
                SetContentView(resourceId);
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (navigated)
                return;
            navigated = true;
            TriggerFirstNavigate();
        }

        protected virtual void TriggerFirstNavigate() => Mvx.Resolve<IMvxAppStart>().Start();
    }

    public interface IMvxAndroidViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void ChangePresentation(MvxPresentationHint hint);
    }

    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        internal const string RequestExtra = "MvxLaunchData";
        internal static readonly Dictionary<string, MvxViewModelRequest> Requests = new Dictionary<string, MvxViewModelRequest>();
        private static int requestCount;

        /// <summary>The activity on top.</summary>
        protected Activity Activity => Device.Current;

        /// <summary>Starts the app's activity named like the view model without "Model", the request kept under an intent extra.</summary>
        public virtual void Show(MvxViewModelRequest request)
        {
            var name = request.ViewModelType.Name;
            var view = Device.AppType(name.Substring(0, name.Length - "Model".Length))
                ?? throw new InvalidOperationException("No view for " + name);
            // The request stays in the process-wide Requests table and only its key travels in the
            // intent, while MvvmCross serializes the request itself into this extra.
            var key = (++requestCount).ToString(CultureInfo.InvariantCulture);
            Requests[key] = request;
            Application.Context.StartActivity(new Intent(Application.Context, view).PutExtra(RequestExtra, key));
        }

        /// <summary>A close hint finishes the activity of that view model.</summary>
        public virtual void ChangePresentation(MvxPresentationHint hint)
        {
            var close = hint as MvxClosePresentationHint;
            Device.Stack.OfType<MvxActivity>().LastOrDefault(a => close != null && a.ViewModel == close.ViewModelToClose)?.Finish();
        }
    }

    /// <summary>One binding "Target Source[, Converter=Name][, ConverterParameter=Value]" of a view to a view model.</summary>
    internal static class MvxBinding
    {
        internal static readonly Dictionary<string, IMvxValueConverter> Converters = new Dictionary<string, IMvxValueConverter>();

        /// <summary>
        /// Only the form "Target Source, Converter=Name, ConverterParameter=Value" is read;
        /// MvvmCross also accepts forms such as "Text Name(Source)", which are not understood here.
        /// </summary>
        internal static void Bind(View view, string text, INotifyPropertyChanged viewModel)
        {
            var parts = text.Split(',').Select(p => p.Trim()).ToArray();
            var targetAndPath = parts[0].Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string target = targetAndPath[0], path = targetAndPath.Length > 1 ? targetAndPath[1].Trim() : "";
            IMvxValueConverter converter = null;
            object parameter = null;
            foreach (var option in parts.Skip(1).Select(p => p.Split(new[] { '=' }, 2)))
                if (option[0].Trim() == "Converter")
                    converter = Converters[option[1].Trim()];
                else if (option[0].Trim() == "ConverterParameter")
                    parameter = option[1].Trim();

            if (target == "Click")
            {
                view.Click += (s, e) =>
                {
                    if (Get(viewModel, path) is ICommand command && command.CanExecute(null))
                        command.Execute(null);
                };
                return;
            }
            var property = view.GetType().GetProperty(target == "Visible" || target == "Hidden" ? "Visibility" : target)
                ?? throw new InvalidOperationException("No binding target " + target + " on " + view.GetType().Name);
            var type = property.PropertyType;
            Action update = () =>
            {
                var value = Get(viewModel, path);
                if (converter != null)
                    value = converter.Convert(value, type, parameter, CultureInfo.CurrentUICulture);
                if (value is bool visible && type == typeof(ViewStates))
                    value = visible != (target == "Hidden") ? ViewStates.Visible : ViewStates.Gone;
                property.SetValue(view, type == typeof(string) ? value?.ToString()
                    : value == null ? (type.IsValueType ? System.Activator.CreateInstance(type) : null)
                    : type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
            };
            update();
            string first = path.Split('.')[0];
            viewModel.PropertyChanged += (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == first)
                    update();
            };
            // Only Text on an EditText and Checked on a CompoundButton write back to the view
            // model; every other binding runs one way, from view model to view, where MvvmCross
            // has more two-way targets.
            if ((target == "Text" && view is EditText) || (target == "Checked" && view is CompoundButton))
                view.Changed += () => Set(viewModel, path, property.GetValue(view));
        }

        // The value at a dotted property path; null where a step is missing.
        private static object Get(object source, string path)
        {
            foreach (var name in path.Split('.').Where(n => n.Length > 0))
                source = source?.GetType().GetProperty(name)?.GetValue(source);
            return source;
        }

        private static void Set(object source, string path, object value)
        {
            int dot = path.LastIndexOf('.');
            var owner = dot < 0 ? source : Get(source, path.Substring(0, dot));
            var property = owner?.GetType().GetProperty(path.Substring(dot + 1));
            if (property?.CanWrite == true)
                property.SetValue(owner, value);
        }
    }
}

namespace MvvmCross.Droid.Platform
{
    using MvvmCross.Plugins.Location.Droid;
    using MvxPlugins.Geocoder.Droid;

    /// <summary>MvvmCross' Android setup: a fresh container, the platform services, the app, the view model
    /// loader, the presenter and dispatcher, and the app's value converters by name.</summary>
    public abstract class MvxAndroidSetup
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        public Context ApplicationContext { get; }

        public virtual void Initialize()
        {
            Mvx.Reset();
            var dispatcher = new Dispatcher();
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(dispatcher);
            Mvx.RegisterSingleton<IMvxLocationWatcher>(new MvxAndroidLocationWatcher());
            Mvx.RegisterSingleton<IGeocoder>(new DroidGeocoder());
            InitializeFirstChance();
            Mvx.RegisterSingleton<IMvxViewModelLoader>(new MvxViewModelLoader());
            var app = CreateApp();
            app.Initialize();
            Mvx.RegisterSingleton(app);
            dispatcher.Presenter = CreateViewPresenter();
            Mvx.RegisterSingleton(dispatcher.Presenter);
            Mvx.RegisterSingleton<IMvxViewDispatcher>(dispatcher);
            MvxBinding.Converters.Clear();
            foreach (var type in GetType().Assembly.GetTypes().Where(t => typeof(IMvxValueConverter).IsAssignableFrom(t) && !t.IsAbstract && t.Name.EndsWith("ValueConverter")))
                MvxBinding.Converters[type.Name.Substring(0, type.Name.Length - "ValueConverter".Length)] = (IMvxValueConverter)System.Activator.CreateInstance(type);
            InitializeLastChance();
        }

        protected abstract IMvxApplication CreateApp();
        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter();
        protected virtual void InitializeFirstChance() { }
        protected virtual void InitializeLastChance() { }

        /// <summary>Shows and closes views, and runs view-model work, on the UI thread.</summary>
        private class Dispatcher : IMvxViewDispatcher, IMvxMainThreadDispatcher
        {
            public IMvxAndroidViewPresenter Presenter;

            public bool RequestMainThreadAction(Action action)
            {
                Device.RunOnUi(action);
                return true;
            }

            public bool ShowViewModel(MvxViewModelRequest request) => RequestMainThreadAction(() => Presenter.Show(request));
            public bool ChangePresentation(MvxPresentationHint hint) => RequestMainThreadAction(() => Presenter.ChangePresentation(hint));
        }
    }
}
