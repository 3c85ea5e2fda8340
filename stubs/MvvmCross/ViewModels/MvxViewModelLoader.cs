// Small replacement for MvvmCross's view model loader (MvvmCross is not served by any registry),
// written from this program's calls: a view model is built through the IoC provider and then
// its Init method is called, as 004's PositionSourceViewModel expects
// (Init(RestrictedModeNavigationParameters)).
using System;
using System.Reflection;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Builds the view model with Mvx.IocConstruct and calls each public Init(parameters) it has
    /// with a new parameter object: requests carry no values, so its properties keep their
    /// defaults.
    /// </summary>
    public class MvxViewModelLoader
    {
        public IMvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(request.ViewModelType);
            foreach (MethodInfo init in request.ViewModelType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (init.Name != "Init")
                    continue;

                ParameterInfo[] parameters = init.GetParameters();
                if (parameters.Length != 1 || !parameters[0].ParameterType.IsClass || parameters[0].ParameterType.GetConstructor(Type.EmptyTypes) == null)
                    throw new NotSupportedException(string.Format("{0}.Init must take one object with a parameterless constructor.", request.ViewModelType));

                init.Invoke(viewModel, new[] { Activator.CreateInstance(parameters[0].ParameterType) });
            }
            return viewModel;
        }
    }
}
