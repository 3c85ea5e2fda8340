// Small replacement for MvvmCross's Mvx facade (MvvmCross is not served by any registry), written
// from this program's calls (004 Common view models and converters, 004 WinDesk start-up): hands
// every call on to the IoC provider the app created (004's TinyIoCMvxIoCAdapter, which in turn
// hands on to TinyIoCContainer.Current).
using System;
using MvvmCross.Base;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// The provider last created; creating one (an MvxSingleton) makes it the instance.
        /// </summary>
        private static IMvxIoCProvider IoCProvider
        {
            get
            {
                var provider = MvxSingleton<IMvxIoCProvider>.Instance;
                if (provider == null)
                    throw new InvalidOperationException("No IMvxIoCProvider has been created.");
                return provider;
            }
        }

        public static T Resolve<T>() where T : class
        {
            return IoCProvider.Resolve<T>();
        }

        public static object Resolve(Type type)
        {
            return IoCProvider.Resolve(type);
        }

        public static bool CanResolve<T>() where T : class
        {
            return IoCProvider.CanResolve<T>();
        }

        public static void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            IoCProvider.RegisterSingleton(theObject);
        }

        public static object IocConstruct(Type type)
        {
            return IoCProvider.IoCConstruct(type);
        }

        public static T IocConstruct<T>() where T : class
        {
            return IoCProvider.IoCConstruct<T>();
        }
    }
}
