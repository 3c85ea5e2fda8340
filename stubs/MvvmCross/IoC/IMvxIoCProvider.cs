// Small replacement for MvvmCross's IMvxIoCProvider (MvvmCross is not served by any registry),
// written from this program's calls: the members the Mvx facade hands on to. 004's
// TinyIoCMvxIoCAdapter implements it.
using System;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;

        object Resolve(Type type);

        T Resolve<T>() where T : class;

        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;

        object IoCConstruct(Type type);

        T IoCConstruct<T>() where T : class;
    }
}
