// Stand-in for Caliburn.Micro's WPF binder and conventions (ViewModelBinder, ConventionManager): not served by
// any registry. An element's x:Name binds to the view-model member of that name: a method runs on the
// element's default event (Button.Click, ...), a property binds to the property the element type implies
// (Text, IsChecked, ItemsSource + SelectedItem, Value, Content, or the view of a view model).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        private static readonly DependencyProperty ConventionsAppliedProperty =
            DependencyProperty.RegisterAttached("ConventionsApplied", typeof(bool), typeof(ViewModelBinder), new PropertyMetadata(false));

        /// <summary>Makes the model the view's DataContext, attaches the view to the model and applies the naming
        /// conventions once per view.</summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            var root = view as FrameworkElement;
            if (root != null && root.DataContext != viewModel)
                root.DataContext = viewModel;

            var viewAware = viewModel as IViewAware;
            if (viewAware != null)
                viewAware.AttachView(view, context);

            // Conventions run on every view that has not had them yet, with no switch to turn them
            // off; Caliburn.Micro skips them when View.ApplyConventions or
            // ViewModelBinder.ApplyConventionsByDefault is false.
            if ((bool)view.GetValue(ConventionsAppliedProperty))
                return;
            var element = View.GetFirstNonGeneratedView(view) as FrameworkElement;
            if (element == null)
                return;
            view.SetValue(ConventionsAppliedProperty, true);

            var namedElements = GetNamedElements(element);
            var unmatched = BindActions(namedElements, viewModel);
            BindProperties(unmatched, viewModel.GetType());
        }

        /// <summary>Named elements of the view, not descending into nested views (user controls, windows).</summary>
        private static List<FrameworkElement> GetNamedElements(FrameworkElement root)
        {
            var found = new List<FrameworkElement>();
            var queue = new Queue<object>(LogicalTreeHelper.GetChildren(root).Cast<object>());
            while (queue.Count > 0)
            {
                var current = queue.Dequeue() as FrameworkElement;
                if (current == null)
                    continue;
                if (!string.IsNullOrEmpty(current.Name))
                    found.Add(current);
                if (current is UserControl || current is Window)
                    continue;
                foreach (var child in LogicalTreeHelper.GetChildren(current))
                    queue.Enqueue(child);
            }
            return found;
        }

        /// <summary>Each public method with an element of the same name runs on that element's default event.
        /// Returns the elements left for property binding.</summary>
        private static List<FrameworkElement> BindActions(List<FrameworkElement> namedElements, object viewModel)
        {
            var unmatched = namedElements.ToList();
            var methods = viewModel.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => !m.IsSpecialName);
            foreach (var method in methods)
            {
                var element = unmatched.FirstOrDefault(x => x.Name == method.Name);
                if (element == null)
                    continue;
                var convention = ConventionManager.GetElementConvention(element.GetType());
                var eventInfo = convention == null ? null : element.GetType().GetEvent(convention.EventName);
                if (eventInfo == null)
                    continue;
                var action = new ActionInvoker(viewModel, method, element, namedElements);
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, action, ActionInvoker.HandleMethod, false);
                if (handler == null)
                    continue; // an event whose arguments are not EventArgs (e.g. DataContextChanged)
                eventInfo.AddEventHandler(element, handler);
                unmatched.Remove(element);

                // Only a bool property named Can plus the method name guards an action here, while
                // Caliburn.Micro also accepts a guard method of that name.
                var guard = ConventionManager.GetPropertyCaseInsensitive(viewModel.GetType(), "Can" + method.Name);
                if (guard != null && guard.PropertyType == typeof(bool) && !ConventionManager.HasBinding(element, UIElement.IsEnabledProperty))
                    element.SetBinding(UIElement.IsEnabledProperty, new Binding(guard.Name) { Source = viewModel, Mode = BindingMode.OneWay });
            }
            return unmatched;
        }

        /// <summary>Each element named after a property (Parent_Child for a nested one) binds by its convention.</summary>
        private static void BindProperties(IEnumerable<FrameworkElement> namedElements, Type viewModelType)
        {
            foreach (var element in namedElements)
            {
                var parts = element.Name.Trim('_').Split(new[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                var interpretedViewModelType = viewModelType;
                PropertyInfo property = null;
                var path = new List<string>();
                foreach (var part in parts)
                {
                    if (property != null)
                        interpretedViewModelType = property.PropertyType;
                    property = ConventionManager.GetPropertyCaseInsensitive(interpretedViewModelType, part);
                    if (property == null)
                        break;
                    path.Add(property.Name);
                }
                if (property == null)
                    continue;

                var convention = ConventionManager.GetElementConvention(element.GetType());
                if (convention != null)
                    convention.ApplyBinding(interpretedViewModelType, string.Join(".", path), property, element, convention);
            }
        }

        /// <summary>Runs a view-model method from an element's event. Parameters are filled by name: eventArgs,
        /// source, dataContext, view, or the convention value of the element with the parameter's name.</summary>
        private sealed class ActionInvoker
        {
            public static readonly MethodInfo HandleMethod = typeof(ActionInvoker).GetMethod("Handle");

            private readonly object target;
            private readonly MethodInfo method;
            private readonly FrameworkElement source;
            private readonly List<FrameworkElement> namedElements;

            public ActionInvoker(object target, MethodInfo method, FrameworkElement source, List<FrameworkElement> namedElements)
            {
                this.target = target;
                this.method = method;
                this.source = source;
                this.namedElements = namedElements;
            }

            public void Handle(object sender, EventArgs eventArgs)
            {
                var guard = ConventionManager.GetPropertyCaseInsensitive(target.GetType(), "Can" + method.Name);
                if (guard != null && guard.PropertyType == typeof(bool) && !(bool)guard.GetValue(target, null))
                    return;

                var parameters = method.GetParameters().Select(p => CoerceValue(p.ParameterType, ParameterValue(p.Name, eventArgs))).ToArray();
                object result;
                try
                {
                    result = method.Invoke(target, parameters);
                }
                catch (TargetInvocationException ex)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
                // A returned Task is left running and any other return value is dropped, whereas
                // Caliburn.Micro runs an IResult or IEnumerable<IResult> result as a coroutine.
                var task = result as Task;
                if (task != null)
                    task.Forget();
            }

            private object ParameterValue(string name, EventArgs eventArgs)
            {
                // These special names lack executioncontext, which Caliburn.Micro also fills.
                switch (name.ToLowerInvariant())
                {
                    case "eventargs": return eventArgs;
                    case "source": return source;
                    case "datacontext": return source.DataContext;
                    case "view": return FindViewRoot(source);
                }
                var element = namedElements.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
                if (element == null)
                    return null;
                var convention = ConventionManager.GetElementConvention(element.GetType());
                // A parameter named after an element takes that element's bindable property, so a
                // Selector gives its ItemsSource and a Button its Content. Caliburn.Micro instead
                // uses a separate parameter property for each convention, such as SelectedItem for
                // a Selector and DataContext for a Button.
                var property = convention == null ? null : convention.GetBindableProperty(element);
                return property != null ? element.GetValue(property) : element;
            }

            private static object FindViewRoot(FrameworkElement element)
            {
                var current = element;
                while (current.Parent is FrameworkElement && !(current is UserControl) && !(current is Window))
                    current = (FrameworkElement)current.Parent;
                return current;
            }

            private static object CoerceValue(Type destinationType, object value)
            {
                if (value == null || destinationType.IsInstanceOfType(value))
                    return value ?? (destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null);
                try
                {
                    var converter = TypeDescriptor.GetConverter(destinationType);
                    if (converter.CanConvertFrom(value.GetType()))
                        return converter.ConvertFrom(value);
                    return Convert.ChangeType(value, Nullable.GetUnderlyingType(destinationType) ?? destinationType);
                }
                catch (Exception)
                {
                    return destinationType.IsValueType ? Activator.CreateInstance(destinationType) : null;
                }
            }
        }
    }

    /// <summary>What an element type binds by convention: its bindable property, default event and how the
    /// binding is made.</summary>
    public class ElementConvention
    {
        public Type ElementType;
        public Func<DependencyObject, DependencyProperty> GetBindableProperty;
        public string EventName;
        public Func<Type, string, PropertyInfo, FrameworkElement, ElementConvention, bool> ApplyBinding;
    }

    public static class ConventionManager
    {
        private static readonly Dictionary<Type, ElementConvention> ElementConventions = new Dictionary<Type, ElementConvention>();
        private static readonly IValueConverter BooleanToVisibilityConverter = new BooleanToVisibilityConverter();

        /// <summary>The item template for view-model items: each item shows its own view.</summary>
        public static readonly DataTemplate DefaultItemTemplate = CreateDefaultItemTemplate();

        static ConventionManager()
        {
            // Fewer element types are registered than in Caliburn.Micro, which also has DatePicker
            // and TabControl conventions. Here a TabControl falls back to the Selector convention.
            AddElementConvention<FrameworkElement>(UIElement.VisibilityProperty, "Loaded");
            AddElementConvention<ContentControl>(View.ModelProperty, "Loaded").GetBindableProperty = foundControl =>
            {
                var element = (ContentControl)foundControl;
                if (element.Content is DependencyObject)
                    return null;
                return element.ContentTemplate == null && element.ContentTemplateSelector == null
                    ? View.ModelProperty
                    : ContentControl.ContentProperty;
            };
            AddElementConvention<ButtonBase>(ContentControl.ContentProperty, "Click");
            AddElementConvention<ToggleButton>(ToggleButton.IsCheckedProperty, "Click");
            AddElementConvention<MenuItem>(ItemsControl.ItemsSourceProperty, "Click");
            AddElementConvention<Label>(ContentControl.ContentProperty, "DataContextChanged");
            AddElementConvention<TextBox>(TextBox.TextProperty, "TextChanged");
            AddElementConvention<TextBlock>(TextBlock.TextProperty, "DataContextChanged");
            AddElementConvention<Image>(Image.SourceProperty, "Loaded");
            AddElementConvention<RangeBase>(RangeBase.ValueProperty, "ValueChanged");
            AddElementConvention<ItemsControl>(ItemsControl.ItemsSourceProperty, "Loaded").ApplyBinding =
                (viewModelType, path, property, element, convention) =>
                {
                    if (!SetBinding(viewModelType, path, property, element, convention))
                        return false;
                    ApplyItemTemplate((ItemsControl)element, property);
                    return true;
                };
            AddElementConvention<Selector>(ItemsControl.ItemsSourceProperty, "SelectionChanged").ApplyBinding =
                (viewModelType, path, property, element, convention) =>
                {
                    if (!SetBinding(viewModelType, path, property, element, convention))
                        return false;
                    ApplyItemTemplate((ItemsControl)element, property);
                    ConfigureSelectedItem((Selector)element, viewModelType, path);
                    return true;
                };
        }

        public static ElementConvention AddElementConvention<T>(DependencyProperty bindableProperty, string eventName)
        {
            var convention = new ElementConvention
            {
                ElementType = typeof(T),
                GetBindableProperty = element => bindableProperty,
                EventName = eventName,
                ApplyBinding = SetBinding,
            };
            ElementConventions[typeof(T)] = convention;
            return convention;
        }

        /// <summary>The convention of the element type or of its nearest base type that has one.</summary>
        public static ElementConvention GetElementConvention(Type elementType)
        {
            for (var type = elementType; type != null; type = type.BaseType)
            {
                ElementConvention convention;
                if (ElementConventions.TryGetValue(type, out convention))
                    return convention;
            }
            return null;
        }

        public static bool HasBinding(FrameworkElement element, DependencyProperty property)
        {
            return BindingOperations.GetBindingBase(element, property) != null;
        }

        /// <summary>Binds the convention's property to the path: two-way when the view-model property has a
        /// public setter, bool to Visibility converted, text updated as typed.</summary>
        public static bool SetBinding(Type viewModelType, string path, PropertyInfo property, FrameworkElement element, ElementConvention convention)
        {
            var bindableProperty = convention.GetBindableProperty(element);
            if (bindableProperty == View.ModelProperty && (property.PropertyType.IsValueType || property.PropertyType == typeof(string)))
                bindableProperty = ContentControl.ContentProperty; // plain values are shown as they are
            if (bindableProperty == null || HasBinding(element, bindableProperty))
                return false;

            var setMethod = property.GetSetMethod();
            var binding = new Binding(path)
            {
                Mode = property.CanWrite && setMethod != null ? BindingMode.TwoWay : BindingMode.OneWay,
            };
            if (bindableProperty == UIElement.VisibilityProperty && typeof(bool).IsAssignableFrom(property.PropertyType))
                binding.Converter = BooleanToVisibilityConverter;
            // Only IDataErrorInfo turns on validation here, while Caliburn.Micro also sets
            // ValidatesOnNotifyDataErrors for an INotifyDataErrorInfo view model.
            if (typeof(IDataErrorInfo).IsAssignableFrom(viewModelType))
                binding.ValidatesOnDataErrors = true;
            if (element is TextBox && bindableProperty == TextBox.TextProperty)
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;

            BindingOperations.SetBinding(element, bindableProperty, binding);
            return true;
        }

        /// <summary>Items that are view models (an item type with a view, or any object) show their views.</summary>
        public static void ApplyItemTemplate(ItemsControl itemsControl, PropertyInfo property)
        {
            if (!string.IsNullOrEmpty(itemsControl.DisplayMemberPath)
                || HasBinding(itemsControl, ItemsControl.DisplayMemberPathProperty)
                || itemsControl.ItemTemplate != null || itemsControl.ItemTemplateSelector != null)
                return;

            var itemType = typeof(object);
            var enumerable = property.PropertyType.IsGenericType && property.PropertyType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? property.PropertyType
                : property.PropertyType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if (enumerable != null)
                itemType = enumerable.GetGenericArguments()[0];
            if (itemType.IsValueType || itemType == typeof(string))
                return;
            if (itemType == typeof(object) || itemType.IsInterface || ViewLocator.LocateTypeForModelType(itemType, null, null) != null)
                itemsControl.ItemTemplate = DefaultItemTemplate;
        }

        /// <summary>A selector bound to Items also binds SelectedItem to ActiveItem, SelectedItem or CurrentItem
        /// (the singular of the name), whichever the view model has.</summary>
        public static void ConfigureSelectedItem(Selector selector, Type viewModelType, string path)
        {
            if (HasBinding(selector, Selector.SelectedItemProperty))
                return;
            var index = path.LastIndexOf('.');
            var baseName = path.Substring(index + 1);
            var singular = Singularize(baseName);
            foreach (var potentialName in new[] { "Active" + singular, "Selected" + singular, "Current" + singular })
            {
                var selected = GetPropertyCaseInsensitive(viewModelType, potentialName);
                if (selected == null)
                    continue;
                var selectionPath = (index < 0 ? "" : path.Substring(0, index + 1)) + selected.Name;
                BindingOperations.SetBinding(selector, Selector.SelectedItemProperty, new Binding(selectionPath) { Mode = BindingMode.TwoWay });
                return;
            }
        }

        public static string Singularize(string original)
        {
            if (original.EndsWith("ies"))
                return original.Substring(0, original.Length - 3) + "y";
            return original.EndsWith("s") ? original.Substring(0, original.Length - 1) : original;
        }

        public static PropertyInfo GetPropertyCaseInsensitive(Type type, string propertyName)
        {
            // Static properties are always searched and an interface's inherited interfaces are
            // not. Caliburn.Micro leaves statics out unless IncludeStaticProperties is set, and it
            // does search inherited interfaces.
            var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            var property = type.GetProperties(flags).Where(p => p.GetIndexParameters().Length == 0).ToList();
            return property.FirstOrDefault(p => p.Name == propertyName)
                ?? property.FirstOrDefault(p => string.Equals(p.Name, propertyName, StringComparison.OrdinalIgnoreCase));
        }

        private static DataTemplate CreateDefaultItemTemplate()
        {
            var factory = new FrameworkElementFactory(typeof(ContentControl));
            factory.SetBinding(View.ModelProperty, new Binding());
            factory.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            factory.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
            factory.SetValue(Control.IsTabStopProperty, false);
            var template = new DataTemplate { VisualTree = factory };
            template.Seal();
            return template;
        }
    }
}
