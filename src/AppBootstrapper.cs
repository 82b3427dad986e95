/*
 * Starts the WPF application through Caliburn.Micro, using a MEF composition container as its
 * service locator. Configure builds the container from the assemblies that SelectAssemblies
 * returns and registers shared singletons. GetInstance, GetAllInstances and BuildUp then resolve
 * from that container for the framework. On startup the cultures are set before the root
 * MainViewModel window is shown.
 */
using Caliburn.Micro;
using HOPE5000.Data;
using HOPE5000.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Threading;
using UICoreFramework.Util;

namespace HOPE5000
{
    public class AppBootstrapper : BootstrapperBase
    {
        CompositionContainer container;

        /// <summary>
        /// Passing true has the base class attach to the running Application's events, so OnStartup
        /// fires with the application's own startup.
        /// </summary>
        public AppBootstrapper() : base(true)
        {
            Initialize();
        }

     
        protected override void Configure()
        {
            // AssemblySource.Instance holds what SelectAssemblies returned, so only exports in the
            // executing assembly are discovered.
            var catalog = new AggregateCatalog(AssemblySource.Instance.Select(x => new AssemblyCatalog(x)).OfType<ComposablePartCatalog>());

            container = new CompositionContainer(catalog);

            var batch = new CompositionBatch();

            AttributedModelServices.AddExportedValue<IWindowManager>(batch, new WindowManager());
            AttributedModelServices.AddExportedValue<IEventAggregator>(batch, new EventAggregator());
			AttributedModelServices.AddExportedValue<IDataService>(batch, new DataService());
            // The container and its catalog export themselves, so composed parts can import them.
            AttributedModelServices.AddExportedValue<CompositionContainer>(batch, container);
            AttributedModelServices.AddExportedValue<AggregateCatalog>(batch, catalog);

            container.Compose(batch);
        }

        protected override object GetInstance(Type service, string key)
        {
            // An explicit key takes precedence over the type-derived contract name. When several
            // exports match, only the first is returned.
            string contract = string.IsNullOrEmpty(key) ? AttributedModelServices.GetContractName(service) : key;
            var exports = container.GetExportedValues<object>(contract);

            if (exports.Any())
                return exports.First();

            throw new Exception(string.Format("Could not locate any instances of contract {0}.", contract));
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return container.GetExportedValues<object>(AttributedModelServices.GetContractName(service));
        }

        protected override void BuildUp(object instance)
        {
            // Fills the imports of an object created outside the container, without adding it to
            // the container.
            AttributedModelServices.SatisfyImportsOnce(container, instance);
        }

        protected override IEnumerable<Assembly> SelectAssemblies()
        {
            return new[] { Assembly.GetExecutingAssembly() };
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Runs before the root view is built, so that view already picks up the language
            // settings.
            InitialiseCultures();

            DisplayRootViewFor<MainViewModel>();
        }

        static void InitialiseCultures()
        {
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = Thread.CurrentThread.CurrentUICulture;

            // Number and date formatting in bindings follows CurrentCulture, while localized text
            // follows CurrentUICulture.
            FrameworkElement.LanguageProperty.OverrideMetadata(
                typeof(FrameworkElement),
                new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name)));
        }
    }
}
