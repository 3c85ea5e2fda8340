/*
 * Picks a grid column for an alert dialog's button from an AlertButtons value. Yes and Ok go to
 * column 0, while Custom and Cancel go to column 3.
 */
using System;
using System.Globalization;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class DialogButtonColumnConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var button = (ViewModels.SubViews.AlertViewModel.AlertButtons) value;
            switch (button)
            {
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Yes:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Ok:
                    return 0;
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Custom:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Cancel:
                    return 3;
            }

            // Members that are not listed above, such as No or OkCancel, end up here and also get
            // column 3.
            return 3;
        }
    }
}
