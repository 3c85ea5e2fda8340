#region Using Directives

using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using log4net.Appender;
using log4net.Config;
using Microsoft.Win32;
using log4net;
using log4net.Layout;

using Brimeto.Logging;
using Vernacular;

#endregion Using Directives

namespace Brimeto.GNSSDirectUIInvoker
{
  /// <summary>
  /// The invoker application's core.
  /// Essentially handles setup, teardown, and main window creation.
  /// </summary>
  public class App : Application
  {
    private Window WindowInstance;
    protected override void OnStartup(StartupEventArgs startupArgs)
    {
      InitializeLogSystem();

      // Validate the starting paramters.
      if (startupArgs.Args.Length < 1)
      {
        var result = MessageBox.Show("Usage:\r\n\r\nInvokerWinDesk.exe\r\ndialog params OR\r\nmanagement params");
        Application.Current.Shutdown();
        return;
      }

      Catalog.Implementation = GetMainResourceCatalog();
      switch (startupArgs.Args[0].ToLower())
      {
        case "m":
          RunManagementWindow(startupArgs);
          break;
        case "f":
          RunDialogWindow(startupArgs);
          break;
        case "s":
          RunSpecialConfiguration(startupArgs);
          break;
        default:
          Application.Current.Shutdown();
          MessageBox.Show("No operation specified!\r\nsampleuser" + string.Join(" - ", startupArgs.Args));
          break;
      }
    }

    private void RunDialogWindow(StartupEventArgs startupArgs)
    {
      // Handle the Mutex and quit in case we can't get the mutex.
      bool IsAlreadyRunning = SetMutex(ApplicationGUID);
      if (IsAlreadyRunning)
      {
        var result = MessageBox.Show("Application running, exiting instance.");
        Application.Current.Shutdown();
      }
      // Parameters should provide 6 strings for management window.
      else if (startupArgs.Args.Length < 6)
      {
        MessageBox.Show("Less than 6 arguments:\r\n" + string.Join(" - ", startupArgs.Args));
        Application.Current.Shutdown();
      }
      else
      {
        this.WindowInstance = ManagementDialogWindow(startupArgs.Args);
        WindowInstance.Show();
      }
    }

    private void RunManagementWindow(StartupEventArgs startupArgs)
    {
      // Handle the Mutex and quit in case we can't get the mutex.
      bool IsAlreadyRunning = SetMutex(ApplicationGUID);
      if (IsAlreadyRunning)
      {
        var result = MessageBox.Show("Application running, exiting instance.");
        Application.Current.Shutdown();
      }
      // Parameters should provide 6 strings for management window.
      else if (startupArgs.Args.Length < 6)
      {
        MessageBox.Show("Less than 6 arguments:\r\n" + string.Join(" - ", startupArgs.Args));
        Application.Current.Shutdown();
      }
      else
      {
        this.WindowInstance = ManagementWindowWindow(startupArgs.Args);
        WindowInstance.Show();
      }
    }
    private void RunSpecialConfiguration(StartupEventArgs startupArgs)
    {
      RegistryKey rk = Registry.CurrentUser.CreateSubKey(@"Software\GNSSDirectUIInvoker");
      if (startupArgs.Args.Length > 1)
        rk.SetValue("BaudRates", startupArgs.Args[1]);
      else
        rk.SetValue("BaudRates", "");

      rk.Close();
      rk = null;
      Application.Current.Shutdown();
    }
    // Try to grab a mutex since we should only have one app instance.
    // Return true if another instance already owns it.  Otherwise return false.
    private static bool SetMutex(string GUID)
    {
      bool createdNew = true;
      ApplicationMutex = new Mutex(true, GUID, out createdNew);
      return !createdNew;
    }
    private Window ManagementWindowWindow(string[] Args)
    {
      int ndx = 0;
      var reqInfo = new OperationRequestInfo()
      {
        RequestingAppName = Args[++ndx]
      };

      reqInfo.ReceiverName = Args[++ndx];
      string allowEventFlagName = @"Global\" + Guid.Parse(Args[++ndx]).ToString();
      string denyEventFlagName = @"Global\" + Guid.Parse(Args[++ndx]).ToString();
      try
      {
        reqInfo.AllowId = EventWaitHandle.OpenExisting(allowEventFlagName);
        reqInfo.DenyId = EventWaitHandle.OpenExisting(denyEventFlagName);
      }
      catch (Exception)
      {
      }

      switch (Args[++ndx].ToLower())
      {
        case "i": reqInfo.ReceiverOperation = ReceiverOperationType.InstallOption; break;
        case "off": reqInfo.ReceiverOperation = ReceiverOperationType.PowerDown; break;
        case "r": reqInfo.ReceiverOperation = ReceiverOperationType.Reset; break;
        case "n": reqInfo.ReceiverOperation = ReceiverOperationType.NMEA; break;
        case "nc": reqInfo.ReceiverOperation = ReceiverOperationType.NMEAOnConnectedPort; break;
      }

      return new OperationUserPermissionForm(reqInfo);
    }
    private Vernacular.Catalog GetMainResourceCatalog()
    {
      var manager = new ResourceManager(LookForResources("ResourceCatalog"), Assembly.GetExecutingAssembly());
      var catalog = new ResourceCatalog() { GetResourceById = manager.GetString};
      return catalog;
    }
    private string LookForResources(string typename)
    {
      typename = typename.ToLower();
      foreach (var t in GetType().Assembly.DefinedTypes)
      {
        if (t.Name.ToLower() == typename)
        {
          return t.Namespace + "." + typename;
        }
        
      }
      return "";
    }
    private Window ManagementDialogWindow(string[] Args)
    {
      int ndx = 0;
      var reqInfo = new ConfigurationRequestInfo()
      {
        RequestingAppName = Args[++ndx]
      };
      reqInfo.ReceiverName = Args[++ndx];
      string allowEventFlagName = @"Global\" + Guid.Parse(Args[++ndx]).ToString();
      string denyEventFlagName = @"Global\" + Guid.Parse(Args[++ndx]).ToString();
      try
      {
        reqInfo.AllowId = EventWaitHandle.OpenExisting(allowEventFlagName);
        reqInfo.DenyId = EventWaitHandle.OpenExisting(denyEventFlagName);
      }
      catch (Exception)
      {
      }

      for (int affectedAppsCrawlerIndex = 5; affectedAppsCrawlerIndex < Args.Length; ++affectedAppsCrawlerIndex)
      {
        reqInfo.AffectedApplications.Add(Args[affectedAppsCrawlerIndex]);
      }

      return new ConfigurationUserPermissionForm(reqInfo);
    }
    private void InitializeLogSystem()
    {
      MDL = "Company";
      LogDirectoryName = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(
        Assembly.GetExecutingAssembly(), typeof(AssemblyProductAttribute))).Product;

