/*
 * Event data carrying a settable view-model type, null until assigned.
 */
using System;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    public class ViewModelEventArgs : EventArgs
    {
        private Type _viewModelType;
        public Type ViewModelType
        {
            get { return _viewModelType; }
            set { _viewModelType = value; }
        }
    }
}
