using System;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Annotations
{
  /// <summary>
	///  Razor attribute. Indicates that a parameter or a method is a Razor section.<br />
	///  Use this attribute for custom wrappers similar to
	///  <c>System.Web.WebPages.WebPageBase.RenderSection(String)</c>.
	/// </summary>
	[AttributeUsageAttribute(AttributeTargets.Method | AttributeTargets.Parameter, Inherited = true)]
	public sealed class RazorSectionAttribute : Attribute { }
}
