namespace Brimeto.GNSSDirectUIInvoker.Resources
{
    /// <summary>
    /// Names the resource catalog (ResourceCatalog.resx beside it): App.GetMainResourceCatalog
    /// finds this type by name and loads the resources named after its namespace.
    /// </summary>
    internal static class ResourceCatalog
    {
    }
}
