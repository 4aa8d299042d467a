// Replaces MvvmCross 4's main-thread dispatching (MvvmCross.Platform.Core): the dispatcher the platform registers,
// used by view models and the messenger; with none registered the action runs inline.
using System;

namespace MvvmCross.Platform.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action)
        {
            Dispatch(action);
        }

        internal static void Dispatch(Action action)
        {
            if (Mvx.CanResolve<IMvxMainThreadDispatcher>())
                Mvx.Resolve<IMvxMainThreadDispatcher>().RequestMainThreadAction(action);
            else
                action();
        }
    }
}
