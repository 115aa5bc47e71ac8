/*
 * Sets up the shared subcontract import configuration for ImportPrimeContractModel rows; its
 * constructor only hands the container to the base class.
 */
using Imports.Models.Settings;
using Imports.Utilities;
using Imports.Views;
using Veldalin.Api;
using Veldalin.Imports.Models;
using Prism.Ioc;

namespace Imports.ViewModels.ImportSubcontractsGenericConfigs
{
    public partial class PrimeContractsConfig : BaseSubcontractsImportConfig<ImportPrimeContractModel>
    {
        public PrimeContractsConfig(IContainerProvider container)
            : base(container) { }
    }
}
