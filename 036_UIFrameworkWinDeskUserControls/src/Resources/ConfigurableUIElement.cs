namespace UIFramework.WinDesk.Resources
{
    /// <summary>
    /// A part of the frame an application may configure (see CommonWindowFrame.ConfigurationParts).
    /// This program configures none.
    /// </summary>
    public enum ConfigurableUIElement
    {
    }
}
