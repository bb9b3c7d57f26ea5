/*
 * Adapts a Unity container to the CommonServiceLocator base class. The base class's public
 * GetInstance and GetAllInstances calls come down to the two overrides, which pass straight to the
 * container given at construction.
 */
namespace BramebexHHGenerator
{
    using System;
    using System.Collections.Generic;
    using CommonServiceLocator;
    using Unity;

    /// <summary>
    /// The service locator over a Unity container.
    /// </summary>
    internal class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer container;

        public UnityServiceLocator(IUnityContainer container)
        {
            this.container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            // A null key makes Unity resolve the unnamed registration.
            return this.container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return this.container.ResolveAll(serviceType);
        }
    }
}
