using System;
using System.Collections.Generic;
using System.Linq;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;
using Veldalin.Imports.Utilities;

namespace Veldalin.Imports.Holders
{
    /// <summary>
    /// Schedule tasks form a tree through Parent Name. On Add a row must not carry an Id; on
    /// Update a row that names an existing task, by Id or else by name, overwrites it and carries
    /// its Id. A parent that exists gives its id, a parent only in the file is waited for through
    /// Children, and resources that exist give their ids so only new ones are created.
    /// </summary>
    public class ScheduleImportsHolder : ImportsHolder<ImportScheduleModel>
    {
        public ScheduleImportsHolder(IList<ImportScheduleModel> imports, ImportConstants.ImportAction importAction, ScheduleTempFile? tempFile) : base(imports, true, importAction)
        {
            ScheduleFile = tempFile;
        }

        /// <summary>
        /// The copy of the imported file that is stored in the project once tasks are uploaded.
        /// </summary>
        public ScheduleTempFile? ScheduleFile { get; }

        public override void ValidateRecordsInternally() { }

        public override void ValidateRecordsAgainstEachOther() { }

        public override void ValidateAgainstExisting(Dictionary<string, IList<object>> comparisonListsDictionary)
        {
            var listOfScheduleTasks = comparisonListsDictionary[ListOfExistingFieldKeys.SCHEDULE_TASKS].Cast<(long Id, string Name)>().ToList();
            var listOfScheduleResources = comparisonListsDictionary[ListOfExistingFieldKeys.SCHEDULE_RESOURCES].Cast<(long Id, string Name, string SourceUid)>().ToList();

            foreach (var importModel in Imports)
            {
                if (ImportAction == ImportConstants.ImportAction.Add)
                {
                    if (!string.IsNullOrWhiteSpace(importModel.Id))
                    {
                        importModel.ErrorMessages.Add(new ScheduleIdPresentErrorMessage(nameof(ImportScheduleModel.Id)));
                    }
                }
                else if (ImportAction == ImportConstants.ImportAction.Update)
                {
                    // A default tuple has a null Name, which means no match.
                    var existingTask = string.IsNullOrWhiteSpace(importModel.Id)
                        ? listOfScheduleTasks.FirstOrDefault(task => string.Equals(task.Name, importModel.TaskName, StringComparison.OrdinalIgnoreCase))
                        : listOfScheduleTasks.FirstOrDefault(task => task.Id.ToString() == importModel.Id);
                    if (existingTask.Name != null)
                    {
                        importModel.Id = existingTask.Id.ToString();
                        importModel.ErrorMessages.Add(new OverwriteScheduleTaskWarningMessage("Task Name", importModel.TaskName));
                    }
                }

                if (!importModel.IsRoot)
                {
                    var existingParent = listOfScheduleTasks.FirstOrDefault(task => string.Equals(task.Name, importModel.ParentName, StringComparison.OrdinalIgnoreCase));
                    if (existingParent.Name != null)
                    {
                        importModel.ParentId = existingParent.Id;
                    }
                    else if (!Imports.Any(parentModel => string.Equals(parentModel.TaskName, importModel.ParentName, StringComparison.OrdinalIgnoreCase)))
                    {
                        importModel.ErrorMessages.Add(new InvalidParentErrorMessage("Parent Name", Resources.ErrorMessageParentScheduleTaskInvalid));
                    }
                }

                // The ids are keyed by the name as written in the row, as the resource upload
                // looks them up.
                foreach (var resource in CharacterFixer.SplitField(importModel.Resources, ','))
                {
                    var existingResource = listOfScheduleResources.FirstOrDefault(item => string.Equals(item.Name, resource, StringComparison.OrdinalIgnoreCase));
                    if (existingResource.Name != null)
                    {
                        importModel.ResourceIds[resource] = existingResource.Id;
                    }
                }
            }
        }

        public override void FinalValidations()
        {
            foreach (var importModel in Imports)
            {
                importModel.Children = Imports.Where(childModel => !childModel.IsRoot && string.Equals(childModel.ParentName, importModel.TaskName, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            // A child waiting for a parent that has an error would never be sent, so it fails
            // too, and so does its own subtree.
            foreach (var importModel in Imports.Where(model => model.ErrorMessages.Any(errorMessage => errorMessage.ErrorType == ErrorType.Error)))
            {
                importModel.Children.ForEach(_MarkSelfAndChildrenErrored);
            }
        }

        private static void _MarkSelfAndChildrenErrored(ImportScheduleModel importModel)
        {
            // Children that have a ParentId do not wait for this parent, and a row already
            // marked has had its subtree marked.
            if (importModel.ParentId.HasValue || importModel.ErrorMessages.Any(errorMessage => errorMessage is InvalidParentErrorMessage))
            {
                return;
            }

            importModel.ErrorMessages.Add(new InvalidParentErrorMessage("Parent Name", Resources.ErrorMessageParentScheduleTaskInvalid));
            importModel.Children.ForEach(_MarkSelfAndChildrenErrored);
        }
    }
}
