/*
 * Carries an option key for a server request; the key is checked as a non-null, non-empty string
 * in the constructor and can't be changed from outside afterwards.
 */
using System;

namespace Brimeto.GNSSDirect.Server.v1
{
    public class InstallOptionRequest : IServerRequest
    {
        #region *** Private Fields ***
        private string _OptionKey;
        
        #endregion *** Private Fields ***

        #region *** Public Properties ***
        public string OptionKey { get { return _OptionKey; } private set { _OptionKey = value; } }

        #endregion *** Public Properties ***
        #region *** Constructors and Destructors ***
        /// <summary>
        /// Leaves OptionKey null, so code that reads it must handle that case.
        /// </summary>
        public InstallOptionRequest() { }
        public InstallOptionRequest(string optionKey)
        {
            if (optionKey == null)
            {
                throw new ArgumentNullException("optionKey");
            }
            // Null is caught above and raises ArgumentNullException, so only an empty string
            // reaches this ArgumentException.
            if (string.IsNullOrEmpty(optionKey))
            {
                throw new ArgumentException("optionKey code is null or empty string");
            }
            else
            {
                OptionKey = optionKey;
            }
        }
        #endregion *** Constructors and Destructors ***
    }
}
