/*
 * Defines the state entry hooks, with and without an entry parameter.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.State
{
    public interface IStateEnterable
    {
        void Entered();
    }

    public interface IStateEnterable<TParam>
    {
        void Entered(TParam parameter);
    }
}
