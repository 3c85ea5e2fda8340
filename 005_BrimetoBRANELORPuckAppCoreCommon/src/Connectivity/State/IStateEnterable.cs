/*
 * Entry hooks that the context's ChangeTo overloads require, for entering a state with or without
 * a parameter.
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
