/*
 * Data holder that pairs a source's prompt and name with its connection type and connection info.
 */
using MvvmCross.Commands;
using Brimeto.PacificBay.Connections.Core;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels
{
    public class PositionSourceTypeInfo
    {
        public string Prompt { get; set; }
        public string Name { get; set; }
        public ConnectionType SourceType { get; set; }

        public ConnectionInfo SourceInfo { get; set; }
    }
}
