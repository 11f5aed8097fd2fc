/*
 * Feature registry keyed by type that registers, checks and hands out objects, and also post-loads
 * named plugins for an application.
 */
namespace ModuleShared
{
    public interface IFeatureManager
    {
        bool GetFeatureIsAvailable<T>() where T : class;
        bool PostLoadPlugin(IApplicationWrapper app, string PluginName, bool LoadWebContent = true);
        void RegisterFeature<T>(T Obj) where T : class;
        T RequestFeature<T>() where T : class;
    }
}
