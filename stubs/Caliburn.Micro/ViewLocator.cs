// Stand-in for Caliburn.Micro's WPF view location (ViewLocator and the View attached properties): not served
// by any registry. Naming rule: X.ViewModels.[Sub.]FooViewModel -> X.Views.[Sub.]FooView.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        private static readonly Dictionary<Type, Type> ViewTypes = new Dictionary<Type, Type>();

        /// <summary>The model's cached view when it can be shown again, else a new view of the model's type.</summary>
        public static UIElement LocateForModel(object model, DependencyObject displayLocation, object context)
        {
            var viewAware = model as IViewAware;
            if (viewAware != null)
            {
                var view = viewAware.GetView(context) as UIElement;
                if (view != null && !(view is Window))
                    return view;
            }
            return LocateForModelType(model.GetType(), displayLocation, context);
        }

        public static UIElement LocateForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            var viewType = LocateTypeForModelType(modelType, displayLocation, context);
            if (viewType == null)
                return new TextBlock { Text = string.Format("Cannot find view for {0}.", modelType) };
            if (viewType.IsInterface || viewType.IsAbstract || !typeof(UIElement).IsAssignableFrom(viewType))
                return new TextBlock { Text = string.Format("Cannot create {0}.", viewType.FullName) };
            return (UIElement)Activator.CreateInstance(viewType);
        }

        /// <summary>The view type for a view-model type (walking up its base types), or null.</summary>
        public static Type LocateTypeForModelType(Type modelType, DependencyObject displayLocation, object context)
        {
            lock (ViewTypes)
            {
                Type viewType;
                if (ViewTypes.TryGetValue(modelType, out viewType))
                    return viewType;
                for (var type = modelType; type != null && type != typeof(object) && viewType == null; type = type.BaseType)
                    viewType = FindViewType(type);
                ViewTypes[modelType] = viewType;
                return viewType;
            }
        }

        private static Type FindViewType(Type modelType)
        {
            var name = modelType.FullName;
            if (name == null)
                return null;
            var backtick = name.IndexOf('`');
            if (backtick >= 0)
                name = name.Substring(0, backtick);

            if (!name.EndsWith("ViewModel"))
                return null;
            var viewName = name.Substring(0, name.Length - "Model".Length);
            // First X.Views.[Sub.]FooView, then FooView beside the view model.
            var candidates = new[] { Regex.Replace(viewName, @"(^|\.)ViewModels\.", "$1Views."), viewName };

            var assemblies = AssemblySource.Instance.Concat(new[] { modelType.Assembly }).Distinct().ToList();
            foreach (var candidate in candidates)
            {
                foreach (var assembly in assemblies)
                {
                    var type = assembly.GetType(candidate, false);
                    if (type != null)
                        return type;
                }
            }
            return null;
        }
    }

    /// <summary>Attached properties that host a view model's view in an element.</summary>
    public static class View
    {
        /// <summary>Set on a content element: its content becomes the located and bound view of the model.</summary>
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        /// <summary>Marks a window the window manager made around a view that is not a window.</summary>
        public static readonly DependencyProperty IsGeneratedProperty =
            DependencyProperty.RegisterAttached("IsGenerated", typeof(bool), typeof(View), new PropertyMetadata(false));

        public static object GetModel(DependencyObject d) { return d.GetValue(ModelProperty); }

        public static void SetModel(DependencyObject d, object value) { d.SetValue(ModelProperty, value); }

        /// <summary>The view itself, or the content of a generated window.</summary>
        public static object GetFirstNonGeneratedView(object view)
        {
            var dependencyObject = view as DependencyObject;
            if (dependencyObject == null || !(bool)dependencyObject.GetValue(IsGeneratedProperty))
                return view;
            var contentControl = dependencyObject as ContentControl;
            return contentControl != null ? contentControl.Content : view;
        }

        private static void OnModelChanged(DependencyObject targetLocation, DependencyPropertyChangedEventArgs args)
        {
            if (args.OldValue == args.NewValue)
                return;
            if (args.NewValue == null)
            {
                SetContent(targetLocation, null);
                return;
            }
            var view = ViewLocator.LocateForModel(args.NewValue, targetLocation, null);
            // A cached view still shown elsewhere is taken out of its old host first.
            var element = view as FrameworkElement;
            var oldHost = element != null ? element.Parent as ContentControl : null;
            if (oldHost != null && oldHost != targetLocation)
                oldHost.Content = null;
            ViewModelBinder.Bind(args.NewValue, view, null);
            SetContent(targetLocation, view);
        }

        private static void SetContent(DependencyObject targetLocation, object view)
        {
            var contentControl = targetLocation as ContentControl;
            if (contentControl != null)
            {
                contentControl.Content = view;
                return;
            }
            var presenter = targetLocation as ContentPresenter;
            if (presenter != null)
                presenter.Content = view;
        }
    }
}
