/*
 * Holds the outcome of a sync: how many rows succeeded and which typed rows failed. Replacing
 * either property raises change notifications through BindableBase.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Veldalin.Imports.Models;

namespace Imports.Services
{
    public class SyncResult<T> : BindableBase, ISyncResult
        where T : BaseImportModel
    {
        private IList<T> _errors;
        private int _successfulRowCount;

        public SyncResult()
        {
            Errors = new List<T>();
        }

        public SyncResult(int successfulRowCount, IList<T> errors)
        {
            SuccessfulRowCount = successfulRowCount;
            Errors = errors;
        }

        public IList<T> Errors
        {
            get => _errors;
            private set => SetProperty(ref _errors, value);
        }

        /// <summary>
        /// Non-generic view for ISyncResult callers. The getter builds a fresh list, so adding to
        /// it leaves Errors unchanged, and the setter throws if any element is not a T.
        /// </summary>
        IList<BaseImportModel> ISyncResult.Errors
        {
            get => Errors.Cast<BaseImportModel>().ToList();
            set => Errors = value.Cast<T>().ToList();
        }

        public int SuccessfulRowCount
        {
            get => _successfulRowCount;
            private set => SetProperty(ref _successfulRowCount, value);
        }
    }
}
