// Small replacement for MvvmCross's MvxViewModelRequest (MvvmCross is not served by any
// registry), written from this program's calls: new MvxViewModelRequest(type, null, null),
// MvxViewModelRequest<T>.GetDefaultRequest(), ViewModelType.
using System;
using System.Collections.Generic;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Asks a presenter to show a view model of <see cref="ViewModelType"/>. This program passes
    /// no parameter or presentation values (always null), so none are kept.
    /// </summary>
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IDictionary<string, string> parameterValues, IDictionary<string, string> presentationValues)
        {
            if (viewModelType == null)
                throw new ArgumentNullException(nameof(viewModelType));
            ViewModelType = viewModelType;
        }

        public Type ViewModelType { get; private set; }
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
