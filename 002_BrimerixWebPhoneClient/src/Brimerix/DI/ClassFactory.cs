/*
 * Adapts a Castle Windsor container to the IClassFactory interface so callers can resolve
 * components without depending on Windsor directly, optionally by registration key and with named
 * arguments. Every method forwards to the container unchanged.
 */
using System.Collections.Generic;
using Castle.MicroKernel;
using Castle.Windsor;
using Brimerix.Factory;
using Brimerix.UiCommon;

namespace Brimerix.DI
{
    class ClassFactory : IClassFactory
    {
        private readonly IWindsorContainer _container;

        public ClassFactory(IWindsorContainer container)
        {
            Logger.LogFunction();
            _container = container;
        }

        /// <summary>
        /// Named arguments are matched by name to the component's constructor parameters or
        /// properties, and the key selects one registration among several for T.
        /// </summary>
        public T Resolve<T>(string key, IEnumerable<KeyValuePair<string, object>> arguments)
        {
            return _container.Resolve<T>(key, Arguments.FromNamed(arguments));
        }

        public T Resolve<T>(IEnumerable<KeyValuePair<string, object>> arguments)
        {
            return _container.Resolve<T>(Arguments.FromNamed(arguments));
        }

        public T Resolve<T>(string key)
        {
            return _container.Resolve<T>(key);
        }
        public T Resolve<T>()
        {
            return _container.Resolve<T>();
        }

        public T[] ResolveAll<T>()
        {
            return _container.ResolveAll<T>();
        }

        /// <summary>
        /// Hand back instances obtained from Resolve here so Windsor can release components it is
        /// still tracking.
        /// </summary>
        public void Release(object instance)
        {
            _container.Release(instance);
        }

    }
}
