/*
 * Bootstraps MvvmCross for the WPF desktop. The base setup gets the UI dispatcher and the
 * CustomPresenter, which it uses for showing views. It calls these overrides during its own
 * initialization. Between them they create the shared App, back Mvx with TinyIoC, register the
 * alert service and install attributed view-model type finding.
 */
using log4net;
using MvvmCross.ViewModels;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Wpf.Platform;
using System.Reflection;
using System.Resources;
using System.Windows.Threading;
using Brimeto.BRANELOR.PuckApp.Core;
using Brimeto.BRANELOR.PuckApp.UI.Common;
using Brimeto.BRANELOR.PuckApp.UI.Common.Abstractions;
using Brimeto.BRANELOR.PuckApp.UI.Common.Application;
using Brimeto.BRANELOR.PuckApp.UI.Common.Views;
using Brimeto.BRANELOR.PuckApp.UI.WinDesk.Alerts;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk
{
    public class Setup : MvxWpfSetup
    {
        private CustomPresenter _Presenter;

        /// <summary>
		/// To create an instance of Setup class
		/// </summary>
		/// <param name="uiThreadDispatcher">Dispatcher of the UI thread</param>
        /// <param name="presenter">It uses to display the view based on viewmodel</param>
        public Setup(Dispatcher uiThreadDispatcher, CustomPresenter presenter) : base(uiThreadDispatcher, presenter)
        {
            _Presenter = presenter;
        }

        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();
            // Registered after base initialization finishes, so every later resolve of
            // IAlertService gets this one instance.
            Mvx.RegisterSingleton<IAlertService>(new AlertService());
        }

        protected override IMvxApplication CreateApp()
        {
            return new Brimeto.BRANELOR.PuckApp.UI.Common.Application.App();
        }

        public ResourceManager _manager;

        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected override void InitializeViewModelTypeFinder()
        {
            // One lookup object fills both the by-name lookup and registry roles, holding view
            // models from every assembly the base setup reports.
            var nameLookup = new MvxViewModelByNameLookup();
            foreach (var assembly in base.GetViewModelAssemblies())
            {
                nameLookup.AddAll(assembly);
            }

            Mvx.RegisterSingleton<IMvxViewModelByNameLookup>(nameLookup);
            Mvx.RegisterSingleton<IMvxViewModelByNameRegistry>(nameLookup);

            var attributedViewFinder = new AttributedViewFinder();

            // AttributedViewFinder is registered as the view-model type finder.
            Mvx.RegisterSingleton<IMvxViewModelTypeFinder>(attributedViewFinder);
        }
        
        protected override IMvxIoCProvider CreateIocProvider()
        {
            return new TinyIoCMvxIoCAdapter();
        }
    }
}
