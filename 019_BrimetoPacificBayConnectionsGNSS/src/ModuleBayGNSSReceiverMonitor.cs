using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

using Brimeto.Empower.Common;
using Brimeto.Empower.Manager;
using Brimeto.Logging;
using Brimeto.PacificBay.Core;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.PacificBay.Connections.GNSS.Core;
using Brimeto.PacificBay.Connections.Core.Schemes;
using Brimeto.PacificBay.Connections.Network;

namespace Brimeto.PacificBay.Connections.GNSS.Empower
{
    public interface IModuleBayGNSSReceiverMonitor : IGNSSReceiverMonitor, IDisposable
    {
        /// <summary>
        /// Specifies event raised when the Module Manager API is available/initialised. 
        /// </summary>
        event ProtectedEventHandler ModuleManagerAvailable;

        /// <summary>
        /// Specifies event raised when the Module Manager API is unavailable (usually after stopping the manager).
        /// </summary>
        event ProtectedEventHandler ModuleManagerUnavailable;

        /// <summary>
        /// The number of module bays that are available.
        /// </summary>
        uint ModuleBays { get; }
    }

    /// <summary>
    /// Monitors the Module-Bay API for changes/events in GNSS receivers.
    /// </summary>
    public class ModuleBayGNSSReceiverMonitor : IModuleBayGNSSReceiverMonitor
    {
        #region Events

		/// <summary>
		/// Specifies event raised when the Module Manager API is available/initialised.
		/// </summary>
		public event ProtectedEventHandler ModuleManagerAvailable;

		/// <summary>
		/// Specifies event raised when the Module Manager API is unavailable (usually after stopping the manager).
		/// </summary>
		public event ProtectedEventHandler ModuleManagerUnavailable;
			
		/// <summary>
		/// Specifies event raised when the list of active/discovered GNSS receivers has changed.
		/// </summary>
		public event ProtectedEventHandler<IReadOnlyCollection<ConnectionInfo>> GNSSReceiversChanged;

        #endregion

        #region Public Properties

        /// <summary>
        /// The number of module bays that are available.
        /// </summary>
        public uint ModuleBays { get; protected set; }
        #endregion

		public IReadOnlyCollection<ConnectionInfo> GNSSReceivers { get; private set; }

        #region Private Fields
		
        private ModuleManager _moduleManager;
        private Dictionary<int, ConnectionInfo> _gnssReceivers;
        private readonly uint BrimetoVID = 0x09A6; // Decimal 2462
        private object _apiSync = new object();
        private bool _isAPIAvailable;
        #endregion

        #region Constructor

        [SuppressMessage("Microsoft.Maintainability", "CA1506", Justification = "Allowing the couping, this is performance critical code and low in executable size, cannot warrant creating a new class.")]
        public ModuleBayGNSSReceiverMonitor()
        { }

        #endregion

        #region IGNSSReceiverMonitor

