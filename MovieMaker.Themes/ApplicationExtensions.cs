using System;
using System.Collections.Generic;
using System.Windows;

namespace MovieMaker.DependencyInjection
{
    /// <summary>
    /// The services that the program registers at start.
    /// </summary>
    public static class ApplicationExtensions
    {
        private static readonly Dictionary<Type, object> m_services = new Dictionary<Type, object>();

        public static void AddService<T>(this Application application, T service)
        {
            m_services[typeof(T)] = service;
        }

        /// <summary>
        /// What was registered for T, or null.
        /// </summary>
        public static T GetService<T>(this Application application)
        {
            object service;
            return m_services.TryGetValue(typeof(T), out service) ? (T)service : default(T);
        }
    }
}
