/*
 * An MvvmCross AppCompat activity that shows one content fragment at a time inside a frame, with
 * an optional navigation drawer, and keeps its own back stack of content-request intents.
 * Navigation arrives as a "CONTENT_REQUEST" intent extra in OnCreate or OnNewIntent. HandleIntent
 * loads the view model, may push the request onto the stack, swaps the fragment and records the
 * model on FrameViewModel.CurrentViewModel. The stack is written to the bundle on save and rebuilt
 * on re-creation, and Back pops it and restarts this single-task activity with the previous
 * request. Between OnStart and OnStop the activity listens to the receiver workflow: a version
 * check of an installed service package decides, possibly through a prompt activity, whether the
 * workflow's pending operation completes with true or false, and a receiver connection can trigger
 * a one-time mock-locations prompt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android.Binding.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Brimeto.BRANELOR.PuckApp.UI.Droid.ActionBar;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Views;
using System.Reflection;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity;
using MvvmCross;
using TinyIoC;
using Brimeto.BRANELOR.PuckApp.Core.Common;
using Brimeto.BRANELOR.PuckApp.UI.Common;
using Brimeto.PacificBay.Connections.Core;
using Brimeto.BRANELOR.PuckApp.Core.Common.Configuration;
using Brimeto.BRANELOR.PuckApp.Core.Common.Connectivity.Events;
using Brimeto.BRANELOR.PuckApp.Core.Droid;
using Vernacular;

namespace Brimeto.BRANELOR.PuckApp.UI.Droid.Views
{
    /// <summary>
    /// With SingleTask launch mode, starting this activity while an instance already exists
    /// delivers the intent to OnNewIntent instead of creating a new instance, and that is the route
    /// OnBackPressed relies on.
    /// </summary>
    [Activity(Label = "GNSS Status", Icon = "@drawable/ic_icon", LaunchMode = LaunchMode.SingleTask, NoHistory = false)]
    [MvxViewFor(typeof(FrameViewModel))]
    [MvxActivityPresentation]
    public class FrameView : MvxAppCompatActivity<FrameViewModel>
    {
        /// <summary>
        /// Request codes for StartActivityForResult; OnActivityResult tells the two result flows
        /// apart by these values.
        /// </summary>
        private const int GNSS_DIRECT_VERSION_CHECK = 987;
        private const int MOCK_LOCATIONS_CHECK      = 789;
        /// <summary>
        /// Lowest accepted version code of the installed service package; the checks use &gt;=, so
        /// an exactly equal version passes.
        /// </summary>
        private const int MinimumGNSSDirectServiceVersion = 50331883;
        
        private ReceiverWorkflow _receiverWorkflow;
        private MvxListView _menuList;
        private DrawerLayout _drawer;
        private MyActionBarDrawerToggle _drawerToggle;
        /// <summary>
        /// Back stack of content-request intents whose top is the content currently shown; it is
        /// saved in OnSaveInstanceState and rebuilt in OnCreate.
        /// </summary>
        private Stack<Intent> _contentRequests;
        private MockLocationSettings _mockSettings;
        /// <summary>
        /// Static, so once the mock-locations prompt has been requested it stays suppressed for
        /// every instance of this activity for the rest of the process.
        /// </summary>
        private static bool  _mockLocationsAlertShown;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);

            if ( bundle != null
              && !TinyIoCContainer.Current.CanResolve<ReceiverWorkflow>())
            {
                // If the workflow isn't built but the IoC container is, we're likely being restored, start the app again to load up everything
                var intent = new Intent(ApplicationContext, typeof(SplashScreen));
                // ClearTop clears activities above the splash screen in the task, and the return
                // skips all setup below, which needs a registered workflow.
                intent.AddFlags(ActivityFlags.ClearTop);
                StartActivity(intent);
                Finish();
                return;
            }

            // A fresh start with no bundle and no workflow is not redirected; it is logged as
            // fatal and the activity closes.
            if (!TinyIoCContainer.Current.CanResolve<ReceiverWorkflow>())
            {
                Logging.Log.Instance(this).Fatal("FRAMEVIEW::Got to OnCreate without a ReceiverWorkflow");
                Finish();
                return;
            }

            Logging.Log.Instance(this).Trace("OnCreate called");
            
            // The layout must provide toolbar, menuList and contentFrame; navigationDrawerLayout
            // is optional, and when it is absent _drawer stays null, which OnOptionsItemSelected,
            // OnPostCreate, OnConfigurationChanged and CloseNavigationDrawer all check.
            SetContentView(Resource.Layout.FrameView);

            // Set up toolbar
            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            
            _menuList = FindViewById<MvxListView>(Resource.Id.menuList);
            _drawer = FindViewById<DrawerLayout>(Resource.Id.navigationDrawerLayout);

            // Always call. Causes composite switcher menu to appear.
            SupportActionBar.SetHomeButtonEnabled(true);

            if (_drawer == null)
            {
                // No navigation drawer. Set up explicit UP button.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            // Set up navigation drawer...
            if (_drawer != null)
            {
                // Display navigation drawer icon.
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                // Add drawer toggle to navigation drawer.
                _drawerToggle = new MyActionBarDrawerToggle(this, _drawer, Resource.Drawable.ic_drawer_light, Resource.String.openDrawerDescription, Resource.String.closeDrawerDescription);
                // Invalidating the options menu on open and close makes the framework rebuild the
                // action bar menu for the new drawer state.
                _drawerToggle.DrawerClosed += (a, b) => InvalidateOptionsMenu();
                _drawerToggle.DrawerOpened += (a, b) => InvalidateOptionsMenu();
                _drawer.AddDrawerListener(_drawerToggle);
            }
            
            // Create the stack or get the system state of the stack from bundle
            if (bundle == null)
            {
                // On a fresh launch the stack starts empty and the launching request counts as
                // user navigation, so HandleIntent pushes it.
                _contentRequests = new Stack<Intent>();
                var intent = (Intent)Intent.GetParcelableExtra("CONTENT_REQUEST");
                HandleIntent(intent, true);
            }
            else
            {
                // The saved array comes from Stack.ToArray and is top-first. Reversing it lets the
                // Stack constructor push the bottom first. Example: stack A, B, C with C on top is
                // saved as [C,B,A], reversed to [A,B,C], and C is on top again. The top is
                // replayed with manipulateState false because it is already on the stack.
                var requests = bundle.GetParcelableArray("CURRENT_CONTENT").Cast<Intent>().ToArray();
                _contentRequests = new Stack<Intent>(requests.Reverse());
                HandleIntent(_contentRequests.Peek(), false);
            }

            // OnPositionSourceConnected and OnActivityResult both resolve the settings again if
            // this is still null when they run.
            _mockSettings = Mvx.Resolve<MockLocationSettings>();
        }

        /// <summary>
        /// content is an MvvmCross view-model request intent. manipulateState is true for
        /// navigation coming from a launch or from OnNewIntent, and false when a restored top entry
        /// is redisplayed.
        /// </summary>
        private void HandleIntent(Intent content, bool manipulateState)
        {
            // Handle the navigation content by loading the viewmodel & view
            IMvxViewsContainer viewModelLoader       = Mvx.Resolve<IMvxViewsContainer>();
            // The Android views container is the one that can turn a request intent back into a
            // loaded view model.
            IMvxAndroidViewsContainer viewsContainer = viewModelLoader as IMvxAndroidViewsContainer;
            var contentModel      = (MvxViewModelEx)viewsContainer.Load(content, null);

            // Alert user if they are going to be issuing a save operation.
            if (ViewModel != null && ViewModel.CurrentViewModel != null)
            {
                MvxViewModelEx currentModel = ViewModel.CurrentViewModel;
                
                // The menu entry whose MenuType matches the target model type, or null if none
                // matches; it is handed to the current model so that model can decide whether to
                // warn the user.
                var menuItem = ViewModel.MenuItems.FirstOrDefault(mi => mi.MenuType == contentModel.GetType());

                // Moving to the same view-model type never raises the alert. When
                // ShowNavigationAlert returns true, navigation stops here: the stack and the
                // current fragment are untouched and only the drawer closes.
                if (currentModel.GetType() != contentModel.GetType() && currentModel.ShowNavigationAlert(menuItem))
                {
                    CloseNavigationDrawer();
                    return;
                }
            }

            // Maintain the navigation stack if this was a user induced navigation action
            if (manipulateState)
            {
                // If view is a home-screen, always clear the stack (so Up won't go back to old stuff)
                var attr = contentModel.GetType().GetCustomAttribute(typeof(HomeAttribute));
                // Example: the stack holds A, B and the user opens a home-marked model H. The
                // stack is cleared and then holds only H, so Back from H finds nothing left and
                // falls through to base handling.
                if (attr != null)
                {
                    _contentRequests.Clear();
                }

                _contentRequests.Push(content);
            }

            // Replace the current view with the one we just loaded
            var contentView = (IMvxFragmentView)Mvx.IoCConstruct(viewModelLoader.GetViewType(contentModel.GetType()));
            contentView.ViewModel = contentModel;
            var viewType = viewModelLoader.GetViewType(contentModel.GetType());
            var transaction = FragmentManager.BeginTransaction();
            // Replace removes whatever fragment occupied contentFrame before adding the new one;
            // the tag is left empty.
            transaction.Replace(Resource.Id.contentFrame, (Android.App.Fragment)contentView, String.Empty);
            transaction.Commit();
            
            SupportActionBar.Title = contentModel.Title;
            
            // Running pending transactions now completes the commit synchronously, so the new
            // fragment is in place before CurrentViewModel changes.
            FragmentManager.ExecutePendingTransactions();

            CloseNavigationDrawer();
            // Set last; the next HandleIntent call compares its target type against this model.
            ViewModel.CurrentViewModel = contentModel;
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            Logging.Log.Instance(this).TraceFormat("OnNewIntent called: {0}", intent);
            
            // The same extra key that OnCreate reads and OnBackPressed writes; it is handled as
            // user navigation and pushed.
            var content = (Intent)intent.GetParcelableExtra("CONTENT_REQUEST");
            HandleIntent(content, true);
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            base.OnRestoreInstanceState(savedInstanceState);

            Console.WriteLine(":::Restoring Save State:::");
            var container = IoCContainerBuilder.Instance;

            // A restore with no workflow registered closes the activity rather than showing
            // content that depends on it.
            if (!TinyIoCContainer.Current.CanResolve<ReceiverWorkflow>())
            {
                Finish();
                return;
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            
            Logging.Log.Instance(this).TraceFormat("OnSaveInstanceState called: {0}", outState);

            // Only the request intents are persisted; the fragments themselves are rebuilt from
            // them in OnCreate.
            outState.PutParcelableArray("CURRENT_CONTENT", _contentRequests.ToArray());
        }
        
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // When a drawer exists, the toggle gets the first chance at an item, including the
            // home button that opens and closes the drawer.
            if (_drawer != null && _drawerToggle.OnOptionsItemSelected(item))
            {
                return true;
            }

            bool handled = base.OnOptionsItemSelected(item);
            // An item the base class leaves unhandled runs the one-shot action from SetBackButton,
            // clears it and restores the drawer indicator.
            if ( !handled 
              && _backAction != null)
            {
                _backAction();
                _backAction = null;
                ResetDrawerButton();
                handled = true;
            }

            return handled;
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);

            if (_drawer != null)
            {
                // Runs after OnCreate's restore so the toggle's indicator matches the drawer's
                // current open state.
                _drawerToggle.SyncState();
            }
        }

        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            if (_drawer != null)
            {
                _drawerToggle.OnConfigurationChanged(newConfig);
            }
            Logging.Log.Instance(this).Trace("OnConfiguredChanged called");
        }

        /// <summary>
        /// Example: stack A, B, C with C on top. Popping C leaves A, B, so B is popped too and this
        /// activity is restarted with B as content; OnNewIntent then pushes B back, leaving A, B.
        /// If only C was on the stack, the first pop empties it and base handling runs.
        /// </summary>
        public override void OnBackPressed()
        {
            // Pop current off the stack
            _contentRequests.Pop();

            // If we've got nowhere else to go, let the base class handle it, else we'll navigate to the new top
            if (!_contentRequests.Any())
            {
                base.OnBackPressed();
                return;
            }

            IMvxAndroidViewsContainer viewModelLoader = Mvx.Resolve<IMvxViewsContainer>() as IMvxAndroidViewsContainer;

            Intent requestContent       = _contentRequests.Pop();
            // The request targets FrameViewModel, which resolves to this activity, so the restart
            // reaches OnNewIntent.
            Intent newRequestIntent     = viewModelLoader.GetIntentFor(new MvxViewModelRequest<FrameViewModel>());

            newRequestIntent.PutExtra("CONTENT_REQUEST", requestContent);

            StartActivity(newRequestIntent);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // The workflow is resolved once and kept across stop and start. Handlers are attached
            // here and detached in OnStop, so workflow events reach this activity only while it is
            // started.
            if (_receiverWorkflow == null)
            {
                _receiverWorkflow  = TinyIoCContainer.Current.Resolve<ReceiverWorkflow>();
            }

            _receiverWorkflow.GNSSDirectVersionChecked += GNSSDirectVersionChecked;

            _receiverWorkflow.ReceiverInitialized += OnPositionSourceConnected;
        }

        protected override void OnStop()
        {
            base.OnStop();

            _receiverWorkflow.ReceiverInitialized -= OnPositionSourceConnected;

            _receiverWorkflow.GNSSDirectVersionChecked -= GNSSDirectVersionChecked;
        }

        private Action _backAction;
        /// <summary>
        /// Hides the drawer indicator and shows an Up arrow; the next options item the base class
        /// leaves unhandled runs clickAction once. ResetDrawerButton restores the indicator.
        /// </summary>
        public void SetBackButton(Action clickAction)
        {
            _backAction = clickAction;
            _drawerToggle.DrawerIndicatorEnabled = false; // Prevent actionbar togglebutton if visible

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public void ResetDrawerButton()
        {
            _backAction = null;
            _drawerToggle.DrawerIndicatorEnabled = true;
        }

        public void SetActionBarTitle(string title)
        {
            if (SupportActionBar != null)
            {
                SupportActionBar.Title = title;
            }
        }
        
        private void OnPositionSourceConnected(ReceiverWorkflow workflow, BasicWorkflowEventArgs args)
        {
            // Connections of the GnssNetEmpower and GnssNetEmulation types never prompt, and no
            // connection prompts once the static flag is set; the rest of the work is marshalled
            // through IUIInvoker.
            if (   args.ConnectionInfo.ConnectionType == ConnectionType.GnssNetEmpower
                || args.ConnectionInfo.ConnectionType == ConnectionType.GnssNetEmulation
                || _mockLocationsAlertShown)
            {
                return;
            }

            Mvx.Resolve<IUIInvoker>().Invoke(() =>
            {
                if (_mockSettings == null)
                {
                    _mockSettings = Mvx.Resolve<MockLocationSettings>();
                }

                // There is no prompt when the settings can't be resolved or mock locations are
                // already enabled; the flag is left unset then, so a later connection checks
                // again.
                if (_mockSettings == null || _mockSettings.IsEnabled)
                {
                    return;
                }

                Mvx.Resolve<IAlertService>().Confirm(Catalog.GetString("[product_name]"), 
                                                    Catalog.GetString("Mock Locations permission is required to publish positions to Location Services.") + "\r\n" +
                                                    Catalog.GetString("This may require turning on Developer Options. Refer to User Guide for details.") + "\r\n\r\n" +
                                                    Catalog.GetString("Would you like to open Settings?"), 
                                                    Catalog.GetString("Yes"),
                                                    Catalog.GetString("No"),
                                                    (response) =>
                                                    {
                                                        if (response)
                                                        {
                                                            try
                                                            {
                                                                Intent devOptionsIntent = new Intent("android.settings.APPLICATION_DEVELOPMENT_SETTINGS");
                                                                // Returning from developer settings comes back
                                                                // through OnActivityResult with this code, which
                                                                // republishes the mock-location state; a failure to
                                                                // start the screen is only logged.
                                                                StartActivityForResult(devOptionsIntent, MOCK_LOCATIONS_CHECK);
                                                            }
                                                            catch(Exception e)
                                                            {
                                                                Logging.Log.Instance(this).Error(e.Message, e);
                                                            }
                                                        }
                                                    });

                // Set as soon as the dialog is requested, whatever the user later answers.
                _mockLocationsAlertShown = true;
            });

        }

        private void CloseNavigationDrawer()
        {
            if (_drawer != null)
            {
                _drawer.CloseDrawer(_menuList);
            }
        }

        /// <summary>
        /// Three outcomes: an installed version at or above the minimum continues the workflow; a
        /// lower version prompts with that version code; a missing package prompts with -1, which
        /// the prompt activity shows as an install rather than an update.
        /// </summary>
        private void GNSSDirectVersionChecked()
        {
            int installedVersionCode = -1;

            if (GetGNSSDirectServiceInstalledVersion(out installedVersionCode))
            {
                if (installedVersionCode >= MinimumGNSSDirectServiceVersion)
                {
                    ContinueConnectionAttempt();
                }
                else
                {
                    PromptUserToInstallOrUpdateGNSSDirectService(installedVersionCode);
                }
            }
            else
            {
                PromptUserToInstallOrUpdateGNSSDirectService(-1);
            }
        }

        private bool GetGNSSDirectServiceInstalledVersion(out int versionCode)
        {
            // Scans the installed packages for an exact package-name match; a null package manager
            // or an absent package gives false with versionCode -1.
            PackageManager pkgManager = global::Android.App.Application.Context.PackageManager;

            if (pkgManager != null)
            {
                PackageInfo pkgInfo = pkgManager.GetInstalledPackages(PackageInfoFlags.Services)  
                                                .FirstOrDefault(
                                                    ip => ip.PackageName.Equals("com.brimeto.gnssdirect"));

                if (pkgInfo != null)
                {
                    versionCode = pkgInfo.VersionCode;
                    return true;
                }
            }           

            versionCode = -1;
            return false;
        }

        private void ContinueConnectionAttempt()
        {
            // OperationComplete hands the decision back to the workflow, with true to proceed and
            // false in AbandonConnectionAttempt to stop.
            _receiverWorkflow.OperationComplete(true);
        }

        private void AbandonConnectionAttempt()
        {
            _receiverWorkflow.OperationComplete(false);
        }

        private void PromptUserToInstallOrUpdateGNSSDirectService(int installedVersionCode)
        {
            Intent versionCheckIntent = new Intent("com.brimeto.gnssstatus.gnssdirectversioncheck");
            versionCheckIntent.PutExtra("installedServiceVersionCode", installedVersionCode);

            // Posting to the main looper runs StartActivityForResult on the UI thread, whichever
            // thread raised the workflow event.
            new Handler(Looper.MainLooper).Post(() =>
            {
                StartActivityForResult(versionCheckIntent, GNSS_DIRECT_VERSION_CHECK);
            });
        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // For the mock check the result code is ignored and the settings are always asked to
            // publish the change. For the version check only Ok continues at once. Any other
            // result, including the default canceled result the prompt returns after opening the
            // store, triggers a fresh check of the installed version, which either continues or
            // abandons.
            if (requestCode == MOCK_LOCATIONS_CHECK)
            {
                if (_mockSettings == null)
                {
                    _mockSettings = Mvx.Resolve<MockLocationSettings>();
                }

                _mockSettings.PublishMockLocationChange();
            }
            else if (requestCode == GNSS_DIRECT_VERSION_CHECK)
            {
                if (resultCode == Result.Ok)
                {
                    ContinueConnectionAttempt();
                }
                else
                {
                    int installedVersionCode = -1;

                    if (GetGNSSDirectServiceInstalledVersion(out installedVersionCode))
                    {
                        if (installedVersionCode >= MinimumGNSSDirectServiceVersion)
                        {
                            ContinueConnectionAttempt();
                        }
                        else
                        {
                            AbandonConnectionAttempt();
                        }
                    }
                    else
                    {
                        AbandonConnectionAttempt();
                    }
                }
            }
        }
    }
}
