using System;
using System.Reflection;

namespace HOPE5000.Util
{
    /// <summary>
    /// The program's product name, from the assembly's AssemblyProduct attribute or, without one,
    /// the assembly name.
    /// </summary>
    public static class ApplicationAttributes
    {
        public static string ProductName
        {
            get
            {
                Assembly assembly = typeof(ApplicationAttributes).Assembly;
                var product = (AssemblyProductAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute));
                return product != null ? product.Product : assembly.GetName().Name;
            }
        }
    }
}
