using System;

namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Annotations
{
  /// <summary>
  ///   ASP.NET MVC attribute. Indicates that a parameter or a method is an MVC action.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcActionAttribute : Attribute
	{
		/// <summary>
		/// Leaves AnonymousProperty unset, so it stays null despite its NotNull marking; callers
		/// reading it must allow for that.
		/// </summary>
		public AspMvcActionAttribute() { }
		/// <summary>
		/// Stores the name supplied in place of an implicit action name; the argument is expected
		/// to be non-null.
		/// </summary>
		public AspMvcActionAttribute([NotNull] string anonymousProperty) { AnonymousProperty = anonymousProperty; }

		[NotNull] public string AnonymousProperty { get; private set; }
	}

  /// <summary>
  ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC area.<br />
  ///   Use this attribute for custom wrappers similar to
  ///   <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper, String, String)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
  public sealed class AspMvcAreaAttribute : PathReferenceAttribute
	{
		/// <summary>
		/// Leaves AnonymousProperty unset, so it stays null when the area is taken from context.
		/// </summary>
		public AspMvcAreaAttribute() { }
		/// <summary>
		/// Stores an explicitly given area name.
		/// </summary>
		public AspMvcAreaAttribute([NotNull] string anonymousProperty) { AnonymousProperty = anonymousProperty; }

		[NotNull] public string AnonymousProperty { get; private set; }
	}

  /// <summary>
  ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC controller. If applied to
  ///   a method, the MVC controller name is calculated implicitly from the context. Use this attribute for
  ///   custom wrappers similar to <c>System.Web.Mvc.Html.ChildActionExtensions.RenderAction(HtmlHelper,
  ///   String, String)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcControllerAttribute : Attribute
	{
		/// <summary>
		/// Leaves AnonymousProperty unset; a method-level use takes the controller name from
		/// context instead.
		/// </summary>
		public AspMvcControllerAttribute() { }
		/// <summary>
		/// Stores an explicitly given controller name.
		/// </summary>
		public AspMvcControllerAttribute([NotNull] string anonymousProperty) { AnonymousProperty = anonymousProperty; }

		[NotNull] public string AnonymousProperty { get; private set; }
	}

  /// <summary>
  ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC Master. Use this attribute
  ///   for custom wrappers similar to <c>System.Web.Mvc.Controller.View(String, String)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcMasterAttribute : Attribute { }

  /// <summary>
  ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC model type. Use this attribute
  ///   for custom wrappers similar to <c>System.Web.Mvc.Controller.View(String, Object)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcModelTypeAttribute : Attribute { }

  /// <summary>
  ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC
  ///   partial view. If applied to a method, specifies that the method takes a partial view representing name.<br />
  ///   Use this attribute for custom wrappers similar to
  ///   <c>System.Web.Mvc.Html.RenderPartialExtensions.RenderPartial(HtmlHelper, String)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcPartialViewAttribute : PathReferenceAttribute { }

  /// <summary>
  ///   ASP.NET MVC attribute. Allows disabling all inspections in MVC view or any MVC view within
  ///   a class.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
	public sealed class AspMvcSupressViewErrorAttribute : Attribute { }

  /// <summary>
  ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC display template. Use this
  ///   attribute for custom wrappers similar to
  ///   <c>System.Web.Mvc.Html.DisplayExtensions.DisplayForModel(HtmlHelper, String)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcDisplayTemplateAttribute : Attribute { }

  /// <summary>
  ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC editor template. Use this attribute
  ///   for custom wrappers similar to
  ///   <c>System.Web.Mvc.Html.EditorExtensions.EditorForModel(HtmlHelper, String)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcEditorTemplateAttribute : Attribute { }

  /// <summary>
  ///   ASP.NET MVC attribute. Indicates that a parameter is an MVC template. Use this attribute
  ///   for custom wrappers similar to
  ///   <c>System.ComponentModel.DataAnnotations.UIHintAttribute(System.String)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter)]
	public sealed class AspMvcTemplateAttribute : Attribute { }

  /// <summary>
  ///   ASP.NET MVC attribute. If applied to a parameter, indicates that the parameter is an MVC
  ///   view. If applied to a method, specifies that the method takes a view representing name.<br />
  ///   Use this attribute for custom wrappers similar to
  ///   <c>System.Web.Mvc.Controller.View(Object)</c>.
  /// </summary>
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter)]
	public sealed class AspMvcViewAttribute : PathReferenceAttribute { }

  /// <summary>
  ///   ASP.NET MVC attribute. When applied to a parameter of an attribute, indicates that this parameter
  ///   is an MVC action name.<br />
  ///   <example>
  ///     <code>
  /// [ActionName("Foo")]
  /// public ActionResult Login(string returnUrl) {
  ///   ViewBag.ReturnUrl = Url.Action("Foo"); // OK
  ///   return RedirectToAction("Bar"); // Error: Cannot resolve action
  /// }
  /// </code>
  ///   </example>
  /// </summary>
  [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
	public sealed class AspMvcActionSelectorAttribute : Attribute { }
}
