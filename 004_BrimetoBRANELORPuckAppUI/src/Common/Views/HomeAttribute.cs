/*
 * Marker attribute for classes, usable once per class and not inherited.
 */
using System;

namespace Brimeto.BRANELOR.PuckApp.UI.Common.Views
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class HomeAttribute : Attribute
    {
    }
}
