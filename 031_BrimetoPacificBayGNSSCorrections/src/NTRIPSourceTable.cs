/*
 * Holds source-table entries as a read-only view over the caller's list; ReadOnlyCollection wraps
 * rather than copies, so later changes to that list show through.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Brimeto.PacificBay.GNSS.Corrections
{
    public class NTRIPSourceTable
    {
        public ReadOnlyCollection<NTRIPSourceTableEntry> Entries { get; private set; }

        public NTRIPSourceTable(List<NTRIPSourceTableEntry> entries)
        {
            Entries = new ReadOnlyCollection<NTRIPSourceTableEntry>(entries);
        }
    }
}
