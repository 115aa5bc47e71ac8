using System.Collections.Generic;
using System.Linq;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;

namespace Veldalin.Imports.Holders
{
    /// <summary>
    /// Holds the rows read from one file with the level and action they were read for, and runs
    /// the passes Validator calls in order. The filtered lists are read fresh from each row's
    /// ErrorMessages, so a warning approved later drops its row from ImportsWithWarnings.
    /// </summary>
    public abstract class ImportsHolder<T> : IImportsHolder where T : BaseImportModel
    {
        protected ImportsHolder(IList<T> imports, bool isProjectLevel = true, ImportConstants.ImportAction importAction = ImportConstants.ImportAction.Add, bool implicitAddEnabled = false)
        {
            Imports = imports;
            IsProjectLevel = isProjectLevel;
            ImportAction = importAction;
        }

        public IList<T> Imports { get; protected set; }

        public bool IsProjectLevel { get; }

        public ImportConstants.ImportAction ImportAction { get; }

        public IList<BaseImportModel> ImportsCollection => Imports.Cast<BaseImportModel>().ToList();

        /// <summary>
        /// Rows whose messages are all warnings.
        /// </summary>
        public IList<BaseImportModel> ImportsWithWarnings => ImportsCollection.Where(importModel => importModel.ErrorMessages.Any() && importModel.ErrorMessages.All(errorMessage => errorMessage.ErrorType == ErrorType.Warning)).ToList();

        /// <summary>
        /// Rows with at least one error, whatever warnings they also have.
        /// </summary>
        public IList<BaseImportModel> ImportsWithErrors => ImportsCollection.Where(importModel => importModel.ErrorMessages.Any(errorMessage => errorMessage.ErrorType == ErrorType.Error)).ToList();

        public abstract void ValidateRecordsInternally();

        public abstract void ValidateRecordsAgainstEachOther();

        public abstract void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary);

        /// <summary>
        /// Runs last, after the existing data is known; does nothing unless a holder overrides it.
        /// </summary>
        public virtual void FinalValidations() { }
    }
}
