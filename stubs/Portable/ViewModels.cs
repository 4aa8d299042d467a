// Replaces MvvmCross 4's view-model layer (MvvmCross.Core.ViewModels, MvvmCross.Core.Views): view models, navigation
// requests, commands, the loader that builds a view model through the IoC and calls Init/Start, and the application.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxViewModel : INotifyPropertyChanged
    {
        void Start();
    }

    public interface IMvxBundle
    {
    }

    public enum MvxRequestedByType
    {
        Other,
        AutomatedService
    }

    public class MvxRequestedBy
    {
        /// <summary>
        /// Both arguments are discarded.
        /// </summary>
        public MvxRequestedBy(MvxRequestedByType type, string additionalInfo)
        {
        }
    }

    public class MvxViewModelRequest
    {
        public Type ViewModelType { get; set; }
        /// <summary>The navigation's parameter object, property by property.</summary>
        public IDictionary<string, object> ParameterValues { get; set; }
    }

    public abstract class MvxPresentationHint
    {
    }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; private set; }
    }

    public abstract class MvxViewModel : MvxMainThreadDispatchingObject, IMvxViewModel
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void Start()
        {
        }

        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }

        /// <summary>Raised on the main thread, as MvvmCross does by default.</summary>
        public void RaisePropertyChanged(string whichProperty)
        {
            InvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty)));
        }

        /// <summary>
        /// The bundle, presentation bundle and requester are dropped, so the view model is shown
        /// with no parameter values, unlike MvvmCross, which passes the bundle's values on.
        /// </summary>
        protected bool ShowViewModel<TViewModel>(IMvxBundle parameterBundle = null, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null) where TViewModel : IMvxViewModel
        {
            return ShowViewModel<TViewModel>((object)null, requestedBy);
        }

        /// <summary>
        /// presentationBundle and requestedBy are ignored.
        /// </summary>
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject, IMvxBundle presentationBundle = null, MvxRequestedBy requestedBy = null) where TViewModel : IMvxViewModel
        {
            return ShowViewModel<TViewModel>(parameterValuesObject, requestedBy);
        }

        protected bool ShowViewModel<TViewModel>(object parameterValuesObject, MvxRequestedBy requestedBy) where TViewModel : IMvxViewModel
        {
            var values = parameterValuesObject == null
                ? new Dictionary<string, object>()
                : parameterValuesObject.GetType().GetProperties().ToDictionary(p => p.Name, p => p.GetValue(parameterValuesObject));
            return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest
            {
                ViewModelType = typeof(TViewModel),
                ParameterValues = values
            });
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            return Mvx.Resolve<IMvxViewDispatcher>().ChangePresentation(new MvxClosePresentationHint(viewModel));
        }
    }

    /// <summary>
    /// CanExecute is always true and handlers added to CanExecuteChanged are dropped; MvvmCross's
    /// MvxCommand also takes an optional canExecute function and raises the event.
    /// </summary>
    public class MvxCommand : ICommand
    {
        private readonly Action _execute;

        public MvxCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute();
        }
    }

    /// <summary>
    /// As with MvxCommand there is no canExecute function and CanExecute is always true; the
    /// parameter is converted to T rather than only cast.
    /// </summary>
    public class MvxCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public MvxCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)MvxViewModelLoader.ChangeType(parameter, typeof(T)));
        }
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
    }

    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        /// <summary>Builds the view model through the IoC, calls Init with the request's values matched by parameter name, then Start.</summary>
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
            var init = request.ViewModelType.GetMethods().FirstOrDefault(m => m.Name == "Init");
            if (init != null)
                Invoke(init, viewModel, init.GetParameters().Select(p => Argument(p, request.ParameterValues)).ToArray());
            viewModel.Start();
            return viewModel;
        }

        private static void Invoke(MethodInfo method, object target, object[] arguments)
        {
            try
            {
                method.Invoke(target, arguments);
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException("Init of " + target.GetType().Name + " failed", e.InnerException);
            }
        }

        private static object Argument(ParameterInfo parameter, IDictionary<string, object> values)
        {
            object value;
            if (values != null && values.TryGetValue(parameter.Name, out value))
                return ChangeType(value, parameter.ParameterType);
            return parameter.HasDefaultValue ? parameter.DefaultValue : ChangeType(null, parameter.ParameterType);
        }

        internal static object ChangeType(object value, Type type)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        /// <summary>Registers the IMvxAppStart that shows TViewModel first.</summary>
        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart(typeof(TViewModel)));
        }

        private class MvxAppStart : IMvxAppStart
        {
            private readonly Type _viewModelType;

            public MvxAppStart(Type viewModelType)
            {
                _viewModelType = viewModelType;
            }

            public void Start(object hint = null)
            {
                Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest
                {
                    ViewModelType = _viewModelType,
                    ParameterValues = new Dictionary<string, object>()
                });
            }
        }
    }
}

namespace MvvmCross.Core.Views
{
    using MvvmCross.Core.ViewModels;

    public interface IMvxViewDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
        bool ChangePresentation(MvxPresentationHint hint);
    }
}
