namespace UIFramework.WinDesk.Alerts
{
    /// <summary>
    /// The texts and buttons of an alert a window frame shows.
    /// </summary>
    public class AlertViewModel
    {
        public AlertViewModel(string title, string message, string positiveButtonText, string negativeButtonText, AlertButtons buttons, bool isCancelable, bool isLarge)
        {
            Title = title;
            Message = message;
            PositiveButtonText = positiveButtonText;
            NegativeButtonText = negativeButtonText;
            Buttons = buttons;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string PositiveButtonText { get; private set; }

        public string NegativeButtonText { get; private set; }

        public AlertButtons Buttons { get; private set; }
    }
}
