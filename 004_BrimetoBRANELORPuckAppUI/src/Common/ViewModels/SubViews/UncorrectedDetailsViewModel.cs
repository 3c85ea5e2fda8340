/*
 * Fills the source status panel when no correction is in use. CorrectionType gives the localized
 * Uncorrected text, and all four data slots are empty and hidden.
 */
using MvvmCross.Navigation;
using System.Text;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Utilities;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    public class UncorrectedDetailsViewModel : MvxViewModelEx, IPrimarySourceStatus, ISecondarySourceStatus
    {
        public UncorrectedDetailsViewModel(IMvxNavigationService navigationService) : base(navigationService)
        {
        }

        public string CorrectionType => Vernacular.Catalog.GetString("Uncorrected");

        public string DataPointOneLabel => string.Empty;
        public string DataPointOneData => string.Empty;
        public bool DataPointOneHidden => true;

        public string DataPointTwoLabel => string.Empty;
        public string DataPointTwoData => string.Empty;
        public bool DataPointTwoHidden => true;

        public string DataPointThreeLabel => string.Empty;
        public string DataPointThreeData => string.Empty;
        public bool DataPointThreeHidden => true;

        public string DataPointFourLabel => string.Empty;
        public string DataPointFourData => string.Empty;
        public bool DataPointFourHidden => true;


        /// <summary>
        /// Reports one row while every data slot is hidden, compared with three in
        /// SBASDetailsViewModel, which shows three slots.
        /// </summary>
        public int DataRowCount => 1;
    }
}
