/*
 * Holds the file system locations the app uses. Every path is settable except LogPath, which is
 * read-only.
 */
namespace Brimeto.BRANELOR.PuckApp.Core.Common.Settings
{
    public interface IApplicationPaths
    {
        string ApplicationDataPath { get; set; }

        string LogPath { get; }

        string UserSettingsPath { get; set; }

        string LogFilePath { get; set; }

        string LegacySettingsFilePath { get; set; }

        string AppSettingsFilePath { get; set; }

        string DefaultUserSettingsFilePath { get; set; }
    }
}
