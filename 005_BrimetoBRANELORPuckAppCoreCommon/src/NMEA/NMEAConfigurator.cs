/*
 * Keeps an editable list of NMEA output types in step with the saved user preferences, and sends
 * it to a receiver port when the user asks. Edits to the observable Current collection update a
 * bitmask with one bit per type; comparing it with the mask of the saved list drives
 * CurrentAndSavedDiffer. Save writes the list to the preferences, and Discard or a settings reload
 * rebuilds the list from them. Apply sends every type at 1 Hz and creates a short-lived
 * ApplyStateUpdater that turns engine events into ApplyState until the apply ends.
 * CanonicalNMEATypeComparer gives the types a fixed display order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.GNSSDirect;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.PacificBay.Core;
using System.Collections.Specialized;

namespace Brimeto.BRANELOR.PuckApp.Core.Common.NMEA
{
  /// <summary>
  /// NMEAConfigurator compares NMEAOutputSettingsItem.NMEAOutputType entities. In GNSS Status specification
  /// please find three comparison scenarios: Comparing inside NMEAConfigurator.NMEAType enum, comparing with
  /// same output type and comparing within generation of outputs (for example: GGA at 1Hz is same as GGA at 10Hz)
  /// </summary>
  public class CanonicalNMEATypeComparer : IComparer<NMEAOutputSettingsItem.NMEAOutputType>
  {
    /// <summary>
    /// Holds each output type's rank, indexed by the enum's integer value.
    /// </summary>
    private static readonly int[] ORDERING_INDEXES;

    static CanonicalNMEATypeComparer()
    {
      // The position in this list is the rank, so neighbours here sort together. For example, GBS
      // is at position 3 and GGA at 4, so Compare(GBS, GGA) is negative.
      NMEAOutputSettingsItem.NMEAOutputType[] outputs = new[]
      {
        NMEAOutputSettingsItem.NMEAOutputType.RMC,
        NMEAOutputSettingsItem.NMEAOutputType.GLL,
        NMEAOutputSettingsItem.NMEAOutputType.GGK,
        NMEAOutputSettingsItem.NMEAOutputType.GBS, // should be close to GGA
        NMEAOutputSettingsItem.NMEAOutputType.GGA, // GGA is very close to GBS as it also shows quality
        NMEAOutputSettingsItem.NMEAOutputType.GNS,
        NMEAOutputSettingsItem.NMEAOutputType.GST,
        NMEAOutputSettingsItem.NMEAOutputType.GST_PLUS, // GST_PLUS is very close to GST
        NMEAOutputSettingsItem.NMEAOutputType.VTG,
        NMEAOutputSettingsItem.NMEAOutputType.GSA,
        NMEAOutputSettingsItem.NMEAOutputType.GSV,
        NMEAOutputSettingsItem.NMEAOutputType.PTNL_PJK,
        NMEAOutputSettingsItem.NMEAOutputType.ZDA,
        NMEAOutputSettingsItem.NMEAOutputType.None
      };

      // The array is sized by the list length and indexed by enum value, so each listed value must
      // be below that length.
      ORDERING_INDEXES = new int[outputs.Length];
      for (int index = 0; index < outputs.Length; index++)
      {
        var output = outputs[index];
        ORDERING_INDEXES[(int) output] = index;
      }
    }

    public int Compare (NMEAOutputSettingsItem.NMEAOutputType lhs, NMEAOutputSettingsItem.NMEAOutputType rhs)
    {
      // Values outside the table are rejected here rather than letting the array lookup throw.
      if (lhs < 0 || (int) lhs >= ORDERING_INDEXES.Length)
        throw new ArgumentOutOfRangeException ("lhs", "Needs to be defined within the NMEAType enum");

      if (rhs < 0 || (int) rhs >= ORDERING_INDEXES.Length)
        throw new ArgumentOutOfRangeException ("rhs", "Needs to be defined within the NMEAType enum");

      // Compares ranks, not raw enum values.
      return Comparer<int>.Default.Compare (ORDERING_INDEXES[(int) lhs], ORDERING_INDEXES[(int) rhs]);
    }
  }

  public class NMEAConfigurator
  {
    private readonly IAppSettingsManager _settingsManager;

    /// <summary>
    /// Masks of enum values, where a type with value n sets bit 2^n. The saved mask is set only by
    /// Save and Discard.
    /// </summary>
    private ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> _current;
    private int _savedSet;
    private int _currentSet;
    private bool _currentAndSavedDiffer;

    private NMEAState _applyState;
    private ApplyStateUpdater _applyStateUpdater;
    /// <summary>
    /// Apply sends every type at this rate, whatever rate the type might have on the receiver.
    /// </summary>
    private const int ONE_HERTZ = 1;

    #region Signals
    public event ProtectedEventHandler<ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType>> CurrentNMEAChanged;
 
    public event ProtectedEventHandler<bool> CurrentAndSavedDifferChanged;

    public event ProtectedEventHandler<NMEAState> ApplyStateChanged;
    #endregion

    public ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> Current
    {
      get
      {
        return _current;
      } 
      // Moves the change handler from the old collection to the new one, so edits to a replaced
      // collection no longer touch _currentSet. Assigning the same instance again publishes
      // nothing.
      private set
      {
        if (value == null)
          throw new ArgumentNullException ("Can't set current to null");

        if (Equals (_current, value))
          return;

        if (_current != null)
        {
          _current.CollectionChanged -= OnCurrentCollectionChanged;
        }

        _current = value;
        _current.CollectionChanged += OnCurrentCollectionChanged;
        CurrentNMEAChanged.Publish (_current);
      }
    }

    public NMEAOutputSettings.NMEAOutputVersion Version { get; set; }

    private void OnCurrentCollectionChanged (object sender, NotifyCollectionChangedEventArgs e)
    {
      // Example: adding a type whose value is 3 ORs in 8, and removing it clears that bit again.
      // Move needs no case, because the set of types stays the same.
      switch (e.Action)
      {
      case NotifyCollectionChangedAction.Add:
        foreach (NMEAOutputSettingsItem.NMEAOutputType item in e.NewItems)
        {
          _currentSet = _currentSet | (int) (Math.Pow (2, (double) item));
        }
        break;
      case NotifyCollectionChangedAction.Remove:
        foreach (NMEAOutputSettingsItem.NMEAOutputType item in e.OldItems)
        {
          _currentSet = _currentSet & ~(int) (Math.Pow (2, (double) item));
        }
        break;
      case NotifyCollectionChangedAction.Replace:
        foreach (NMEAOutputSettingsItem.NMEAOutputType item in e.OldItems)
        {
          _currentSet = _currentSet & ~(int) (Math.Pow (2, (double) item));
        }
        foreach (NMEAOutputSettingsItem.NMEAOutputType item in e.NewItems)
        {
          _currentSet = _currentSet | (int) (Math.Pow (2, (double) item));
        }
        break;
      case NotifyCollectionChangedAction.Reset:
        // Clear() raises Reset without listing the old items, so the whole mask is zeroed.
        _currentSet = 0;
        break;
      }
      // The flag compares the set of types present and ignores their order.
      CurrentAndSavedDiffer = _currentSet != _savedSet;
    }

    /// <summary>
    /// Helper property to determine if NMEA output has been changed (but not saved yet)
    /// </summary>
    public bool CurrentAndSavedDiffer
    {
      get
      {
        return _currentAndSavedDiffer;
      }
      private set
      {
        if (_currentAndSavedDiffer == value)
          return;
        _currentAndSavedDiffer = value;
        CurrentAndSavedDifferChanged.Publish (_currentAndSavedDiffer);
      }
    }

    /// <summary>
    /// Discard runs at once, so the settings manager must already have user settings. A later
    /// settings load discards any unsaved edits.
    /// </summary>
    public NMEAConfigurator (IAppSettingsManager settingsManager)
    {
      _settingsManager = settingsManager;
      _settingsManager.UserSettingsLoaded += OnSettingsManagerUserSettingsLoaded;
      Discard ();
    }

    /// <summary>
    /// Saves settings for NMEA sentences on the receiver
    /// Hints to end user to apply those settings as soon as possible
    /// </summary>
    public void Save ()
    {
      // The list is copied, so later edits to Current do not change the stored preferences until
      // the next Save.
      _settingsManager.UserSettings.UserPreferences.NMEAOutputMessages = Current.ToList();
      _savedSet = _currentSet;
      // Once the masks are equal this always sets the flag to false.
      CurrentAndSavedDiffer = _currentSet != _savedSet;
    }

    /// <summary>
    /// Discards any unsaved changes by loading value from the settings
    /// </summary>
    public void Discard ()
    {
      var settingsMessages = _settingsManager.UserSettings.UserPreferences.NMEAOutputMessages;
      // Current is replaced before the masks are rebuilt, so the collection's change handler is
      // not involved. Both masks then come from the same list, so the flag ends up false.
      Current = new ObservableCollection<NMEAOutputSettingsItem.NMEAOutputType> (settingsMessages);
      _currentSet = _savedSet = settingsMessages
        .Aggregate (0, (set, i) => set | (int)(Math.Pow (2, (double)i)));
      CurrentAndSavedDiffer = _currentSet != _savedSet;
    }

    void OnSettingsManagerUserSettingsLoaded (string param)
    {
      Discard();
    }

    /// <summary>
    /// Apply NMEA outputs
    /// Method apply NMEA output to receiver only if the receiver is connected and it's capabilities are OK.
    /// </summary>
    /// <param name="gnssEngine">GNSS engine used to request NMEA change</param>
    /// <param name="port">Receiver port to set NMEA for</param>
    public void Apply (AppGNSSEngine gnssEngine, ReceiverPort port)
    {
      // This uses the current, possibly unsaved, list and the Version property, not the saved
      // preferences.
      var toApply = Current.Select (nt => new NMEAOutputSettingsItem (nt, ONE_HERTZ)).ToList();
      var outputSettings = new NMEAOutputSettings (port, Version, toApply);
      // Setting None first disposes any updater left from an earlier apply, so its events can no
      // longer change the state.
      ApplyState = NMEAState.None;
      // The updater subscribes to the engine and sets Applying before the request is sent, so an
      // early reply is not missed.
      _applyStateUpdater = new ApplyStateUpdater (this, gnssEngine);
      gnssEngine.ApplyNMEAOutputSettings (outputSettings);
    }

    public void ResetApplyState()
    {
      // Also disposes the running updater, so later engine events for that apply are ignored.
      ApplyState = NMEAState.None;
    }

    /// <summary>
    /// Name of a receiver port by its kind and index, e.g. "Serial 1"; the NMEA output port is
    /// stored and found again under this name.
    /// </summary>
    public static string GetPortName (ReceiverPort port)
    {
      // NMEAStarter compares this name with the saved NMEAOutputPortName, so changing the format
      // stops saved names from matching. Any other port type is named "Port" followed by its
      // index.
      string kind = port is SerialReceiverPort ? "Serial" : port is USBReceiverPort ? "USB"
        : port is NetworkSocketReceiverPort ? "Network" : port is BluetoothReceiverPort ? "Bluetooth"
        : port is IAP2ReceiverPort ? "IAP2" : "Port";
      return string.Format ("{0} {1}", kind, port.PortIndex);
    }

    /// <summary>
    /// Lives for one apply. Any state other than Applying disposes it through the ApplyState
    /// setter.
    /// </summary>
    private class ApplyStateUpdater : IDisposable
    {
      private NMEAConfigurator _configurator;
      private AppGNSSEngine _gnssEngine;

      public ApplyStateUpdater (NMEAConfigurator configurator, AppGNSSEngine gnssEngine)
      {
        _configurator = configurator;
        _gnssEngine = gnssEngine;
        _gnssEngine.OperationOccurred += OnOperationOccurred;
        _gnssEngine.OperationRequestDenied += OnOperationRequestDenied;
        _gnssEngine.Disconnected += OnDisconnected;
        // Runs before the new updater is stored in _applyStateUpdater, so setting Applying does
        // not dispose it.
        _configurator.ApplyState = NMEAState.Applying;
      }

      private void OnDisconnected (ReceiverDisconnect receiverDisconnect)
      {
        _configurator.ApplyState = NMEAState.None;
      }

      private void OnOperationRequestDenied (ReceiverOperationDenied operationDenied)
      {
        _configurator.ApplyState = NMEAState.Denied;
      }

      private void OnOperationOccurred (ReceiverOperationOccurred operationOccurred)
      {
        // Other operations leave the state at Applying.
        if (operationOccurred.Operation.Type == ReceiverOperationType.NMEAOutputApplied)
          _configurator.ApplyState = NMEAState.Applied;
      }

      public void Dispose ()
      {
        // The null check makes a second Dispose do nothing.
        if (_gnssEngine != null)
        {
          _gnssEngine.Disconnected -= OnDisconnected;
          _gnssEngine.OperationOccurred -= OnOperationOccurred;
          _gnssEngine.OperationRequestDenied -= OnOperationRequestDenied;
          _gnssEngine = null;
        }
        GC.SuppressFinalize (this);
      }
    }

    public NMEAState ApplyState
    {
      get
      {
        lock (_applyStateLock)
        {
          return _applyState;
        }
      }
      // The lock covers both the state and the updater. The event is published after the lock is
      // released, so handlers run without holding it.
      private set
      {
        lock (_applyStateLock)
        {
          if (_applyState == value)
            return;
          _applyState = value;

          if (_applyState != NMEAState.Applying && _applyStateUpdater != null)
          {
            _applyStateUpdater.Dispose();
            _applyStateUpdater = null;
          }
        }
        ApplyStateChanged.Publish (value);
      }
    }

    private readonly object _applyStateLock = new object ();

    /// <summary>
    /// None means no apply is in progress, or the last one was reset or ended by a disconnect.
    /// </summary>
    public enum NMEAState
    {
      None,
      Applying,
      Applied,
      Denied
    }
  }
}
