// Stand-in for Caliburn.Micro's WPF platform part (BootstrapperBase, AssemblySource): not served by any
// registry; the served Caliburn.Micro.Core package supplies IoC, Screen, Conductor, EventAggregator etc.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    /// <summary>The assemblies searched for views and composed parts (filled from SelectAssemblies).</summary>
    public static class AssemblySource
    {
        public static readonly IObservableCollection<Assembly> Instance = new BindableCollection<Assembly>();
    }

    /// <summary>Starts the framework: platform provider, assemblies, the container hook-up and the first window.</summary>
    public abstract class BootstrapperBase
    {
        private readonly bool useApplication;
        private bool isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            this.useApplication = useApplication;
        }

        /// <summary>The running WPF application (when the bootstrapper was made with useApplication).</summary>
        protected Application Application { get; set; }

        public void Initialize()
        {
            if (isInitialized)
                return;
            isInitialized = true;

            PlatformProvider.Current = new XamlPlatformProvider();
            AssemblySource.Instance.Clear();
            AssemblySource.Instance.AddRange(SelectAssemblies());

            if (useApplication && (Application = Application.Current) != null)
                Application.Startup += OnStartup;

            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
        }

        protected virtual void Configure() { }

        protected virtual IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { GetType().Assembly };
        }

        protected virtual object GetInstance(Type service, string key)
        {
            return Activator.CreateInstance(service);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type service)
        {
            return new[] { Activator.CreateInstance(service) };
        }

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        /// <summary>Resolves the view model from the container and shows its view as a window.</summary>
        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            IoC.Get<IWindowManager>().ShowWindow(IoC.GetInstance(typeof(TViewModel), null), null, settings);
        }
    }

    internal static class TaskRunner
    {
        /// <summary>Lets a started task run on; a failure is rethrown on the caller's dispatcher.</summary>
        internal static async void Forget(this Task task)
        {
            await task;
        }
    }
}
