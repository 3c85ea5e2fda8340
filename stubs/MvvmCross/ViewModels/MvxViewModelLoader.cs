// Small replacement for MvvmCross's view model loader (MvvmCross is not served by any registry),
// written from this program's calls: a view model is built through the IoC provider and then
// handed its navigation values through its Init method, as 004's PositionSourceViewModel
// expects (Init(RestrictedModeNavigationParameters)).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Builds the view model a request names.
    /// </summary>
    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(MvxViewModelRequest request);
    }

    /// <summary>
    /// Builds the view model with Mvx.IocConstruct and calls each public Init(parameters) it has:
    /// the parameter object is created and its properties are set from the request's parameter
    /// values by name (a property without a value keeps its default).
    /// </summary>
    public class MvxViewModelLoader : IMvxViewModelLoader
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

                init.Invoke(viewModel, new[] { Read(parameters[0].ParameterType, request.ParameterValues) });
            }
            return viewModel;
        }

        private static object Read(Type type, IDictionary<string, string> values)
        {
            object parameters = Activator.CreateInstance(type);
            if (values == null)
                return parameters;

            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                string text;
                if (property.CanWrite && values.TryGetValue(property.Name, out text))
                    property.SetValue(parameters, Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return parameters;
        }
    }
}
