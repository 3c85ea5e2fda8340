// Small replacement for MvvmCross's MvxSingleton<T> (MvvmCross is not served by any registry),
// written from this program's calls: 004's TinyIoCMvxIoCAdapter derives from
// MvxSingleton<IMvxIoCProvider>, and the Mvx facade reads the instance.
namespace MvvmCross.Base
{
    /// <summary>
    /// Creating a derived object makes it the shared <see cref="Instance"/>; a later one replaces
    /// it.
    /// </summary>
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        protected MvxSingleton()
        {
            Instance = (TInterface)(object)this;
        }

        public static TInterface Instance { get; private set; }
    }
}
