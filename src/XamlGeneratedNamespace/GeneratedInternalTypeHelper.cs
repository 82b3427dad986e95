/*
 * Lets the XAML loader create objects, read and write properties and attach handlers through
 * reflection, including non-public members it could not reach directly. Each override forwards to
 * the matching reflection call and passes the loader's culture where that call accepts one.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace XamlGeneratedNamespace
{
    [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class GeneratedInternalTypeHelper : InternalTypeHelper
    {
        protected override object CreateInstance(Type type, CultureInfo culture)
        {
            // The NonPublic flag lets XAML construct types whose constructors are not public.
            // Since no arguments are passed, the parameterless constructor is used.
            return Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.CreateInstance, null, null, culture);
        }

        protected override object GetPropertyValue(PropertyInfo propertyInfo, object target, CultureInfo culture)
        {
            // Uses a null index array, so only non-indexed properties apply; SetPropertyValue
            // below follows the same rule.
            return propertyInfo.GetValue(target, BindingFlags.Default, null, null, culture);
        }

        protected override void SetPropertyValue(PropertyInfo propertyInfo, object target, object value, CultureInfo culture)
        {
            propertyInfo.SetValue(target, value, BindingFlags.Default, null, null, culture);
        }

        protected override Delegate CreateDelegate(Type delegateType, object target, string handler)
        {
            // Calls the target's own non-public _CreateDelegate method, such as the one in
            // HT8HexDataView, so the delegate is built from inside the target class. If the target
            // lacks that method, InvokeMember throws.
            return (Delegate)target.GetType().InvokeMember("_CreateDelegate", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, target, new object[] { delegateType, handler }, null);
        }

        protected override void AddEventHandler(EventInfo eventInfo, object target, Delegate handler)
        {
            eventInfo.AddEventHandler(target, handler);
        }
    }
}
