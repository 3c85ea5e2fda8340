// Small replacement for MvvmCross's MvxViewModelRequest (MvvmCross is not served by any
// registry), written from this program's calls: new MvxViewModelRequest(type, null, null),
// MvxViewModelRequest<T>.GetDefaultRequest(), ViewModelType.
using System;
using System.Collections.Generic;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Asks a presenter to show a view model of <see cref="ViewModelType"/>.
    /// </summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IDictionary<string, string> parameterValues, IDictionary<string, string> presentationValues)
        {
            if (viewModelType == null)
                throw new ArgumentNullException(nameof(viewModelType));
            ViewModelType = viewModelType;
            ParameterValues = parameterValues;
            PresentationValues = presentationValues;
        }

        public Type ViewModelType { get; private set; }

        /// <summary>
        /// Values handed to the view model; null when there are none.
        /// </summary>
        public IDictionary<string, string> ParameterValues { get; private set; }

        /// <summary>
        /// Values for the presenter; null when there are none.
        /// </summary>
        public IDictionary<string, string> PresentationValues { get; private set; }
    }

    public class MvxViewModelRequest<TViewModel> : MvxViewModelRequest where TViewModel : IMvxViewModel
    {
        public MvxViewModelRequest(IDictionary<string, string> parameterValues, IDictionary<string, string> presentationValues)
            : base(typeof(TViewModel), parameterValues, presentationValues)
        {
        }

        /// <summary>
        /// A request for <typeparamref name="TViewModel"/> without values.
        /// </summary>
        public static MvxViewModelRequest GetDefaultRequest()
        {
            return new MvxViewModelRequest<TViewModel>(null, null);
        }
    }
}
