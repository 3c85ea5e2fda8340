using System;

internal sealed class IndexResolver
{
    private string Signalling { get; set; }
    private int BaudRate { get; set; }


    public IndexResolver()
    {
        this.Signalling = string.Empty;
        this.BaudRate = -1;
    }

    public int Resolve()
    {
        // A set index of 0 reads the same as "no index", so the lookup still runs; any other
        // value, including negatives other than -1, is returned as is.
        int baudSize = this.GetBaudRateSizeInternal();
        if (baudSize != 0)
            return baudSize;

        return this.GetPortSettingsSize();
    }
    
    public void SetKey(string signalling)
    {
        this.Signalling = signalling;
    }

    public int PeekIndex()
    {
        return this.GetBaudRateSizeInternal();
    }

    public void SetIndex(int baudRate)
    {
        this.BaudRate = baudRate;
    }

    private int GetBaudRateSizeInternal()
    {
        int size = 0;

        // -1 is the unset marker from the constructor; it maps to 0.
        if (this.BaudRate != -1)
        {
            size = this.BaudRate;
        }
        
        return size;
    }

    private int GetPortSettingsSize()
    {
        int size = 0;

        if (String.IsNullOrEmpty(this.Signalling) == false)
        {
            // TryGetValue leaves size at 0 on a miss; the reset keeps that explicit.
            if (SatelliteIdConverter.dxg.TryGetValue(this.Signalling, out size) == false)
            {
                size = 0;
            }
        }

        return size;
    }
}
