/*
 * Fragment for PreferencesViewModel that lists saved settings in a spinner and offers toolbar
 * actions to share, import, delete and activate them. Import and share both start a chooser
 * activity, and OnActivityResult tells them apart by request code. For an import, ReadSettings
 * copies the file into the user settings directory, and the outcome is shown as a
 * UserSettingsNotificationModel through DroidNotificationView. When the view model raises an
 * ActiveSettings change, the spinner adapter is rebuilt so the bold active entry is redrawn.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;

using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.ViewModels;
using Brimeto.Logging;
using Brimeto.BRANELOR.PuckApp.Core.Common.Settings;
using Brimeto.BRANELOR.PuckApp.UI.Common.Bootstrapper;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications;
using Brimeto.BRANELOR.PuckApp.UI.Common.Notifications.Models;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Droid.MvxDroidAdaptation;
using Brimeto.BRANELOR.PuckApp.UI.Droid.Notifications;

using AView = Android.Views.View;
using Debug = System.Diagnostics.Debug;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    [MvxViewFor(typeof(PreferencesViewModel))]
    [MvxActivityPresentation]
    public class PreferencesView : PuckFragment
    {
        /// <summary>
        /// The spinner is kept so DataSource_PropertyChanged can rebuild its adapter; it is
        /// assigned only in OnCreateView.
        /// </summary>
        private MvxSpinner _spinner;
        /// <summary>
        /// The same generic binary type is used for both picking and sharing, so neither asks for a
        /// more specific settings type.
        /// </summary>
        private const string _mimeType = "application/octet-stream";
        /// <summary>
        /// These request codes let OnActivityResult tell the import picker (2) from the share
        /// chooser (3).
        /// </summary>
        private const int _settingsFileRequestCode = 2;
        private const int _settingsFileShareCode = 3;

        public PreferencesView()
        {
            // The fragment instance is retained across configuration changes, so it and its view
            // model survive rotation while the view is recreated.
            RetainInstance = true;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Managed Extensibility Framework Rules", "MEF012:Do not override GetHashCode", Justification = "Not meaningful to clients")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Managed Extensibility Framework Rules", "MEF004:Do not hide base class methods",
            Justification = "Eclipsed action is from the Fragment class, in the MvvmCross namespace")]
        public override AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // When the presenter has not supplied a view model, one is loaded directly so Model
            // can be used below.
            if (ViewModel == null)
            {
                Log.Instance<PreferencesView>(this)
                    .Debug("PreferencesViewModel is NULL, creating new one");
                var viewModelLoader = MvvmCross.Mvx.Resolve<IMvxViewModelLoader>();
                ViewModel = viewModelLoader.LoadViewModel(
                    new MvxViewModelRequest(typeof(PreferencesViewModel), null, null), null, null)
                    as PreferencesViewModel;
            }

            // This must come after the view model is ensured, because Model is just ViewModel cast
            // to PreferencesViewModel.
            Model.PropertyChanged += DataSource_PropertyChanged;

            // The base view is discarded. The layout below is inflated through the binding context
            // so its bindings attach to the view model.
            base.OnCreateView(inflater, container, savedInstanceState);
            
            var rootView = this.BindingInflate(Resource.Layout.preferences_layout, null);

            _spinner = rootView.FindViewById<MvxSpinner>(Resource.Id.preferences_list_dropdown_menu);

            // The adapter reads names and the active position straight from the view model rather
            // than from the list it is given.
            var adapter = new SelectSettingsAdapter(Android.App.Application.Context, Resource.Layout.preferences_list_item, Model.SelectSettingsOptions, Model);

            _spinner.Adapter = adapter;
            // The spinner starts on the active configuration rather than on the first entry.
            _spinner.SetSelection(Model.ActiveConfigurationPosition);

            // Each toolbar button forwards to a handler. Delete and use act only on the view
            // model, while share and import start other activities.
            var shareButton = rootView.FindViewById<ImageButton>(Resource.Id.preferences_toolbar_share);
            shareButton.Click += ShareSettings;

            var importButton = rootView.FindViewById<ImageButton>(Resource.Id.preferences_toolbar_import);
            importButton.Click += ImportSettings;

            var deleteButton = rootView.FindViewById<ImageButton>(Resource.Id.preferences_toolbar_delete);
            deleteButton.Click += DeleteSettings;

            var useButton = rootView.FindViewById<ImageButton>(Resource.Id.preferences_toolbar_use);
            useButton.Click += UseSettings;

            return rootView;
        }

        /// <summary>
        /// This is null when ViewModel is not a PreferencesViewModel, because of the as cast.
        /// </summary>
        private PreferencesViewModel Model => ViewModel as PreferencesViewModel;

        private void ImportSettings(object sender, EventArgs e)
        {
            // ACTION_GET_CONTENT inside a chooser lets the user pick a file from any app that
            // serves content; the result returns with request code 2.
            var intent = new Intent();
            intent.SetType(_mimeType);
            intent.SetAction(Intent.ActionGetContent);
            StartActivityForResult(
                Intent.CreateChooser(intent, "Select a settings file"),
                _settingsFileRequestCode);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Managed Extensibility Framework Rules", "MEF004:Do not hide base class methods", Justification = "Eclipsed action is from the Fragment class, in the MvvmCross namespace")]
        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // The cast requires the registered INotificationView to be DroidNotificationView.
            var notificationView = (DroidNotificationView)MvvmCross.Mvx.Resolve<INotificationView>();
            var notificationModel = new UserSettingsNotificationModel();

            // Import path: ReadSettings copies the file and reports whether it succeeded and the
            // name derived from the file.
            if (requestCode == _settingsFileRequestCode)
            {
                notificationModel.IsSharing = false;
                var name = "";
                notificationModel.DidSucceed = ReadSettings(data, out name);
                notificationModel.SettingsName = name;
            }
            else if (requestCode == _settingsFileShareCode)
            {
                // Share path: the chooser has returned, which is reported as a successful share of
                // the currently selected option.
                notificationModel.SettingsName = Model.CurrentSelectSettingsOption.Name;
                notificationModel.IsSharing = true;
                notificationModel.DidSucceed = true;
            }

            // Any request code reaches this line; for codes other than 2 and 3, the model keeps
            // its default values.
            notificationView.Show(notificationModel);
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Unknown external exceptions")]
        private bool ReadSettings(Intent data, out string settingsName)
        {
            // The name starts empty, so a failure before a name is found reports an empty name.
            settingsName = "";

            string settingsPath = Paths.UserSettingsPath;

            //
            // The following is taken from: http://developer.android.com/training/secure-file-sharing/retrieve-info.html
            //
            try
            {
                var directory = new Java.IO.File(settingsPath);

                // Creates the user settings directory, including any missing parents, if it does
                // not exist yet.
                if (!directory.Exists())
                    directory.Mkdirs();

                // Queries the returned content URI; a null cursor is handled below by treating the
                // URI path as a plain file path.
                ICursor cursor = Android.App.Application.Context.ContentResolver.Query(data.Data, null, null, null, null);

                if (cursor == null)
                {
                    //
                    // The content provider is not Android's ContentResolver, so the cursor will be null. Copy the file the "old" fashioned way using
                    // System.IO.File.Copy()
                    //
                    // Kludge: Good Reader will not provide a cursor, making it difficult to know the name of the settings. Here
                    //         the file name is gleaned from the file path of the file.
                    //
                    string path = data.Data.Path;
                    // Example: a picked path ending in office.cfg gives the settings name office,
                    // stored as office plus UserSettingsExtension and overwriting any file of that
                    // name.
                    settingsName = System.IO.Path.GetFileNameWithoutExtension(path);
                    string settingsFileName = string.Format("{0}.{1}", settingsName, ApplicationDefaults.UserSettingsExtension);
                    System.IO.File.Copy(path, System.IO.Path.Combine(settingsPath, settingsFileName), true);
                }
                else
                {
                    //
                    // Content provider is Android ContentResolver, so get the file name from the provider
                    //
                    string filePath = "";

                    try
                    {
                        // Only the first row is read. If the cursor is empty, filePath stays
                        // empty, WriteAllText throws, and the import reports failure.
                        if (cursor.MoveToFirst())
                        {
                            // DisplayName is the user-visible file name reported by the provider,
                            // such as office.cfg.
                            string fileName = cursor.GetString(cursor.GetColumnIndex(OpenableColumns.DisplayName));
                            settingsName = System.IO.Path.GetFileNameWithoutExtension(fileName);
                            filePath = System.IO.Path.Combine(settingsPath, string.Format("{0}.{1}", settingsName, ApplicationDefaults.UserSettingsExtension));
                        }
                    }
                    finally
                    {
                        // The cursor is closed in finally so it is released even if reading the
                        // column throws.
                        cursor.Close();
                    }

                    //
                    // Save the settings to file
                    //

                    using (var stream = Android.App.Application.Context.ContentResolver.OpenInputStream(data.Data))
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        // The content is read whole as text and written out as text, replacing any
                        // file of that name.
                        string settingsContents = reader.ReadToEnd();
                        System.IO.File.WriteAllText(filePath, settingsContents);
                    }
                }

                // Reloads the options so the imported settings appear in the spinner; this is
                // skipped when any step above throws.
                Model.LoadSettingsOptions();
            }
            catch (Exception e)
            {
                Log.Instance<PreferencesView>(this).ErrorFormat("Unable to copy settings file: {0}", e.Message);
                // Any exception, including I/O and provider errors, becomes a false result and a
                // failed-import notification.
                return false;
            }

            return true;
        }

        private void ShareSettings(object sender, EventArgs e)
        {
            // ShareSettings will populate the notificationModel.DidSucceeded correctly as well as fire off the event to our OnActivityResult
            if(!ShareSettings())
            {
                // Sharing failed before a chooser started, so no activity result will arrive and
                // the failure notification is shown here instead.
                var notificationView = (DroidNotificationView)MvvmCross.Mvx.Resolve<INotificationView>();
                var notificationModel = new UserSettingsNotificationModel();
                notificationModel.SettingsName = Model.CurrentSelectSettingsOption.Name;
                notificationModel.IsSharing = true;
                notificationModel.DidSucceed = false;
                notificationView.Show(notificationModel);
            }
        }


        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Unknown external exceptions")]
        private bool ShareSettings()
        {
            var settingsFile = new Java.IO.File(Model.SelectedSettingsFilePath);
            
            // A missing file ends the share early without starting the chooser.
            if (!settingsFile.Exists())
            {
                Log.Instance<PreferencesView>(this).Error("Unable to find settings file");
                return false;
            }

            try
            {
                // FileProvider turns the file into a content URI. GetUriForFile throws if the
                // authority or the file's location is not configured for the provider, which the
                // catch reports as failure.
                var settingsFileUri = FileProvider.GetUriForFile(Android.App.Application.Context, "com.brimeto.gnssstatus.files", settingsFile);
                var intent = new Intent();
                intent.SetAction(Intent.ActionSend);
                intent.SetType(_mimeType);

                intent.PutExtra(Android.Content.Intent.ExtraStream, settingsFileUri);
                // Grants the receiving app read access to the content URI for this intent.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);

                // Request code 3 makes OnActivityResult report a successful share.
                StartActivityForResult(Intent.CreateChooser(intent, "Share settings file with"), _settingsFileShareCode);
            }
            catch (Exception e)
            {
                Log.Instance<PreferencesView>(this).ErrorFormat("Unable to get URI for settings file: {0}", e.Message);
                return false;
            }

            return true;
        }

        private void DeleteSettings(object sender, EventArgs e)
        {
            Model.DeleteSettings();
        }

        private void UseSettings(object sender, EventArgs e)
        {
            Model.UseSettings();
        }

        private void DataSource_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "ActiveSettings")
            {
                // The spinner's current selection is kept, not the model's active position, so the
                // user's highlighted choice survives the rebuild.
                var activeConfigurationPosition = _spinner.SelectedItemPosition;

                var oldAdapter = _spinner.Adapter;
                // The old adapter is detached from the spinner before it is disposed.
                _spinner.Adapter = null;
                oldAdapter.Dispose();

                // A fresh adapter forces every row to redraw with the new bold active entry.
                var adapter = new SelectSettingsAdapter(Android.App.Application.Context, Resource.Layout.preferences_list_item, Model.SelectSettingsOptions, Model);
                _spinner.Adapter = adapter;
                _spinner.SetSelection(activeConfigurationPosition);
            }
        }

        /// <summary>
        /// Spinner adapter that takes its items, count and positions from the view model's
        /// SelectSettingsOptions array. The list passed to the base constructor only seeds
        /// ArrayAdapter.
        /// </summary>
        private class SelectSettingsAdapter : ArrayAdapter<PreferencesViewModel.SelectSettingsOption>, IMvxAdapter
        {
            private Context _context;
            private PreferencesViewModel _preferencesViewModel;

            public SelectSettingsAdapter(Context context, int textViewResourceId, IList<PreferencesViewModel.SelectSettingsOption> objects, PreferencesViewModel preferencesViewModel)
                : base(context, textViewResourceId, objects)
            {
                _context = context;
                _preferencesViewModel = preferencesViewModel;
            }

            public override int Count
            {
                // Count follows the view model array's length, which may differ from the list
                // given to the base.
                get { return _preferencesViewModel.SelectSettingsOptions.Length; }
            }

            public override AView GetDropDownView(int position, AView convertView, ViewGroup parent)
            {
                // Recycled rows are reused; a new dropdown row is inflated only when convertView
                // is null.
                if (convertView == null)
                {
                    convertView = LayoutInflater.From(_context).Inflate(Resource.Layout.preferences_list_item_dropdown, parent, false);
                }

                var name = (TextView)convertView.FindViewById(Resource.Id.preferences_dropdown_list_textview);

                name.Text = _preferencesViewModel.SelectSettingsOptions[position].Name;
                // The active configuration is shown in bold: for example, with
                // ActiveConfigurationPosition 2, only row 2 is bold.
                name.Typeface = (position == _preferencesViewModel.ActiveConfigurationPosition) ? Typeface.DefaultBold : Typeface.Default;

                return convertView;
            }

            public override AView GetView(int position, AView convertView, ViewGroup parent)
            {
                if (convertView == null)
                {
                    convertView = LayoutInflater.From(_context).Inflate(Resource.Layout.preferences_list_item, parent, false);
                }

                var name = (TextView)convertView.FindViewById(Resource.Id.preferences_list_item_textview);

                name.Text = _preferencesViewModel.SelectSettingsOptions[position].Name;
                name.Typeface = (position == _preferencesViewModel.ActiveConfigurationPosition) ? Typeface.DefaultBold : Typeface.Default;

                return convertView;
            }

            /// <summary>
            /// These IMvxAdapter members are plain properties that this adapter stores but never
            /// reads.
            /// </summary>
            public int SimpleViewLayoutId { get; set; }
            public System.Collections.IEnumerable ItemsSource { get; set; }
            public int ItemTemplateId { get; set; }
            public int DropDownItemTemplateId { get; set; }

            public int GetPosition(object value)
            {
                var allSettingsOptions = _preferencesViewModel.SelectSettingsOptions as object[];
                // Array.IndexOf returns -1 when the value is not among the options.
                return Array.IndexOf(allSettingsOptions, value);
            }

            public object GetRawItem(int position)
            {
                // This indexes the view model array directly, so an out-of-range position throws
                // IndexOutOfRangeException.
                return _preferencesViewModel.SelectSettingsOptions[position];
            }
        }
    }
}
