/*
 * Resolves an antenna type number: an index given through SetIndex wins, and otherwise the name
 * given through SetKey is looked up in SatelliteIdConverter.AntennaTypes, with 0 meaning nothing
 * was found.
 */
using System;

internal sealed class IndexResolver
{
    private string AntennaName { get; set; }
    private int AntennaType { get; set; }


    public IndexResolver()
    {
        this.AntennaName = string.Empty;
        // -1 marks that no index was set, and GetConfiguredAntennaType turns it into 0.
        this.AntennaType = -1;
    }

    public int Resolve()
    {
        int antennaType = this.GetConfiguredAntennaType();
        // 0 counts as unset here, so SetIndex(0) still falls through to the name lookup.
        if (antennaType != 0)
            return antennaType;

        return this.LookUpAntennaType();
    }
    
    public void SetKey(string antennaName)
    {
        this.AntennaName = antennaName;
    }

    /// <summary>
    /// Never consults the name table and returns 0 when no index was set.
    /// </summary>
    public int PeekIndex()
    {
        return this.GetConfiguredAntennaType();
    }

    public void SetIndex(int antennaType)
    {
        this.AntennaType = antennaType;
    }

    private int GetConfiguredAntennaType()
    {
        int antennaType = 0;

        if (this.AntennaType != -1)
        {
            antennaType = this.AntennaType;
        }
        
        return antennaType;
    }

    private int LookUpAntennaType()
    {
        int antennaType = 0;

        // A null or empty name skips the lookup and yields 0.
        if (String.IsNullOrEmpty(this.AntennaName) == false)
        {
            // TryGetValue leaves antennaType at 0 on a miss; the reset keeps that explicit.
            if (SatelliteIdConverter.AntennaTypes.TryGetValue(this.AntennaName, out antennaType) == false)
            {
                antennaType = 0;
            }
        }

        return antennaType;
    }
}
