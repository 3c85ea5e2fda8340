/*
 * Implements the MvvmCross IoC provider by passing each call on to the global
 * TinyIoCContainer.Current and writing a trace log entry for it. Callers can queue callbacks for a
 * type, and those callbacks run once the next time that type is registered through this adapter.
 * The parameterized IoCConstruct overloads and CreateChildContainer throw NotSupportedException.
 * Registrations made directly on TinyIoC, without going through the adapter, do not fire the
 * queued callbacks.
 */
using System;
using System.Collections.Generic;
using Brimeto.Logging;
using MvvmCross.Base;
using MvvmCross.IoC;
using TinyIoC;
using TIoCContainer = TinyIoC.TinyIoCContainer;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Application
{
    /// <summary>
    /// A DI/IOC container that is an adapter to the actual TinyIoC container.
    /// </summary>
    /// <remarks>A good practice is to not take dependency on MVVMCross in the main body of the code. </remarks>
    public class TinyIoCMvxIoCAdapter: MvxSingleton<IMvxIoCProvider>, IMvxIoCProvider
    {
        /// <summary>
        /// This is a helper function that assists the IoC container in conjunction with the Setup for resolves.
        /// </summary>
        public void CallbackWhenRegistered(Type type, Action action)
        {
            Log.Instance(this).TraceFormat("CallbackWhenRegistered for type: {0}", type);
            lock (_registrationCallbackLock)
            {
                // Several callbacks can wait on the same type, and they are kept in the order they
                // were added. If the type is already registered, a new callback is not run now; it
                // waits for the next registration of that type through this adapter.
                if (!_registrationCallbacks.TryGetValue(type, out var onRegister))
                {
                    onRegister = new List<Action>();
                    _registrationCallbacks.Add(type, onRegister);
                }
                onRegister.Add(action);
            }
        }

        /// <summary>
        /// This is a helper function that assists the IoC container in conjunction with the Setup for resolves.
        /// </summary>
        public void CallbackWhenRegistered<T>(Action action)
        {
            Log.Instance(this).TraceFormat("CallbackWhenRegistered for type: {0}", typeof(T));
            CallbackWhenRegistered(typeof(T), action);
        }

        /// <summary>
        /// Each registration method calls this after registering with TinyIoC, so a callback that
        /// resolves the type finds it already registered.
        /// </summary>
        private void OnRegistration(Type service)
        {
            lock (_registrationCallbackLock)
            {
                if (_registrationCallbacks.TryGetValue(service, out var onRegister))
                {
                    // Removing the list before running it means each queued callback runs only
                    // once, even if the type is registered again. The callbacks run while the lock
                    // is held.
                    _registrationCallbacks.Remove(service);
                    foreach (var callback in onRegister)
                        callback();
                }
            }
        }

        /// <summary>
        /// Maps a service type to the callbacks that are waiting for it to be registered. Access is
        /// guarded by _registrationCallbackLock.
        /// </summary>
        private readonly Dictionary<Type, List<Action>> _registrationCallbacks;
        private object _registrationCallbackLock = new object();

        public TinyIoCMvxIoCAdapter()
        {
            _registrationCallbacks = new Dictionary<Type, List<Action>>();
        }

        public bool CanResolve(Type type)
        {
            Log.Instance(this).TraceFormat("CanResolve called for type: {0}", type);
            return TIoCContainer.Current.CanResolve(type);
        }

        public bool CanResolve<T>() where T : class
        {
            Log.Instance(this).TraceFormat("CanResolve called for t: {0}", typeof(T));
            return TIoCContainer.Current.CanResolve<T>();
        }

        public object Create(Type type)
        {
            Log.Instance(this).TraceFormat("Create called for type: {0}", type);
            return TIoCContainer.Current.Resolve(type);
        }

        public T Create<T>() where T : class
        {
            Log.Instance(this).TraceFormat("Create called for t: {0}", typeof(T));
            return TIoCContainer.Current.Resolve<T>();
        }

        /// <summary>
        /// Makes no singleton guarantee of its own: whether the same instance comes back depends
        /// entirely on how the type was registered.
        /// </summary>
        public object GetSingleton(Type type)
        {
            return Create(type);
        }

        public T GetSingleton<T>() where T : class
        {
            return Create<T>();
        }

        /// <summary>
        /// Parameterless construction is a plain resolve of the type, the same as Create.
        /// </summary>
        public object IoCConstruct(Type type)
        {
            Log.Instance(this).TraceFormat("IoCConstruct called for: {0}", type);
            return TIoCContainer.Current.Resolve(type);
        }

        public T IoCConstruct<T>() where T : class
        {
            Log.Instance(this).TraceFormat("IoCConstruct called for: {0}", typeof(T));
            return TIoCContainer.Current.Resolve<T>();
        }

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            Log.Instance(this).TraceFormat("RegisterSingleton called for: {0}", tInterface);
            // Wrapping the constructor in Lazy means it is not run at registration time. It runs
            // on the first resolve, and every later resolve returns that same object.
            var lazyInstance = new Lazy<object>(theConstructor);
            TIoCContainer.Current.Register(tInterface, (c, ops) => lazyInstance.Value);
            OnRegistration(tInterface);
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor)
            where TInterface : class
        {
            Log.Instance(this).TraceFormat("RegisterSingleton called for: {0}", typeof(TInterface));
            var lazyInstance = new Lazy<TInterface>(theConstructor);
            TIoCContainer.Current.Register(((c, ops) => lazyInstance.Value));
            OnRegistration(typeof(TInterface));
        }


        public void RegisterSingleton(Type tInterface, object theObject)
        {
            Log.Instance(this).TraceFormat("RegisterSingleton called for: {0}, {1}", tInterface, theObject);
            // Registers the given object itself, so every resolve returns this exact instance.
            TIoCContainer.Current.Register(tInterface, theObject);
            OnRegistration(tInterface);
        }

        public void RegisterSingleton<TInterface>(TInterface theObject)
            where TInterface : class
        {
            Log.Instance(this).TraceFormat("RegisterSingleton called for: {0}, {1}", typeof(TInterface), theObject);
            TIoCContainer.Current.Register(theObject);
            OnRegistration(typeof(TInterface));
        }

        public void RegisterType(Type tFrom, Type tTo)
        {
            Log.Instance(this).TraceFormat("RegisterType called for: {0}, {1}", tFrom, tTo);
            // Marked multi-instance, so each resolve builds a new tTo.
            TIoCContainer.Current.Register(tFrom, tTo).AsMultiInstance();
            OnRegistration(tFrom);
        }

        public void RegisterType<TInterface>(Func<TInterface> theConstructor)
            where TInterface : class
        {
            Log.Instance(this).TraceFormat("RegisterSingleton called for: {0}", typeof(TInterface));
            // The factory calls theConstructor on every resolve and does not cache the result, so
            // each resolve gets whatever the constructor returns that time.
            TIoCContainer.Current.Register((c, ops) => theConstructor());
            OnRegistration(typeof(TInterface));
        }

        public void RegisterType(Type tInterface, Func<object> theConstructor)
        {
            Log.Instance(this).TraceFormat("RegisterSingleton called for: {0}", tInterface);
            TIoCContainer.Current.Register(tInterface, (c, ops) => theConstructor());
            OnRegistration(tInterface);
        }

        public void RegisterType<TFrom, TTo>()
            where TFrom : class
            where TTo : class, TFrom
        {
            Log.Instance(this).TraceFormat("RegisterType called for: {0}, {1}", typeof(TFrom), typeof(TTo));
            // Also multi-instance, just like the non-generic RegisterType(Type, Type).
            TIoCContainer.Current.Register<TFrom, TTo>().AsMultiInstance();
            OnRegistration(typeof(TFrom));
        }

        public object Resolve(Type type)
        {
            Log.Instance(this).TraceFormat("Resolve called for: {0}", type);
            return TIoCContainer.Current.Resolve(type);
        }

        public T Resolve<T>() where T : class
        {
            Log.Instance(this).TraceFormat("Resolve called for: {0}", typeof(T));
            return TIoCContainer.Current.Resolve<T>();
        }

        public bool TryResolve(Type type, out object resolved)
        {
            Log.Instance(this).TraceFormat("TryResolve called for: {0}", type);
            return TIoCContainer.Current.TryResolve(type, out resolved);
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            Log.Instance(this).TraceFormat("TryResolve called for: {0}", typeof(T));
            return TIoCContainer.Current.TryResolve<T>(out resolved);
        }

        /// <summary>
        /// Construction with arguments is not passed on to TinyIoC, so this overload and the other
        /// argument-taking overloads always throw.
        /// </summary>
        public T IoCConstruct<T>(IDictionary<string, object> arguments) where T : class
        {
            throw new NotSupportedException();
        }

        public T IoCConstruct<T>(object arguments) where T : class
        {
            throw new NotSupportedException();
        }

        public T IoCConstruct<T>(params object[] arguments) where T : class
        {
            throw new NotSupportedException();
        }

        public object IoCConstruct(Type type, IDictionary<string, object> arguments)
        {
            throw new NotSupportedException();
        }

        public object IoCConstruct(Type type, object arguments)
        {
            throw new NotSupportedException();
        }

        public object IoCConstruct(Type type, params object[] arguments)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Child containers cannot be created, because every call works against the one global
        /// TinyIoC container.
        /// </summary>
        public IMvxIoCProvider CreateChildContainer()
        {
            throw new NotSupportedException();
        }
    }
}
