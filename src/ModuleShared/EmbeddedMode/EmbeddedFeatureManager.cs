/*
 * Feature registry that finds an object by type, first in a local dictionary and then in an
 * optional Unity container. Local registrations take precedence over the container. Without a
 * container, a type that isn't registered locally reports unavailable and resolves to null.
 */
using System;
using System.Collections.Generic;
using Unity;

namespace ModuleShared
{
    public class EmbeddedFeatureManager : IFeatureManager
    {
        private readonly IUnityContainer sourceContainer;

        /// <summary>
        /// Keyed by the generic argument, not the object's runtime type, so an object registered as
        /// an interface must be requested as that interface.
        /// </summary>
        public Dictionary<Type, object> ObjectStore = new Dictionary<Type, object>();

        public EmbeddedFeatureManager(IUnityContainer sourceContainer = null)
        {
            this.sourceContainer = sourceContainer;
        }

        public bool GetFeatureIsAvailable<T>() where T : class
        {
            if (!ObjectStore.ContainsKey(typeof(T)))
                return sourceContainer?.IsRegistered<T>() ?? false;

            return true;
        }

        public bool PostLoadPlugin(IApplicationWrapper app, string PluginName, bool LoadWebContent = true)
        {
            return false;
        }

        public void RegisterFeature<T>(T Obj) where T : class
        {
            ObjectStore.AddIfNotSet(typeof(T), Obj);
        }

        public T RequestFeature<T>() where T : class
        {
            if (!ObjectStore.ContainsKey(typeof(T)))
            {
                // Checks registration first, so an unregistered type returns null instead of
                // asking the container to resolve it.
                if (!(sourceContainer?.IsRegistered<T>() ?? false))
                    return default;

                return sourceContainer?.Resolve<T>();
            }

            return (T)ObjectStore[typeof(T)];
        }
    }
}
