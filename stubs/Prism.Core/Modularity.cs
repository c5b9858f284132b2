// Stand-in for Prism.Core (Prism.Modularity): the module types the app registers; it has no modules.
namespace Prism.Modularity
{
    public interface IModuleCatalog
    {
    }

    public interface IModuleManager
    {
    }

    public interface IModuleInitializer
    {
    }

    public class ModuleCatalog : IModuleCatalog
    {
    }

    public class ModuleManager : IModuleManager
    {
        public ModuleManager(IModuleInitializer moduleInitializer, IModuleCatalog moduleCatalog)
        {
        }
    }

    public class ModuleInitializer : IModuleInitializer
    {
    }
}
