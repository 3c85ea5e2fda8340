using System;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions
{
    /// <summary>
    /// Shows messages and questions to the user; the response callbacks run when the user answers.
    /// </summary>
    public interface IAlertService
    {
        void Show(string title, string message);

        void Show(string title, string message, Action onResponse);

        /// <summary>
        /// onResponse gets true when the user confirms.
        /// </summary>
        void Confirm(string title, string message, Action<bool> onResponse);

        void Confirm(string title, string message, string positiveButtonTitle, string negativeButtonTitle, Action<bool> onResponse);
    }
}
