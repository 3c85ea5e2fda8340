/*
 * Sets up the MvvmCross application so that startup opens HomeViewModel before base initialization
 * runs.
 */
using MvvmCross.ViewModels;
using Brimeto.BRANELOR.PuckApp.UI.Common.ViewModels;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Application
{
	public class App : MvxApplication
	{
		public App()
		{
		}

		public override void Initialize()
		{
			RegisterAppStart<HomeViewModel>();
			base.Initialize();
		}
	}
}