      // Step 1: ensure that AppData/<company>/<product> directory structure exists
      // for the user under which the current application is running
      LogFileFullPath = System.IO.Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        MDL);

      // Step 2: Setup all the directories under current user's AppData direct that lead
      // to a "Log" sub-directory. 
      LogFileFullPath = Path.Combine(LogFileFullPath, LogDirectoryName);
      LogFileFullPath = Path.Combine(LogFileFullPath, "Log");


      // If the directory already exists nothing happens
      if (!Directory.Exists(LogFileFullPath))
      {
        Directory.CreateDirectory(LogFileFullPath);
      }

      // Step 3: Sets up the layout of information comprising the log.
      var layout = new PatternLayout(@"%date : %message%newline");
      layout.Header = new log4net.Util.PatternString("%n -------------------" +
                                                     "New Instance Log-Entry :: %date{dd/MM/yyyy HH:mm:ss.fff} " +
                                                     "[Logging Detail] :: %n" +
                                                     "-------------------------------------------").Format();
      // The tail entry does not contain logging levels.
      layout.Footer = new log4net.Util.PatternString("%n--------------------" +
                                                     "This Instance Log-Entry Complete :: " +
                                                     "%date{dd/MM/yyyy HH:mm:ss.fff} [Instance Log Completion] :: %n" +
                                                     "---------------------------------------------").Format();
      layout.ActivateOptions();

      // Step 4: Defines the Log Appender for .NET's TraceSource.
      // Writes logging messages to Visual Studio's output window.
      var traceAppender = new TraceAppender();
      traceAppender.Layout = layout;
      traceAppender.ActivateOptions();

      // Step 5: The LogAppender is the sink to which the log information
      // is written. There are other Appenders that cover a nice
      // set of use cases out-of-the-box.
      // This appender is writing the log into a rolling text file.
      var defaultAppender = new Brimeto.Logging.RollingLineFileAppender();
      defaultAppender.File = System.IO.Path.Combine(LogFileFullPath, System.IO.Path.GetFileName(LogFileName));
      defaultAppender.MaximumFileSizeMB = 20;
      defaultAppender.AppendToFile = true;
      defaultAppender.Layout = layout;
      defaultAppender.ActivateOptions();

      // Step 6: Configure the logger with the two appenders using a
      // convenience configurator to perfrom the default as well as 
      // any non-default logging framework actions.
      BasicConfigurator.Configure(LogManager.GetRepository(typeof(Log).Assembly),
                                                           new IAppender[] { traceAppender,
                                                                             defaultAppender
                                                                           });

      // Step 7: Perform the first logging operation.
      Log.Instance(this).Info("Brimeto WPF GNSS Direct UI Form Invoker application started");
    }

    private static Mutex ApplicationMutex = null;
    private static string ApplicationGUID = "639016FC-B92A-4E86-966C-2D269F9136D4";
    private bool _contentLoaded;
    private static readonly string LogFileName = "Invoker.log";
    private string LogFileFullPath;
    private string MDL;
    private string LogDirectoryName;
    private const int MAXLOGSIZE = 6;
    private const int NFFILES = 6;
    private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// InitializeComponent
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public void InitializeComponent()
    {
      if (_contentLoaded)
      {
        return;
      }
      _contentLoaded = true;
      System.Uri resourceLocater = new System.Uri("/wpfSpecialAppInvoker;component/app.xaml", System.UriKind.Relative);

      System.Windows.Application.LoadComponent(this, resourceLocater);
    }

    /// <summary>
    /// Application Entry Point.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    [System.STAThreadAttribute()]
    public static void Main()
    {
      App app = new App();
      app.InitializeComponent();
      app.Run();
    }
  }

}
