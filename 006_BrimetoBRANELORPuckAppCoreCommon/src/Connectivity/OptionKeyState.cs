/*
 * Pairs an option key string with one of four status values, both fixed when the instance is
 * created.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity
{
    public class OptionKeyState
    {
        public enum State
        {
            Requested,
            Installing,
            Installed,
            Denied
        }

        private string _OptionKey;
        public string OptionKey
        {
            get { return _OptionKey; }
            private set { _OptionKey = value; }
        }

        private State _Status;
        public State Status
        {
            get { return _Status; }
            private set { _Status = value; }
        }

        /// <summary>
        /// Only code in the same assembly can create instances, and the private setters are used
        /// only here, so neither value changes afterwards.
        /// </summary>
        internal OptionKeyState(string opt, State state)
        {
            OptionKey = opt;
            Status = state;
        }
    }
}
