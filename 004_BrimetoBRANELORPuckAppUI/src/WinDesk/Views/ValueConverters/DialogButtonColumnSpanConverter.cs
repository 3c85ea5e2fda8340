/*
 * Gives the column span for an alert dialog's button from an AlertButtons value, returned as a
 * boxed int. Yes, Ok, Custom and Cancel all span 2 columns.
 */
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class DialogButtonColumnSpanConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var selectedButton = (ViewModels.SubViews.AlertViewModel.AlertButtons) value;
            switch (selectedButton)
            {
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Yes:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Ok:
                    return 2;
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Custom:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Cancel:
                    return 2;
            }

            // Any other member spans one column. For example, OkCancel returns 1 and Ok returns 2.
            return 1;
        }
    }
}
