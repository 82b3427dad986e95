// Stand-in for Caliburn.Micro's WPF window manager (IWindowManager, WindowManager and its window conductor):
// not served by any registry. Shows a view model's view as a window or dialog.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        /// <summary>Shows the model's view as a modal window; returns the window's DialogResult.</summary>
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        /// <summary>Shows the model's view as a non-modal window.</summary>
        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        public virtual bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            return CreateWindow(rootModel, true, context, settings).ShowDialog();
        }

        public virtual void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            CreateWindow(rootModel, false, context, settings).Show();
        }

        /// <summary>
        /// Locates and binds the view, wraps it in a window if it is not one, titles it from DisplayName,
        /// applies the settings (each entry sets the window property of that name) and ties the window's
        /// life to the model's activation.
        /// </summary>
        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var window = EnsureWindow(ViewLocator.LocateForModel(rootModel, null, context), isDialog);
            ViewModelBinder.Bind(rootModel, window, context);

            if (string.IsNullOrEmpty(window.Title) && rootModel is IHaveDisplayName
                && BindingOperations.GetBindingBase(window, Window.TitleProperty) == null)
                window.SetBinding(Window.TitleProperty, new Binding("DisplayName") { Mode = BindingMode.TwoWay });

            if (settings != null)
            {
                var type = window.GetType();
                foreach (var pair in settings)
                {
                    var property = type.GetProperty(pair.Key);
                    if (property != null)
                        property.SetValue(window, pair.Value, null);
                }
            }

            new WindowConductor(rootModel, window);
            return window;
        }

        protected virtual Window EnsureWindow(object view, bool isDialog)
        {
            var window = view as Window;
            if (window == null)
            {
                window = new Window { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
                window.SetValue(View.IsGeneratedProperty, true);
                var owner = InferOwnerOf(window);
                if (owner != null)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.Owner = owner;
                }
                else
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
            }
            else if (isDialog)
            {
                var owner = InferOwnerOf(window);
                if (owner != null)
                    window.Owner = owner;
            }
            return window;
        }

        /// <summary>The application's active window, else its shown main window.</summary>
        protected virtual Window InferOwnerOf(Window window)
        {
            var application = Application.Current;
            if (application == null)
                return null;
            var active = application.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive);
            active = active ?? (PresentationSource.FromVisual(application.MainWindow) == null ? null : application.MainWindow);
            return active == window ? null : active;
        }

        /// <summary>Activates the model with its window, deactivates (closes) it when the window closes and
        /// closes the window when the model is closed; asks IGuardClose before the window closes.</summary>
        private sealed class WindowConductor
        {
            private readonly object model;
            private readonly Window view;
            private bool deactivatingFromView;
            private bool deactivateFromViewModel;
            private bool actuallyClosing;

            public WindowConductor(object model, Window view)
            {
                this.model = model;
                this.view = view;

                var activatable = model as IActivate;
                if (activatable != null)
                    activatable.ActivateAsync(CancellationToken.None).Forget();

                var deactivatable = model as IDeactivate;
                if (deactivatable != null)
                {
                    view.Closed += Closed;
                    deactivatable.Deactivated += Deactivated;
                }

                if (model is IGuardClose)
                    view.Closing += Closing;
            }

            private async void Closed(object sender, EventArgs e)
            {
                view.Closed -= Closed;
                view.Closing -= Closing;
                if (deactivateFromViewModel)
                    return;
                deactivatingFromView = true;
                await ((IDeactivate)model).DeactivateAsync(true, CancellationToken.None);
                deactivatingFromView = false;
            }

            private Task Deactivated(object sender, DeactivationEventArgs e)
            {
                if (!e.WasClosed)
                    return Task.FromResult(false);
                ((IDeactivate)model).Deactivated -= Deactivated;
                if (deactivatingFromView)
                    return Task.FromResult(true);
                deactivateFromViewModel = true;
                actuallyClosing = true;
                view.Close();
                actuallyClosing = false;
                deactivateFromViewModel = false;
                return Task.FromResult(true);
            }

            private async void Closing(object sender, CancelEventArgs e)
            {
                if (e.Cancel)
                    return;
                if (actuallyClosing)
                {
                    actuallyClosing = false;
                    return;
                }

                var canCloseTask = ((IGuardClose)model).CanCloseAsync(CancellationToken.None);
                if (canCloseTask.IsCompleted)
                {
                    e.Cancel = !canCloseTask.Result;
                    return;
                }

                // The guard answers later: hold the close and repeat it once allowed.
                var cachedDialogResult = view.DialogResult;
                e.Cancel = true;
                if (!await canCloseTask)
                    return;
                actuallyClosing = true;
                if (cachedDialogResult == null)
                    view.Close();
                else if (view.DialogResult != cachedDialogResult)
                    view.DialogResult = cachedDialogResult;
            }
        }
    }
}
