using Prism.Ioc;

namespace Imports.ViewModels.ImportSubcontractsGenericConfigs
{
    /// <summary>
    /// The import configuration of a subcontracts grid whose rows are <typeparamref name="T"/>.
    /// </summary>
    public abstract class BaseSubcontractsImportConfig<T>
    {
        protected BaseSubcontractsImportConfig(IContainerProvider container)
        {
        }
    }
}
