// Stand-in for Caliburn.Micro's WPF platform provider (XamlPlatformProvider): not served by any registry.
// It gives Caliburn.Micro.Core its UI thread, view loading and view closing on WPF.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : IPlatformProvider
    {
        private readonly Dispatcher dispatcher;
        private readonly bool inDesignMode;

        public XamlPlatformProvider()
        {
            dispatcher = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
            inDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public bool InDesignMode
        {
            get { return inDesignMode; }
        }

        public bool PropertyChangeNotificationsOnUIThread
        {
            get { return true; }
        }

        public void BeginOnUIThread(System.Action action)
        {
            dispatcher.BeginInvoke(action);
        }

        public void OnUIThread(System.Action action)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        public Task OnUIThreadAsync(Func<Task> action)
        {
            if (dispatcher.CheckAccess())
                return action();
            return dispatcher.InvokeAsync(action).Task.Unwrap();
        }

        public object GetFirstNonGeneratedView(object view)
        {
            return View.GetFirstNonGeneratedView(view);
        }

        public void ExecuteOnFirstLoad(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null)
                return;
            if (element.IsLoaded)
            {
                handler(element);
                return;
            }
            RoutedEventHandler loaded = null;
            loaded = (s, e) =>
            {
                element.Loaded -= loaded;
                handler(element);
            };
            element.Loaded += loaded;
        }

        public void ExecuteOnLayoutUpdated(object view, Action<object> handler)
        {
            var element = view as FrameworkElement;
            if (element == null)
                return;
            EventHandler updated = null;
            updated = (s, e) =>
            {
                element.LayoutUpdated -= updated;
                handler(element);
            };
            element.LayoutUpdated += updated;
        }

        /// <summary>
        /// How Screen.TryCloseAsync closes: through the parent conductor, else the view's Close()
        /// (after setting DialogResult when one is given), else the view's IsOpen.
        /// </summary>
        public Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            var child = viewModel as IChild;
            var conductor = child != null ? child.Parent as IConductor : null;
            if (conductor != null)
                return ct => conductor.CloseItemAsync(viewModel, ct);

            foreach (var contextualView in views)
            {
                var viewType = contextualView.GetType();
                var closeMethod = viewType.GetMethod("Close", Type.EmptyTypes);
                if (closeMethod != null)
                {
                    return ct =>
                    {
                        var window = contextualView as Window;
                        if (dialogResult != null && window != null)
                        {
                            try
                            {
                                window.DialogResult = dialogResult; // closes a window shown with ShowDialog
                                return Task.FromResult(true);
                            }
                            catch (InvalidOperationException)
                            {
                                // not shown as a dialog: closed below
                            }
                        }
                        closeMethod.Invoke(contextualView, null);
                        return Task.FromResult(true);
                    };
                }

                var isOpenProperty = viewType.GetProperty("IsOpen");
                if (isOpenProperty != null)
                {
                    return ct =>
                    {
                        isOpenProperty.SetValue(contextualView, false, null);
                        return Task.FromResult(true);
                    };
                }
            }

            return ct => Task.FromResult(true);
        }
    }
}
