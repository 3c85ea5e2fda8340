/*
 * Decides whether the dialog's positive button shows for an AlertButtons value. No and Cancel hide
 * it, and every other value leaves it visible, whether or not the switch lists it.
 */
using System;
using System.Globalization;
using System.Windows;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Views.ValueConverters
{
    public class DialogPositiveButtonVisibilityConverter : BaseValueConverter
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var button = (ViewModels.SubViews.AlertViewModel.AlertButtons) value;
            switch (button)
            {
                case ViewModels.SubViews.AlertViewModel.AlertButtons.No:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Cancel:
                    // Hidden, rather than Collapsed, keeps the button's slot reserved in the
                    // layout.
                    return Visibility.Hidden;
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Custom:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Yes:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.OkCancel:
                case ViewModels.SubViews.AlertViewModel.AlertButtons.Ok:
                    return Visibility.Visible;
            }

            // Reached only for values that the switch does not name, and these get Visible too.
            return Visibility.Visible;
        }
    }
}
