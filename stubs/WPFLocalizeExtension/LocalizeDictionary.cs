// Stand-in for WPFLocalizeExtension.Engine.LocalizeDictionary (WPFLocalizeExtension, not served by any
// registry): holds the UI culture. Setting it switches the thread's UI culture and the culture of the
// program's resource class, so its strongly typed texts come in that language.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        /// <summary>The program's strongly typed resource class whose Culture follows this one.</summary>
        private const string ResourceClassName = "HOPE5000.Langs.Lang";

        private static readonly LocalizeDictionary instance = new LocalizeDictionary();
        private CultureInfo culture;

        public static LocalizeDictionary Instance
        {
            get { return instance; }
        }

        public CultureInfo Culture
        {
            get { return culture ?? Thread.CurrentThread.CurrentUICulture; }
            set
            {
                culture = value;
                Thread.CurrentThread.CurrentUICulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;

                var resourceClass = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(a => a.GetType(ResourceClassName, false))
                    .FirstOrDefault(t => t != null);
                var cultureProperty = resourceClass == null ? null
                    : resourceClass.GetProperty("Culture", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (cultureProperty != null)
                    cultureProperty.SetValue(null, value, null);
            }
        }
    }
}
