/*
 * Runs the schedule import end to end inside an AppContainer: rows are written to a CSV file, read
 * into a ScheduleImportsHolder and validated, then the valid records are uploaded to project 101.
 * _ReadAsync must come before _UploadAsync, because the upload takes both its records and the
 * holder's ScheduleFile from the validated holder. Between the two calls a test may remove a row's
 * first error message, which stands for approving an overwrite warning. The outcome is read back
 * through app.Client and app.Store: row counts, tasks keyed by name, parent links, resource ids
 * and the stored file. The cases cover adds, updates matched by name, service refusals that spread
 * to a task's subtree, and rows that share a name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.Properties;
using Imports.Services;
using Imports.Services.Uploaders;
using Imports.Services.Validators;
using Veldalin.Api.Models;
using Veldalin.Imports;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Xunit;
using static Imports.Tests.ImportRulesHelper;

namespace Imports.Tests
{
    /// <summary>
    /// The schedule import (job 34): the file read and copied, checked against the project's tasks
    /// and resources, then resources, tasks (parents first) and the source file uploaded.
    /// </summary>
    public class ScheduleImportTests
    {
        /// <summary>
        /// SelectTemplatePage: the holder ImportsHolderHelper builds from the file, validated.
        /// </summary>
        private static async Task<ScheduleImportsHolder> _ReadAsync(AppContainer app, ImportConstants.ImportAction action, params string[] rows)
        {
            // Each row string is written as Column=value pairs separated by semicolons; Csv turns
            // them into the file, whose header line later starts with "Task Name,Task Type,"
            // (checked in the first test).
            var file = AppContainer.WriteFile("plan.csv", Csv<ImportScheduleModel>(rows));
            var holder = (ScheduleImportsHolder)ImportsHolderHelper.CreateImportsHolder(ImportType.Schedule, file, true, action);
            // Validation writes its findings into each row's ErrorMessages, and
            // AppContainer.ValidRecords later picks the records to upload from these messages.
            await app.Resolve<ScheduleValidationService>().ValidateAsync(holder);
            return holder;
        }

        /// <summary>
        /// UploadPage: the valid rows, with the holder's file as NavigationParam.ScheduleTempFile.
        /// </summary>
        private static async Task<SyncResult<ImportScheduleModel>> _UploadAsync(AppContainer app, ScheduleImportsHolder holder)
        {
            // Progress runs from 0 to the number of valid rows, so rows that failed validation are
            // never counted in it.
            var records = AppContainer.ValidRecords<ImportScheduleModel>(holder);
            var upload = app.Resolve<ScheduleUploadService>().UploadProjectImportAsync(records, app.State.Project.Id, new ProgressPayload(0, records.Count), holder.ScheduleFile);
            // The upload must finish within 30 seconds or the test fails instead of hanging, so
            // reading Result on the next line never blocks.
            Assert.Same(upload, await Task.WhenAny(upload, Task.Delay(TimeSpan.FromSeconds(30))));
            return upload.Result;
        }

        private static async Task<IDictionary<string, ScheduleTask>> _TasksAsync(AppContainer app)
        {
            // ToDictionary throws on a repeated key and compares names case-sensitively, so tests
            // call this only when the project's task names are unique, and "build" and "Build"
            // would be separate keys.
            return (await app.Client.ScheduleTasks.ListAllProjectScheduleTasksAsync(app.State.Project.Id)).ToDictionary(task => task.Name);
        }

        /// <summary>
        /// Formats each message as its type name and column, for example "UploadErrorMessage
        /// finish", so the rows' outcomes can be compared as plain strings.
        /// </summary>
        private static string[] _Errors(ImportScheduleModel row) => row.ErrorMessages.Select(message => $"{message.GetType().Name} {message.Column}").ToArray();

        [Fact]
        public async Task ScheduleImport_CreatesResourcesAndTasksParentsFirstAndStoresTheFile()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);

            // Crane appears twice and is expected once, Studs has no Task Type, and Inspect is a
            // milestone with no finish whose parent "build" still matches Build despite the case.
            var holder = await _ReadAsync(app, ImportConstants.ImportAction.Add,
                "Task Name=Build;Task Type=Task;Start Datetime=03/04/2024 08:00;Finish Datetime=03/29/2024 17:00;Resources=Crane",
                "Task Name=Frame;Task Type=Task;Start Datetime=03/04/2024;Finish Datetime=03/08/2024;Parent Name=Build;Resources=Crane, Crew;Percent Complete=40;Critical Path?=yes",
                "Task Name=Studs;Start Datetime=03/05/2024;Finish Datetime=03/06/2024;Parent Name=Frame",
                "Task Name=Inspect;Task Type=Milestone;Start Datetime=03/29/2024 09:00;Parent Name=build");
            var result = await _UploadAsync(app, holder);

            // All four rows succeed and no row object is returned among the errors.
            Assert.Equal((4, 0), (result.SuccessfulRowCount, result.Errors.Count));
            var resources = (await app.Client.ScheduleResources.ListAllProjectScheduleResourcesAsync(101)).ToDictionary(resource => resource.Name, resource => resource.Id);
            // Two resources exist, not three, so the two references to Crane lead to a single
            // resource.
            Assert.Equal(new[] { "Crane", "Crew" }, resources.Keys.OrderBy(name => name));
            var tasks = await _TasksAsync(app);
            // Los Angeles: standard time before 10 March 2024, daylight time after.
            Assert.Equal((null, new DateTimeOffset(2024, 3, 4, 8, 0, 0, TimeSpan.FromHours(-8)), new DateTimeOffset(2024, 3, 29, 17, 0, 0, TimeSpan.FromHours(-7))),
                (tasks["Build"].ParentId, tasks["Build"].StartDatetime, tasks["Build"].FinishDatetime));
            // Percent Complete=40 becomes Percentage 40 and "yes" in Critical Path? becomes true.
            Assert.Equal((tasks["Build"].Id, 40L, true), (tasks["Frame"].ParentId.Value, tasks["Frame"].Percentage.Value, tasks["Frame"].CriticalPath.Value));
            Assert.Equal(resources.Values.OrderBy(id => id), tasks["Frame"].ResourceIds.OrderBy(id => id));
            Assert.Equal(tasks["Frame"].Id, tasks["Studs"].ParentId);
            // With no finish given, the milestone ends at 23:59 on its start day; 29 March falls
            // in daylight time, so the offset is -7 hours.
            Assert.Equal((tasks["Build"].Id, true, new DateTimeOffset(2024, 3, 29, 23, 59, 0, TimeSpan.FromHours(-7))),
                (tasks["Inspect"].ParentId.Value, tasks["Inspect"].Milestone.Value, tasks["Inspect"].FinishDatetime.Value));

            // Only one file is stored for the project; only the " - plan.csv" ending of its name
            // is checked, not the part before it.
            var stored = app.Store.GetFiles(101).Single();
            Assert.EndsWith(" - plan.csv", stored.Name);
            Assert.StartsWith("Task Name,Task Type,", System.Text.Encoding.UTF8.GetString(stored.Data));
            // The temporary copy named by the holder is gone once the upload has finished.
            Assert.False(File.Exists(holder.ScheduleFile.Value.TempFilePath));
        }

        [Fact]
        public async Task ScheduleUpdate_RowWithoutIdOverwritesTheTaskOfItsName_AddRowWithIdFailsWithItsChildren()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // An existing Build task is created first, so the update below has a task to match by
            // name.
            var build = (await app.Client.ScheduleTasks.SyncProjectScheduleTaskAsync(101, new[] { new ScheduleTaskSyncBody { Name = "Build" } })).ResponseObject.Tasks.Single();

            // Neither row has an Id: "build" finds Build without regard to case, and "BUILD" finds
            // the same task as parent.
            var update = await _ReadAsync(app, ImportConstants.ImportAction.Update,
                "Task Name=build;Start Datetime=03/04/2024;Percent Complete=60",
                "Task Name=Walls;Start Datetime=03/05/2024;Parent Name=BUILD");
            // ValidationsPage: the overwrite warning approved.
            update.Imports[0].ErrorMessages.RemoveAt(0);
            // The approval relies on the overwrite warning being the row's first message, at index
            // 0.
            var result = await _UploadAsync(app, update);

            Assert.Equal((2, 0), (result.SuccessfulRowCount, result.Errors.Count));
            var tasks = await _TasksAsync(app);
            Assert.Equal(new[] { "build", "Walls" }, tasks.Keys);
            // The task keeps its Id but takes the row's spelling "build", its percentage becomes
            // 60, and Walls is placed under it.
            Assert.Equal((build.Id, 60L, build.Id), (tasks["build"].Id, tasks["build"].Percentage.Value, tasks["Walls"].ParentId.Value));

            // In Add mode a row that names an existing Id is rejected, and the child that depends
            // on it fails with it.
            var add = await _ReadAsync(app, ImportConstants.ImportAction.Add,
                $"Task Name=Roof;Start Datetime=03/04/2024;Id={build.Id}",
                "Task Name=Tiles;Start Datetime=03/04/2024;Parent Name=Roof");

            Assert.Equal(new[] { "ScheduleIdPresentErrorMessage Id" }, _Errors(add.Imports[0]));
            Assert.Equal(new[] { "InvalidParentErrorMessage Parent Name" }, _Errors(add.Imports[1]));
            // Both rows carry errors, so nothing from this holder would be uploaded.
            Assert.Empty(AppContainer.ValidRecords<ImportScheduleModel>(add));
        }

        [Fact]
        public async Task ScheduleUpload_ATaskTheServiceRefusesFailsItsSubtree_TheOthersAndTheFileAreStored()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);

            // An update row whose task is gone, with its finish before its start: two refusals.
            var holder = await _ReadAsync(app, ImportConstants.ImportAction.Update,
                "Task Name=Demo;Start Datetime=03/08/2024;Finish Datetime=03/04/2024;Id=99",
                "Task Name=Haul;Start Datetime=03/05/2024;Parent Name=Demo",
                "Task Name=Sort;Start Datetime=03/06/2024;Parent Name=Haul",
                "Task Name=Fence;Start Datetime=03/04/2024");
            // Task 99 does not exist and the finish comes before the start, so the service refuses
            // Demo.
            var result = await _UploadAsync(app, holder);

            // Three rows fail: Demo, plus Haul and Sort, which sit below it, two levels down from
            // the refusal; only Fence is created.
            Assert.Equal((1, 3), (result.SuccessfulRowCount, result.Errors.Count));
            Assert.Equal(new[] { "Fence" }, (await _TasksAsync(app)).Keys);
            // A single refused row carries two upload messages, one for each field the service
            // names, in lower case.
            Assert.Equal(new[] { "UploadErrorMessage id", "UploadErrorMessage finish" }, _Errors(holder.Imports[0]));
            Assert.All(holder.Imports.Skip(1).Take(2), row => Assert.Equal(new[] { Resources.ErrorMessageParentScheduleTaskInvalid }, row.ErrorMessages.Select(message => message.Message)));
            // The source file is stored and the temporary copy removed even though some rows
            // failed.
            Assert.Single(app.Store.GetFiles(101));
            Assert.False(File.Exists(holder.ScheduleFile.Value.TempFilePath));
        }

        [Fact]
        public async Task ScheduleUpload_AResourceTheServiceRefusesFailsItsTaskAndSubtree()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            var holder = await _ReadAsync(app, ImportConstants.ImportAction.Add,
                "Task Name=Lift;Start Datetime=03/04/2024;Resources=Crane",
                "Task Name=Rig;Start Datetime=03/05/2024;Parent Name=Lift",
                "Task Name=Survey;Start Datetime=03/04/2024;Resources=Crew");
            // Someone else adds the crane between validation and upload.
            await app.Client.ScheduleResources.CreateScheduleResourceAsync(101, new ScheduleResourceBody { Name = "crane" });

            // Validation passed, but creating Crane now clashes with the lower-case "crane", so
            // the service compares resource names without regard to case.
            var result = await _UploadAsync(app, holder);

            Assert.Equal((1, 2), (result.SuccessfulRowCount, result.Errors.Count));
            // The resource refusal is reported on Lift's Resource column, with the service's own
            // text.
            Assert.Equal(new[] { "Resource:Name has already been taken" }, holder.Imports[0].ErrorMessages.Select(message => $"{message.Column}:{message.Message}"));
            Assert.Equal(new[] { Resources.ErrorMessageParentScheduleTaskInvalid }, holder.Imports[1].ErrorMessages.Select(message => message.Message));
            var survey = (await _TasksAsync(app)).Single().Value;
            var crew = (await app.Client.ScheduleResources.ListAllProjectScheduleResourcesAsync(101)).Single(resource => resource.Name == "Crew");
            // Survey is created with only Crew, which shows that one refused resource does not
            // stop unrelated rows.
            Assert.Equal(("Survey", crew.Id), (survey.Name, survey.ResourceIds.Single()));
        }

        [Fact]
        public async Task ScheduleUpload_TasksSharingANameAreEachMatchedToTheirOwnOutcome()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            await app.Client.ScheduleTasks.SyncProjectScheduleTaskAsync(101, new[] { new ScheduleTaskSyncBody { Name = "Fence" } });

            // An Inspect under each parent, the first refused; Fence twice, over the same task;
            // Gate twice, the second refused.
            var holder = await _ReadAsync(app, ImportConstants.ImportAction.Update,
                "Task Name=Build;Start Datetime=03/04/2024",
                "Task Name=Shed;Start Datetime=03/04/2024",
                "Task Name=Inspect;Start Datetime=03/08/2024;Finish Datetime=03/04/2024;Parent Name=Shed",
                "Task Name=Inspect;Start Datetime=03/05/2024;Parent Name=Build",
                "Task Name=Fence;Start Datetime=03/04/2024",
                "Task Name=Fence;Start Datetime=03/06/2024",
                "Task Name=Gate;Start Datetime=03/04/2024",
                "Task Name=Gate;Start Datetime=03/07/2024");
            // ValidationsPage: the overwrite warnings approved.
            holder.Imports[4].ErrorMessages.RemoveAt(0);
            holder.Imports[5].ErrorMessages.RemoveAt(0);
            // Build and Shed are created first, so each Inspect row can be matched to its own
            // parent.
            var result = await _UploadAsync(app, holder);

            Assert.Equal(6, result.SuccessfulRowCount);
            // Errors holds the row objects themselves, in row order, so a refusal is tied to the
            // third row and the eighth, not to every row of that name.
            Assert.Equal(new[] { holder.Imports[2], holder.Imports[7] }, result.Errors);
            // The refused Inspect fails on finish before start; the second Gate is refused on its
            // name.
            Assert.Equal(new[] { "UploadErrorMessage finish", "UploadErrorMessage name" }, result.Errors.SelectMany(_Errors));
        }

        [Fact]
        public async Task ScheduleUpload_ARefusedTaskLeavesAGrandchildUnderAnExistingTaskOfItsParentsName()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            var walls = (await app.Client.ScheduleTasks.SyncProjectScheduleTaskAsync(101, new[] { new ScheduleTaskSyncBody { Name = "Walls" } })).ResponseObject.Tasks.Single();

            var holder = await _ReadAsync(app, ImportConstants.ImportAction.Add,
                "Task Name=Site;Start Datetime=03/08/2024;Finish Datetime=03/04/2024",
                "Task Name=Walls;Start Datetime=03/05/2024;Parent Name=Site",
                "Task Name=Paint;Start Datetime=03/06/2024;Parent Name=Walls");
            // Site is refused and Walls fails as its child, but Paint's parent name still
            // resolves.
            var result = await _UploadAsync(app, holder);

            Assert.Equal((1, 2), (result.SuccessfulRowCount, result.Errors.Count));
            // Paint carries no message at all and is the one row counted as a success.
            Assert.Empty(holder.Imports[2].ErrorMessages);
            // With the new Walls never created, Paint is attached to the Walls task that already
            // existed.
            Assert.Equal(walls.Id, (await _TasksAsync(app))["Paint"].ParentId);
        }

        [Fact]
        public async Task ProjectConfiguration_TellsWhetherTheScheduleMayBeChanged()
        {
            var app = new AppContainer();
            var configuration = app.Resolve<IProjectConfigurationService>();

            // Project 102 does not allow schedule changes.
            await configuration.RefreshProjectConfigurationAsync(102);
            Assert.False(configuration.CanUpdateSchedule);
            // Refreshing replaces the earlier answer, so CanUpdateSchedule reflects the project
            // refreshed last.
            await configuration.RefreshProjectConfigurationAsync(101);
            Assert.True(configuration.CanUpdateSchedule);
        }
    }
}
