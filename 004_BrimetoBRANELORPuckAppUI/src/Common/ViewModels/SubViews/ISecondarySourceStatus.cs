namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels.SubViews
{
    /// <summary>
    /// The status screen's secondary correction source: its type and up to four labelled data points.
    /// </summary>
    public interface ISecondarySourceStatus
    {
        string CorrectionType { get; }

        string DataPointOneLabel { get; }
        string DataPointOneData { get; }
        bool DataPointOneHidden { get; }

        string DataPointTwoLabel { get; }
        string DataPointTwoData { get; }
        bool DataPointTwoHidden { get; }

        string DataPointThreeLabel { get; }
        string DataPointThreeData { get; }
        bool DataPointThreeHidden { get; }

        string DataPointFourLabel { get; }
        string DataPointFourData { get; }
        bool DataPointFourHidden { get; }

        /// <summary>
        /// How many of the four data points are shown.
        /// </summary>
        int DataRowCount { get; }
    }
}
