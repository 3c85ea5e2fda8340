// Small replacement for TinyIoC (not served by any registry), written from this program's calls:
// the lifetime settings chained onto Register(...) and RegisterMultiple(...).
using System.Collections.Generic;

namespace TinyIoC
{
    /// <summary>
    /// Sets the lifetime of the registration just made.
    /// </summary>
    public sealed class RegisterOptions
    {
        private readonly TinyIoCContainer.Registration _registration;

        internal RegisterOptions(TinyIoCContainer.Registration registration)
        {
            _registration = registration;
        }

        /// <summary>
        /// Every resolve hands out the one object, made on the first resolve.
        /// </summary>
        public RegisterOptions AsSingleton()
        {
            _registration.Singleton = true;
            return this;
        }

        /// <summary>
        /// Every resolve makes a new object. An instance registration keeps handing out its
        /// instance.
        /// </summary>
        public RegisterOptions AsMultiInstance()
        {
            _registration.Singleton = false;
            return this;
        }
    }

    /// <summary>
    /// Sets the lifetime of every registration made by one RegisterMultiple call.
    /// </summary>
    public sealed class MultiRegisterOptions
    {
        private readonly IList<TinyIoCContainer.Registration> _registrations;

        internal MultiRegisterOptions(IList<TinyIoCContainer.Registration> registrations)
        {
            _registrations = registrations;
        }

        public MultiRegisterOptions AsSingleton()
        {
            foreach (var registration in _registrations)
                registration.Singleton = true;
            return this;
        }
    }
}
