/*
 * Builds pack URIs into this assembly's Theme and Images folders and uses them to load XAML
 * resource dictionaries, bitmaps and icons. A shared instance, created on first access to
 * instance, loads colors, brushes and text styles in its constructor, while control styles load
 * only when GetControlResourceDictionary is called. Each dictionary object is created once and
 * keeps its identity; only its Source is reassigned. The static image and icon helpers return null
 * instead of throwing when loading fails.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Media;

namespace Brimeto.BRANELOR.PuckApp.UI.Resources
{
    public class sharedResources
    {
        /// <summary>
        /// Public and writable, so whatever non-null value is stored here is what instance returns.
        /// </summary>
        public static sharedResources _instance;

        public ResourceDictionary rdBrushes { get { return _rdBrushes; } }
        public ResourceDictionary rdColors { get { return _rdColors; } }
        public ResourceDictionary rdTextStyles { get { return _rdTextStyles; } }
        public ResourceDictionary rdControlStyles { get { return _rdControlStyles; } }

        private ResourceDictionary _rdBrushes = new ResourceDictionary();
        private ResourceDictionary _rdColors = new ResourceDictionary();
        private ResourceDictionary _rdTextStyles = new ResourceDictionary();
        private ResourceDictionary _rdControlStyles = new ResourceDictionary();

        public static sharedResources instance
        {
            get
            {
                // Created lazily on the first read; later reads return the same object.
                if (_instance == null)
                {
                    _instance = new sharedResources();
                }

                return _instance;
            }
        }

        public sharedResources()
        {
            // The control styles dictionary is not loaded here and stays empty until
            // GetControlResourceDictionary runs.
            GetColorsResourceDictionary();
            GetBrushResourceDictionary();
            GetTextStylesResourceDictionary();
        }

        static public System.Windows.Media.Imaging.BitmapImage GetResourceBitmap(string filename)
        {
            System.Windows.Media.Imaging.BitmapImage bitmap = null;
            try
            {
                // Any exception from building the Uri or the image leaves bitmap null, so callers
                // must check for null.
                bitmap = new BitmapImage(imgURI(filename));
            }
            catch (Exception)
            {
                // just swallow it for now.
            }

            return bitmap;
        }

        static public System.Drawing.Icon GetResourceIcon(string filename)
        {
            System.Drawing.Icon icon = null;
            try
            {
                // The Uri names the executing assembly by its full name, so the icon must be
                // embedded under Images in this same assembly.
                Uri iconuri = new Uri(string.Format("pack://application:,,,/{0};component/Images/{1}", Assembly.GetExecutingAssembly().FullName, filename));
                Stream strm = Application.GetResourceStream(iconuri).Stream;
                icon = new System.Drawing.Icon(strm);
            }
            catch (Exception)
            {
                // just swallow it for now.
            }

            return icon;
        }

        public ResourceDictionary GetBrushResourceDictionary()
        {
            // Reassigning Source reloads the dictionary's content each time this is called, while
            // the same object is returned.
            rdBrushes.Source = new Uri(GetURIStringforResourceType("Brushes"), UriKind.Absolute);
            return rdBrushes;
        }

        public ResourceDictionary GetColorsResourceDictionary()
        {
            rdColors.Source = new Uri(GetURIStringforResourceType("Colors"), UriKind.Absolute);
            return rdColors;
        }

        public ResourceDictionary GetTextStylesResourceDictionary()
        {
            rdTextStyles.Source = new Uri(GetURIStringforResourceType("TextStyles"), UriKind.Absolute);
            return rdTextStyles;
        }

        public ResourceDictionary GetControlResourceDictionary()
        {
            rdControlStyles.Source = new Uri(GetURIStringforResourceType("ControlStyles"), UriKind.Absolute);
            return rdControlStyles;
        }

        static public Uri GetURIforResourceType(string resourcetype, Uri source)
        {
            try
            {
                // If building the Uri throws, the caller's source comes back unchanged.
                source = new Uri(GetURIStringforResourceType(resourcetype), UriKind.Absolute);
            }
            catch (Exception)
            {
                // just swallow for now.
            }

            return source;
        }

        static public string GetURIStringforResourceType(string resourcetype)
        {
            return string.Format("pack://application:,,,/{0};component/Theme/{1}.xaml", Assembly.GetExecutingAssembly().FullName, resourcetype);
        }

        static public Uri imgURI(string filename)
        {
            return new Uri(string.Format("pack://application:,,,/{0};component/Images/{1}", Assembly.GetExecutingAssembly().FullName, filename), UriKind.Absolute);
        }
    }
}
