// Replaces MvvmCross 4's static IoC container and trace (MvvmCross.Platform.Mvx): singletons, lazy singletons and types,
// resolved through the constructor whose parameters can all be resolved.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        private static readonly object Lock = new object();
        private static Dictionary<Type, Func<object>> _resolvers = new Dictionary<Type, Func<object>>();

        /// <summary>A fresh empty container: each start (and each test) begins clean.</summary>
        public static void Reset()
        {
            lock (Lock) _resolvers = new Dictionary<Type, Func<object>>();
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            Register(typeof(T), () => instance);
        }

        public static void RegisterSingleton<T>(Func<T> constructor) where T : class
        {
            var lazy = new Lazy<T>(constructor);
            Register(typeof(T), () => lazy.Value);
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>(() => (TInterface)IocConstruct(typeof(TType)));
        }

        public static T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        public static object Resolve(Type type)
        {
            Func<object> resolver;
            lock (Lock)
            {
                if (!_resolvers.TryGetValue(type, out resolver))
                    throw new InvalidOperationException("Mvx: nothing is registered for " + type.FullName);
            }
            return resolver();
        }

        public static bool CanResolve<T>() where T : class
        {
            return CanResolve(typeof(T));
        }

        public static bool CanResolve(Type type)
        {
            lock (Lock) return _resolvers.ContainsKey(type);
        }

        public static object IocConstruct(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType)));
            if (constructor == null)
                throw new InvalidOperationException("Mvx: no constructor of " + type.FullName + " can be resolved");
            try
            {
                return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException("Mvx: constructing " + type.FullName + " failed", e.InnerException);
            }
        }

        public static void Trace(string format, params object[] args)
        {
            Debug.WriteLine(Format(format, args));
        }

        public static void Error(string format, params object[] args)
        {
            Debug.WriteLine("mvx:Error: " + Format(format, args));
        }

        private static void Register(Type type, Func<object> resolver)
        {
            lock (Lock) _resolvers[type] = resolver;
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
                return format;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(", ", args);
            }
        }
    }
}
