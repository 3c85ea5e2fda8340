/*
 * Builds GNSSEngine objects from one fixed, non-empty protocol collection and, when created from a
 * parameter dictionary, applies that dictionary's "logging" value to the new engine. The value is
 * split on '|' into options: "replay" asks for replay logging, and "logcat=X" sets the log4net
 * root level for the whole process. Replay state and folder are written to the engine only when
 * the requested replay flag differs from the engine's current flag. UpdateParameters is public, so
 * callers can apply new parameters to an engine that already exists.
 */
using System;
using System.Collections.Generic;
using Brimeto.PacificBay.GNSS.System.Protocols;
using log4net;
using log4net.Core;
using log4net.Repository.Hierarchy;
using System.IO;

namespace Brimeto.PacificBay.GNSS.Engine
{
    /// <summary>
    /// The default factory for returning <see cref="IGNSSEngine"/> instances. An instance of a <see cref="GNSSEngine"/> object is
    /// instantiated and returned.
    /// </summary>
    public class DefaultGNSSEngineFactory : IGNSSEngineFactory
    {
        /// <summary>
        /// This factory passes the same collection reference to every engine it creates.
        /// </summary>
        private GNSSProtocolCollection _gnssProtocols = null;

        /// <summary>
        /// Constructs a <see cref="DefaultGNSSEngineFactory"/> object using the given collection of <paramref name="gnssProtocols">GNSS protocols</paramref>.
        /// </summary>
        public DefaultGNSSEngineFactory(GNSSProtocolCollection gnssProtocols)
        {
            // Checking here means neither Create overload can hand a null or empty collection to
            // GNSSEngine.
            if (gnssProtocols == null) throw new ArgumentNullException("Collection of IGNSSProtocol objects cannot be null.");
            if (gnssProtocols.Count == 0) throw new ArgumentException("Collection of IGNSSProtocol objects cannot be empty.");
            _gnssProtocols = gnssProtocols;
        }

        /// <summary>
        /// Creates a <see cref="IGNSSEngine"/> object using this factory's default parameters.
        /// </summary>
        /// <param name="connectionUri">An ignored <see cref="Uri"/></param>
        /// <returns>A non-null <see cref="IGNSSEngine"/> instance</returns>
        public virtual IGNSSEngine Create(Uri connectionUri)
        {
            // No logging parameters are applied here, so the root log level and the engine's
            // replay state keep their current values.
            return new GNSSEngine(_gnssProtocols);
        }

        /// <summary>
        /// Creates a <see cref="IGNSSEngine"/> object using the given collection of key-value <paramref name="uriParameters"/> to set properties.
        /// </summary>
        /// <returns>A non-null <see cref="IGNSSEngine"/> instance</returns>
        public virtual IGNSSEngine Create(IDictionary<string, string> uriParameters)
        {
            var obj = new GNSSEngine(_gnssProtocols);
            UpdateParameters(obj, uriParameters); // we let the given engine know the logging state. This logging state can be updated at any time once the object exists.
            return obj;
        }

        public void UpdateParameters(IGNSSEngine gnssEngine, IDictionary<string, string> uriParameters)
        {
            // Engines without IGNSSEngineReplayLogging are left untouched, and so is the root log
            // level, because the method returns before any logcat option is read. uriParameters
            // must not be null, since TryGetValue is called on it directly.
            var gnssEngineWithLogging = gnssEngine as IGNSSEngineReplayLogging;
            if (gnssEngineWithLogging == null)
            {
                return;
            }

            string loggingValue = string.Empty;
            string gnssDataFolder = string.Empty;
            // When a key is absent, TryGetValue sets the out value to null, so the empty-string
            // initializers are overwritten; IsNullOrEmpty below covers both cases.
            uriParameters.TryGetValue("logging", out loggingValue);
            uriParameters.TryGetValue("GNSS_DATA_FOLDER", out gnssDataFolder);

            // With no logging value nothing changes, so an engine that already has replay logging
            // on keeps it on.
            if (string.IsNullOrEmpty(loggingValue))
            {
                return;
            }

            var enableReplayLogging = false;

            // Example: "replay|logcat=D" sets the replay flag and then the root level to Debug.
            // Keys are matched case-sensitively, unknown keys are skipped, and if several logcat
            // options appear, the last one wins.
            foreach (var loggingOption in loggingValue.Split('|'))
            {

                var operationKeyValue = loggingOption.Split('=');

                if (operationKeyValue.Length == 0)
                {
                    continue;
                }
                
                switch (operationKeyValue[0])
                {
                    case "replay":
                        enableReplayLogging = true;
                        break;
                    case "logcat":
                        // A bare "logcat" has no level to apply, so the loop moves on to the next
                        // option.
                        if (operationKeyValue.Length <= 1)
                        {
                            continue;
                        }

                        // V and T both map to Trace, and S turns logging Off; any other letter
                        // leaves the level as it is. The change affects every logger in the
                        // default repository, not only this engine.
                        switch (operationKeyValue[1])
                        {
                            case "V":
                            case "T":
                                ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Trace;
                                ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                break;
                            case "D":
                                ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Debug;
                                ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                break;
                            case "I":
                                ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Info;
                                ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                break;
                            case "W":
                                ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Warn;
                                ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                break;
                            case "E":
                                ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Error;
                                ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                break;
                            case "F":
                                ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Fatal;
                                ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                break;
                            case "S":
                                ((Hierarchy)LogManager.GetRepository()).Root.Level = Level.Off;
                                ((Hierarchy)LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
                                break;
                        }

                        break;
                }

            }

            // The flag stays false unless "replay" is present, so a value such as "logcat=I" turns
            // replay logging off on an engine that had it on. The folder is written only when the
            // flag changes.
            if (enableReplayLogging != gnssEngineWithLogging.EnableReplayLogging)
            {
                if (string.IsNullOrEmpty(gnssDataFolder))
                {
                    // An empty folder falls back to the process's working directory at the time of
                    // this call.
                    gnssDataFolder = Directory.GetCurrentDirectory();
                }

                gnssEngineWithLogging.LoggingFolder = gnssDataFolder;
                gnssEngineWithLogging.EnableReplayLogging = enableReplayLogging;
            }

        }

    }

}
