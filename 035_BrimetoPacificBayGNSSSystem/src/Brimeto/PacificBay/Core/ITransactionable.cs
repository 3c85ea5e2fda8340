/*
 * Marks an object as carrying a settable integer transaction identifier.
 */
namespace Brimeto.PacificBay.Core
{
    public interface ITransactionable
    {
        int TransactionID{get; set;}
    }
}