        /// <summary>
        /// Starts monitoring the module bays for changes in state, discovery of GNSS receivers.
        /// </summary>
        public virtual void Start()
        {
            try
            {
                // Calling Stop first unhooks and disposes any manager from an earlier Start, so
                // repeated starts never leave handlers attached twice.
                Stop();

                ModuleManager moduleManager = ModuleManager.Instance;

                // With no manager instance nothing is subscribed and the monitor stays idle; Start
                // can be called again later.
                if (moduleManager == null)
                {
                    return;
                }

                _moduleManager = moduleManager;

                // Handlers are attached before the availability check below, so an API that comes
                // up between the two steps still raises APIAvailable and is not missed.
                moduleManager.APIAvailable += OnModuleManagerApiAvailable;
                moduleManager.APIUnavailable += OnModuleManagerApiUnavailable;
                moduleManager.StatusChanged += OnStatusChanged;
                moduleManager.PropertiesChanged += OnModuleManagerPropertiesChanged;

                // If the API is already up, its available event may have fired before the
                // subscription, so the handler is run directly to do the initial discovery.
                if (moduleManager.IsAPIAvailable())
                {
                    OnModuleManagerApiAvailable(null,null);
                }
            }
            catch (Exception e)
            {
                Log.Instance<ModuleBayGNSSReceiverMonitor>(this).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Causes the class to stop monitoring the module manager for changes.
        /// </summary>
        public virtual void Stop()
        {
            // The field is cleared before unhooking, so handlers that are still running see null
            // and return early instead of using a manager that is being disposed.
            ModuleManager moduleManager = _moduleManager;
            _moduleManager = null;

            if (moduleManager != null)
            {
                moduleManager.APIUnavailable -= OnModuleManagerApiUnavailable;
                moduleManager.APIAvailable -= OnModuleManagerApiAvailable;
                moduleManager.StatusChanged -= OnStatusChanged;
                moduleManager.PropertiesChanged -= OnModuleManagerPropertiesChanged;
                moduleManager.Dispose();
                moduleManager = null;
            }

            // Resetting the flag lets the next Start run discovery again through the available
            // handler.
            _isAPIAvailable = false;
        }

        /// <summary>
        /// Disposed of resources
        /// </summary>
        public void Dispose()
        {
            Stop();
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Discover GNSS Receivers

        /// <summary>
        /// Rebuilds the receiver list by polling every bay. Each bay's state goes through the same
        /// ready/not-ready path as a live status event.
        /// </summary>
        private void DiscoverGNSSReceivers()
        {
            try
            {
                ModuleManager moduleManager = _moduleManager;
                if (moduleManager == null)
                    return;

                StatusChangedEventArgs eventArgs = null;

                for (uint bayIndex = 0; bayIndex < ModuleBays; bayIndex++)
                {
                    eventArgs = new StatusChangedEventArgs(moduleManager.GetModuleStatus(bayIndex));
                    ProcessModuleBayState(eventArgs);
                }

                // With no bays, for example after the API became unavailable, the public list is
                // cleared. The internal dictionary is left as it is.
                if(ModuleBays == 0)
                {
                    GNSSReceivers = null;
                }
            }
            catch (Exception e)
            {
               Log.Instance<ModuleBayGNSSReceiverMonitor>(this).Error(e.Message, e);
            }
        }
        #endregion

        #region ModuleManager Event Handlers

        /// <summary>
        /// Invoked when the Module Manager API becomes available.This is when the API has been initialised.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnModuleManagerApiAvailable(object sender, EventArgs eventArgs)
        {
            // TryEnter rather than Enter means a second call that overlaps one in progress is
            // dropped, not queued. The flag check below also stops a repeat notification from
            // initialising twice.
            if (!Monitor.TryEnter(_apiSync))
            {
                return;
            }

            if (_isAPIAvailable)
            {
                Monitor.Exit(_apiSync);
                return;
            }

            Log.Instance<ModuleBayGNSSReceiverMonitor>(this).Debug("[Module Manager] Api available.");

			try
			{
                // The bay count must be read first, because discovery loops up to ModuleBays and
                // finds nothing while it is still zero.
                InitialiseModuleManager();
                DiscoverGNSSReceivers();
                // The flag is set only after discovery succeeds. If it throws, the flag stays
                // false and a later availability notification retries.
                _isAPIAvailable = true;
                ModuleManagerAvailable.Publish();
            }
			catch (Exception e)
			{
               Log.Instance<ModuleBayGNSSReceiverMonitor>(this).Error(e.Message, e);
			}

            // The lock is released outside the try, and the catch swallows every exception, so the
            // exit runs on every path after a successful TryEnter.
            Monitor.Exit(_apiSync);
		}

		/// <summary>
		/// Invoked when the Module Manager API becomes unavailable. This is typically after the ModuleManager has been stopped.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="eventArgs"></param>
		private void OnModuleManagerApiUnavailable(object sender, EventArgs eventArgs)
		{
            if (!Monitor.TryEnter(_apiSync))
            {
                return;
            }

            if (!_isAPIAvailable)
			{
                Monitor.Exit(_apiSync);
                return;
            }
                
			try
            {
                Log.Instance<ModuleBayGNSSReceiverMonitor>(this).Debug("[Module Manager] Api unavailable.");
                // Zeroing the bay count makes any later discovery loop do nothing until the API
                // becomes available again and the count is re-read.
                ModuleBays = 0;
                _isAPIAvailable = false;
                PublishGNSSReceivedChanged(null, 0, null);
                ModuleManagerUnavailable.Publish();
            }
			catch (Exception e)
			{
               Log.Instance<ModuleBayGNSSReceiverMonitor>(this).Error(e.Message, e);
			}

            Monitor.Exit(_apiSync);
        }

        /// <summary>
        /// Handler for any status changes as signaled by the Module Manager.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnStatusChanged(object sender, StatusChangedEventArgs eventArgs)
        {
            // Events can arrive after Stop has cleared the manager; they are ignored then.
            if (_moduleManager == null) return;
            DiscoverGNSSReceivers();
        }

        /// <summary>
        /// Handler invoked when the properties for any module has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void OnModuleManagerPropertiesChanged(object sender, PropertiesChangeEventArgs eventArgs)
        {
            if (_moduleManager == null) return;
            DiscoverGNSSReceivers();
        }

        #endregion

        #region Private Methods

        private void InitialiseModuleManager()
        {
            try
            {
                ModuleManager moduleManager = _moduleManager;
                if (moduleManager == null)
                    return;

                ModuleBays = moduleManager.ModuleBayCount;
                Log.Instance<ModuleBayGNSSReceiverMonitor>(this).DebugFormat("[Module Manager] Initialised with {0} bay(s).", ModuleBays);
            }
            catch (Exception e)
            {
               Log.Instance<ModuleBayGNSSReceiverMonitor>(this).Error(e.Message, e);
            }
        }

        private void ProcessModuleBayState(StatusChangedEventArgs eventArgs)
        {
            // Ready bays may add or replace a receiver entry. Not-ready bays only clear one.
            if (eventArgs.Status.Ready)
            {
                ModuleManagerDeviceReady(eventArgs);
            }
            else
            {
                ModuleManagerDeviceNotReady(eventArgs);
            }
        }

        /// <summary>
        /// Called when a module becomes active. 
        /// </summary>
        /// <param name="eventArgs"></param>
        private void ModuleManagerDeviceReady(StatusChangedEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                return;
            }
			
            try
            {
                var connectedGNSSReceivers = _gnssReceivers;
				var moduleManager = _moduleManager;
                // If the API has gone away, every known non-null receiver is published as removed.
                // Passing a null dictionary resets the list to empty and raises the change event
                // once per entry.
                if (moduleManager == null || !moduleManager.IsAPIAvailable())
                {
                    if (connectedGNSSReceivers == null)
                    {
                        return;
                    }

                    foreach (KeyValuePair<int, ConnectionInfo> entry in connectedGNSSReceivers)
                    {
                        if (entry.Value != null && entry.Value.ConnectionType != 0)
                        {
                            PublishGNSSReceivedChanged(null, (uint)entry.Key, null);
                        }
                    }

                    connectedGNSSReceivers = null;
                    GNSSReceivers = null;
                    return;
                }

                // If the module bay is not a GNSS receiver. Don't continue
                uint moduleBayIndex = eventArgs.Status.ModuleBayIndex;
                IModuleStatus moduleStatus = eventArgs.Status;
                if (moduleStatus == null)
                {
                    PublishGNSSReceivedChanged(connectedGNSSReceivers, moduleBayIndex, null);
                    return;
                }

                List<IModuleUsbDetails> usbDetails = moduleStatus.UsbDetails;
                if (usbDetails == null || usbDetails.Count == 0)
                {
                    PublishGNSSReceivedChanged(connectedGNSSReceivers, moduleBayIndex, null);
                    return;
                }

                // Only the first USB interface's vendor ID is checked; a module whose GNSS device
                // is not listed first is treated as foreign.
                if (usbDetails[0].VendorID != BrimetoVID)
                {
                    Log.Instance<ModuleBayGNSSReceiverMonitor>(this).DebugFormat("[Module Manager] Device in bay: {0} is not a recognised GNSS receiver.", moduleBayIndex);
                    PublishGNSSReceivedChanged(connectedGNSSReceivers, moduleBayIndex, null);
                    return;
                }

                // If the module bay doesn't have a valid module or a properties dictionary associated we can't carry on. 
                Dictionary<string, string> moduleProperties = moduleManager.GetProperties(moduleBayIndex);
                // Missing properties return without publishing, so an entry already recorded for
                // this bay is kept.
                if (moduleProperties == null || moduleProperties.Count == 0)
                {
                    return;
                }

                // If the module available (It is assumed that internal GNSS modules have no external data connections and in all cases an internal data connection)
                if (!IsBrimetoGNSSModuleAvailable(moduleProperties))
                {
                    return;
                }
				
                // The dictionary is created lazily on the first recognised receiver, sized to the
                // bay count. With zero bays it stays null, and publishing resets to an empty list.
                if (connectedGNSSReceivers == null && ModuleBays > 0)
                {
                    connectedGNSSReceivers = new Dictionary<int,ConnectionInfo>((int)ModuleBays);
                }

                string moduleName;
                // A bay suffix is added only when there is more than one bay, and it is 1-based:
                // bay index 0 shows as "(BAY1)".
                if (ModuleBays > 1)
                {
                    moduleName = string.Format("{0} (BAY{1})", usbDetails[0].Model, (moduleBayIndex + 1));
                }
                else
                {
                    // With a single bay the index argument is passed but has no placeholder, so
                    // the name is just the model.
                    moduleName = string.Format("{0}", usbDetails[0].Model, moduleBayIndex);
                }

                String moduleSerialNumber = usbDetails[0].SerialNumber;
                // The identifier holds the serial number, which lets the connection factory find
                // the same module later even if it moves bays.
                Uri moduleIdentifier = new Uri("module:///serialid:" + moduleSerialNumber);
                ConnectionInfo gnssReceiverInfo = new ConnectionInfo(ConnectionType.Module, moduleName, moduleIdentifier);
                
                PublishGNSSReceivedChanged(connectedGNSSReceivers, moduleBayIndex, gnssReceiverInfo);
            }
            catch (Exception e)
            {
                Log.Instance<ModuleBayGNSSReceiverMonitor>(this).Error(e.Message, e);
            }
        }

        /// <summary>
        /// Called when a module has left the active module manager. This may occur when a module has been discover but for some reason stops responding
        /// for a period of time, or will occur if a module is removed.
        /// </summary>
        /// <param name="eventArgs"></param>
        private void ModuleManagerDeviceNotReady(StatusChangedEventArgs eventArgs)
		{
            if (eventArgs == null)
            {
                return;
            }

            // If we have no known GNSS modules, then this device isn't guaranteed to be a GNSS module.
            var connectedGNSSReceivers = _gnssReceivers;
            // With no known receivers there is nothing to remove, so unknown devices that become
            // not ready are ignored.
            if (connectedGNSSReceivers == null)
			{
                return;
            }

            // Determine the bay index. 
            uint moduleBayIndex = eventArgs.Status.ModuleBayIndex;

            // If the status is null we can't tell if this is a GNSS receiver. Miss it.
            IModuleStatus moduleStatus = eventArgs.Status;
            if (moduleStatus == null)
            {
                PublishGNSSReceivedChanged(connectedGNSSReceivers, moduleBayIndex, null);
                return;
            }

            // If we don't know the USB details we can't determine if this is a GNSS receiver.
            if (moduleStatus.UsbDetails == null)
			{
                PublishGNSSReceivedChanged(connectedGNSSReceivers, moduleBayIndex, null);
                return;
            }

            // If the module bay is not in the default value, then we don't have to do anything. 
            ConnectionInfo gnssReceiverConnection = null;
            // Every branch publishes null for the bay. The branches differ only in that a real
            // departure is also logged.
            if (!connectedGNSSReceivers.TryGetValue((int)moduleBayIndex, out gnssReceiverConnection) || connectedGNSSReceivers[(int)moduleBayIndex] == null)
			{
                PublishGNSSReceivedChanged(connectedGNSSReceivers, moduleBayIndex, null);
                return;
            }

            PublishGNSSReceivedChanged(connectedGNSSReceivers, moduleBayIndex, null);
			Log.Instance<ModuleBayGNSSReceiverMonitor>(this).DebugFormat("[Module Manager] GNSS Receiver in bay: {0} has departed.", moduleBayIndex);
        }

        /// <summary>
        /// Records one bay's receiver, with null meaning none, and republishes a fresh snapshot of
        /// the non-null entries. A null dictionary clears everything and publishes an empty list.
        /// </summary>
        private void PublishGNSSReceivedChanged(Dictionary<int, ConnectionInfo> gnssReceivers, uint bayIndex, ConnectionInfo positionSourceInfo)
		{
            if (gnssReceivers == null)
            {
                _gnssReceivers = null;
                GNSSReceivers = new ReadOnlyCollection<ConnectionInfo>(new List<ConnectionInfo>());
                GNSSReceiversChanged.Publish(GNSSReceivers);
                return;
            }

            // This compares the entry count with the bay index, not bay ranges. For example, with
            // two entries and bay 1, an existing key with an equal value suppresses the event;
            // with bay 2 the write always goes ahead. A bay with no key yet is added below.
            if (gnssReceivers.Count > bayIndex && gnssReceivers.ContainsKey((int)bayIndex))
            {
                ConnectionInfo value;
                if (!gnssReceivers.TryGetValue((int)bayIndex, out value))
                {
                    return;
                }

                if (Equals(value, positionSourceInfo))
                {
                    return;
                }
            }

            gnssReceivers[(int)bayIndex] = positionSourceInfo;
            // A new collection is built each time, so subscribers holding an earlier snapshot
            // never see it change.
            GNSSReceivers = new ReadOnlyCollection<ConnectionInfo>(gnssReceivers.Values.Where(entry => entry != null).ToList());
            _gnssReceivers = gnssReceivers;

            GNSSReceiversChanged.Publish(GNSSReceivers);
        }

        private bool IsBrimetoGNSSModuleAvailable(Dictionary<string, string> moduleProperties)
        {
            // If the internal GNSS resource uri looks OK then return true
            return GetGNSSModuleInternalConnectionUri(moduleProperties) != null;
        }

        /// <summary>
        /// A module counts as a usable GNSS receiver only if its converted properties contain an
        /// "Internal" resource; that resource's location is the connection target.
        /// </summary>
        private Uri GetGNSSModuleInternalConnectionUri(Dictionary<string, string> properties)
        {
            GNSSProperties gnssProperties = GNSSPropertiesConverter.Convert(properties);
            if (gnssProperties == null)
            {
                return null;
            }
            GNSSProperties.Resource gnssInternalResource;
            if (!gnssProperties.Resources.TryGetValue("Internal", out gnssInternalResource))
            {
                return null;
            }
            return gnssInternalResource.Location;
        }
        #endregion
    }
}
