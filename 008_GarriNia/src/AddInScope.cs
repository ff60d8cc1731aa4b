/*
 * Builds one dependency-injection container the first time Container is read, and returns that
 * same provider to every later caller until Dispose clears it. CreateContainer registers the data
 * services and the per-document state as scoped and each window as transient. Callers resolve
 * straight from this root provider, so each scoped registration acts as one shared instance for
 * the provider's lifetime. Every window request gets a new window.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using GarriNia.UI.View;
using GarriNia.UI.ViewModel;

namespace GarriNia
{
    public static class AddInScope
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// Holds the built provider. It is null before the first read and again after Dispose, so
        /// the next read of Container builds a fresh provider.
        /// </summary>
        public static IServiceProvider _container;

        /// <summary>
        /// Loest ab dem ersten Zugriff den kompletten Container auf!
        /// Thread-Safe mit double-checked locking
        /// </summary>
        public static IServiceProvider Container
        {
            get
            {
                if (_container == null)
                {
                    lock (_lock)
                    {
                        // The check is repeated inside the lock. A thread that waited while
                        // another thread built the provider then reuses it instead of building a
                        // second one.
                        if (_container == null)
                        {
                            _container = CreateContainer();
                        }
                    }
                }
                return _container;
            }
        }

        private static ServiceProvider CreateContainer()
        {
            var services = new ServiceCollection();

            // -> Datenklassen
            services.AddScoped<CompanyDataService>();
            services.AddScoped<InvoiceDataService>();
            services.AddScoped<LineItemsDataService>();
            services.AddScoped<AdvancedPaymentDataService>();
            services.AddScoped<AdditionalChargesDataService>();
            services.AddScoped<DocumentSessionState>();
            services.AddScoped<MiscDataService>();

            // -> Fenster

            // Fenster FirmendatenBearbeiten
            services.AddScoped<WindowCompanyDataViewModel>();
            // Transient, so each resolve returns a new window object even though the view model
            // registered above is scoped.
            services.AddTransient<WindowCompanyData>();

            // Fenster Vorauszahlungen
            services.AddScoped<WindowAdvancedPaymentViewModel>();
            services.AddTransient<WindowAdvancedPayment>();

            // Fenster Zus.Kosten/Rabatte
            services.AddScoped<WindowAdditionalChargesViewModel>();
            services.AddTransient<WindowAdditionalCharges>();

            // Fenster Sonstige Daten
            services.AddScoped<WindowMiscDataViewModel>();
            services.AddTransient<WindowMiscData>();

            return services.BuildServiceProvider();
        }

        /// <summary>
        /// Dispose des Containers (sollte am Plugin-Ende aufgerufen werden)
        /// </summary>
        public static void Dispose()
        {
            // Uses the same lock as creation, so a concurrent Container read cannot build a
            // provider while the old one is being disposed.
            lock (_lock)
            {
                (_container as IDisposable)?.Dispose();
                _container = null;
            }
        }
    }
}
