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
            IsCancelable = isCancelable;
            IsLarge = isLarge;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }

        public string PositiveButtonText { get; private set; }

        public string NegativeButtonText { get; private set; }

        public AlertButtons Buttons { get; private set; }

        /// <summary>
        /// As the caller gave it (the app's confirmations set it).
        /// </summary>
        public bool IsCancelable { get; private set; }

        /// <summary>
        /// As the caller gave it.
        /// </summary>
        public bool IsLarge { get; private set; }
    }
}
