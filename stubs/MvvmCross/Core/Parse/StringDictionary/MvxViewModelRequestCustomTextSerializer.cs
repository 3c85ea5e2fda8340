// Small replacement for MvvmCross's view model request text serializer (MvvmCross is not served
// by any registry), written from this program's calls: PositionSourceViewModel reads its back
// target with DeserializeObject<MvxViewModelRequest>(text).
using System;
using System.Linq;
using MvvmCross.ViewModels;

namespace MvvmCross.Core.Parse.StringDictionary
{
    /// <summary>
    /// Reads a request from the full name (or assembly-qualified name) of its view model type.
    /// </summary>
    public class MvxViewModelRequestCustomTextSerializer
    {
        public T DeserializeObject<T>(string inputText)
        {
            if (typeof(T) != typeof(MvxViewModelRequest))
                throw new NotSupportedException(string.Format("Only {0} can be read, not {1}.", typeof(MvxViewModelRequest), typeof(T)));
            if (string.IsNullOrWhiteSpace(inputText))
                throw new ArgumentException("No view model type name.", nameof(inputText));

            string typeName = inputText.Trim();
            Type viewModelType = Type.GetType(typeName)
                ?? AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(typeName))
                    .FirstOrDefault(t => t != null);
            if (viewModelType == null || !typeof(IMvxViewModel).IsAssignableFrom(viewModelType))
                throw new ArgumentException(string.Format("{0} names no view model type.", typeName), nameof(inputText));

            return (T)(object)new MvxViewModelRequest(viewModelType, null, null);
        }
    }
}
