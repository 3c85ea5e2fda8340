/*
 * Decides whether the dialog's negative button shows for an AlertButtons value, and returns a WPF
 * Visibility. Yes and Ok hide it, and every other value shows it.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class DialogNegativeButtonVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var button = (ViewModels.SubViews.AlertViewModel.AlertButtons) value;
            switch (button)
            {
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Yes:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Ok:
                    // Hidden, unlike Collapsed, keeps the button's layout space, so the other
                    // dialog elements keep their positions.
                    return Visibility.Hidden;
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Custom:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Cancel:
                    return Visibility.Visible;
            }

            // No, OkCancel and any other member that is not listed also show the negative button.
            return Visibility.Visible;
        }
    }
}
