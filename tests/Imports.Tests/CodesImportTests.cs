/*
 * Drives cost-code and segment-item imports end to end through the view-model steps the app uses.
 * Rows are written to a file, read into an imports holder and validated through
 * SelectTemplatePage's private _ValidateAsync. Warnings are then cleared as approval, and
 * UploadPage's private _UploadImport sends the valid rows. What was stored is read back through
 * the container's API client and flattened by _Tree into sorted child<parent lines, so both
 * hierarchy and content can be compared as plain strings. Each test starts from a fresh
 * AppContainer and selects a company, and often a project, before it reads segments or lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Imports.Helpers;
using Imports.Models;
using Imports.Properties;
using Imports.Services;
using Imports.Services.Uploaders;
using Imports.ViewModels;
using Prism.Regions;
using Unity;
using Veldalin.Api.Models;
using Veldalin.Api.Models.Segments;
using Veldalin.Imports;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Utilities.Extensions;
using Xunit;
using static Imports.Tests.ImportRulesHelper;

namespace Imports.Tests
{
    /// <summary>
    /// Cost codes and custom segments (jobs 16, 26-29): the segment picked, the file read by
    /// ImportsHolderHelper, validated by the service SelectTemplatePage picks, warnings approved as
    /// ValidationsPage does, and uploaded by the uploader UploadPage picks, into the stand-in.
    /// </summary>
    public class CodesImportTests
    {
        /// <summary>
        /// Always answers that internet access is available.
        /// </summary>
        private sealed class Online : IConnectionService
        {
            public Task<bool> HasInternetAccessAsync() => Task.FromResult(true);
        }

        /// <summary>
        /// Builds the navigation context that the pages read, with the parameter stored under the
        /// key NavigationParam and the page name given as a relative URI.
        /// </summary>
        private static NavigationContext _To(string page, NavigationParameter param) =>
            new NavigationContext(new Uri(page, UriKind.Relative), new NavigationParameters { { "NavigationParam", param } });

        /// <summary>
        /// Calls a non-public instance method by name through reflection. If the name does not
        /// exist, GetMethod returns null and the Invoke call throws NullReferenceException; an
        /// exception the method raises before returning its task arrives wrapped in
        /// TargetInvocationException.
        /// </summary>
        private static object _Call(object page, string method, params object[] args) =>
            page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, args);

        /// <summary>
        /// Looks up a segment's id by name at company or project level; Single throws if the name
        /// is missing or appears more than once.
        /// </summary>
        private static async Task<long> _SegmentIdAsync(AppContainer app, bool isProjectLevel, string name) =>
            (await app.Resolve<ISegmentsHelper>().GetSegmentsAsync(isProjectLevel)).Single(segment => segment.Name == name).Id;

        /// <summary>
        /// SelectTemplatePage: the file read into its holder, the list chosen in the selector, and
        /// the holder validated.
        /// </summary>
        private static async Task<NavigationParameter> _ValidateAsync<T>(AppContainer app, ImportType type, bool isProjectLevel, long segmentId, long? listId, params string[] rows) where T : BaseImportModel
        {
            // Registered before the page is resolved, so anything the container builds afterwards
            // that asks for IConnectionService gets this online one.
            app.Container.RegisterInstance<IConnectionService>(new Online());
            // Cost-code callers pass segment id 0; segment-item callers pass the id found by
            // _SegmentIdAsync.
            var param = new NavigationParameter(isProjectLevel, type, ImportConstants.ImportAction.Add) { SelectedSegmentId = segmentId };
            var page = app.Resolve<SelectTemplatePageViewModel>();
            // The page receives the parameter before the holder exists; the holder is attached to
            // that same parameter object on the next line, and that object is what this method
            // returns.
            page.OnNavigatedTo(_To("SelectTemplatePage", param));
            // The Header=value rows go through Csv<T> and are written as codes.csv before the
            // holder reads them.
            param.ImportsHolder = ImportsHolderHelper.CreateImportsHolder(type, AppContainer.WriteFile("codes.csv", Csv<T>(rows)), isProjectLevel, param.ImportAction);
            if (listId.HasValue)
            {
                // Single throws if listId is not among the company's lists; a null listId leaves
                // the selector unset, as the project cost-code and segment-item callers do.
                page.SelectedCostCodeList = (await app.Client.CostCodes.ListCostCodeListsAsync(app.State.Company.Id)).ResponseObject.Single(list => list.Id == listId);
            }

            // The private method returns a Task, which is awaited so the validation messages are
            // on the rows before the parameter is returned.
            await (Task)_Call(page, "_ValidateAsync", type, param.ImportsHolder);
            return param;
        }

        /// <summary>
        /// ValidationsPage's approval of every warning, then UploadPage's upload of the valid rows.
        /// </summary>
        private static async Task<ISyncResult> _UploadAsync<T>(AppContainer app, NavigationParameter param) where T : BaseImportModel
        {
            // Removing every warning stands in for approving each one; other message types stay on
            // the rows.
            foreach (var row in param.ImportsHolder.ImportsCollection)
            {
                row.ErrorMessages.RemoveWhere(message => message.ErrorType == ErrorType.Warning);
            }

            var page = app.Resolve<UploadPageViewModel>();
            page.OnNavigatedTo(_To("UploadPage", param));
            // Progress is sized to the number of valid rows before the upload starts.
            var rows = AppContainer.ValidRecords<T>(param.ImportsHolder);
            page.Progress = new ProgressPayload(0, rows.Count);
            // The segment id, import type and level all come from the parameter that validation
            // filled in.
            var upload = (Task<ISyncResult>)_Call(page, "_UploadImport", param.SelectedSegmentId, param.ImportType, param.IsProjectLevel, rows);
            // Racing the upload against a ten-second delay makes a hung upload fail this assertion
            // instead of blocking the test run.
            Assert.Same(upload, await Task.WhenAny(upload, Task.Delay(10000)));
            return await upload;
        }

        /// <summary>
        /// Awaits a service upload under the same ten-second limit and returns its successful row
        /// count and error count; awaiting the finished task a second time only reads its result
        /// again.
        /// </summary>
        private static async Task<(int, int)> _EndedAsync<T>(Task<SyncResult<T>> upload) where T : BaseImportModel
        {
            Assert.Same(upload, await Task.WhenAny(upload, Task.Delay(10000)));
            return ((await upload).SuccessfulRowCount, (await upload).Errors.Count);
        }

        /// <summary>
        /// Renders each item as its path, a &lt;, and its parent's path (nothing for a root),
        /// sorted ordinally: 01-100-A under 01-100 gives 01-100-A&lt;01-100, and root 01 gives
        /// 01&lt;. Because '-' sorts before '&lt;', 01-100&lt;01 comes before 01&lt;, and upper
        /// case sorts before lower case. Single throws unless each parent id matches exactly one
        /// item in the same listing.
        /// </summary>
        private static string[] _Tree<T>(IList<T> items, Func<T, long?> id, Func<T, long?> parentId, Func<T, string> path) =>
            items.Select(item => path(item) + "<" + (parentId(item) == null ? "" : path(items.Single(parent => id(parent) == parentId(item))))).OrderBy(line => line, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// Cost codes are shown by FullCode, so each line reads child&lt;parent.
        /// </summary>
        private static string[] _Codes(IList<CostCode> codes) => _Tree(codes, code => code.Id, code => code.ParentId, code => code.FullCode);

        /// <summary>
        /// Segment items are shown as PathCode=Name, so the comparison also checks the saved
        /// description.
        /// </summary>
        private static string[] _Items(IList<SegmentItem> items) => _Tree(items, item => item.Id, item => item.ParentId, item => item.PathCode + "=" + item.Name);

        /// <summary>
        /// Header prefixes that are joined into one row string: _T1 + "01" + _D + "General" reads
        /// Cost Code Tier 1=01;Description=General.
        /// </summary>
        private const string _T1 = "Cost Code Tier 1=", _T2 = ";Cost Code Tier 2=", _T3 = ";Cost Code Tier 3=", _D = ";Description=";

        [Fact]
        public async Task CompanyCostCodes_GoIntoTheListChosenInTheSelectorParentsFirst()
        {
            var app = new AppContainer();
            // Selects the company only, with no project.
            await app.SelectAsync(10);

            // The rows come child first (01-100-A before its parents), and list 902 is picked in
            // the selector.
            var param = await _ValidateAsync<ImportCostCodeModel>(app, ImportType.CostCodes, false, 0, 902,
                _T1 + "01" + _T2 + "100" + _T3 + "A" + _D + "Fence", _T1 + "01" + _D + "General", _T1 + "01" + _T2 + "100" + _D + "Site");
            var result = await _UploadAsync<ImportCostCodeModel>(app, param);

            Assert.Equal((3, 0), (result.SuccessfulRowCount, result.Errors.Count));
            // All three codes land in list 902, each linked to its parent, so parents were created
            // ahead of children whatever the file order; list 901 gets none.
            Assert.Equal(new[] { "01-100-A<01-100", "01-100<01", "01<" }, _Codes(await app.Client.CostCodes.ListAllCompanyCostCodesAsync(10, 902)));
            Assert.Empty(await app.Client.CostCodes.ListAllCompanyCostCodesAsync(10, 901));
        }

        [Fact]
        public async Task ProjectCostCodes_OverwriteAnExistingCodeAfterItsWarning_ARefusedParentFailsWithItsSubtree()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            // Seeds 02 and a lower-case a, so the file's 02 meets an exact match and its A meets a
            // match only in another case.
            await app.Client.CostCodes.SyncProjectCostCodesAsync(101, new ProjectCostCodeSyncBody { Updates = new[] { new ProjectCostCodeSyncBodyUpdate { Code = "02", Name = "Old" }, new ProjectCostCodeSyncBodyUpdate { Code = "a", Name = "Old" } } });
            // The seeded 02's id is kept to check later that the code is updated in place.
            var existing = (await app.Client.CostCodes.ListAllProjectCostCodesAsync(101)).Single(code => code.Code == "02");

            var param = await _ValidateAsync<ImportCostCodeModel>(app, ImportType.CostCodes, true, 0, null,
                _T1 + "02" + _D + "Sitework", _T1 + "02" + _T2 + "1" + _D + "Grading", _T1 + "A" + _D + "Doors", _T1 + "A" + _T2 + "1" + _D + "Frames", _T1 + "A" + _T2 + "1" + _T3 + "x" + _D + "Steel",
                _T1 + "02" + _T2 + "A" + _D + "Drains", _T1 + "A" + _T2 + "2");
            // The exact match 02 carries the overwrite warning as its only message.
            Assert.IsType<OverwriteCostCodeWarningMessage>(param.ImportsHolder.ImportsCollection[0].ErrorMessages.Single());
            var result = await _UploadAsync<ImportCostCodeModel>(app, param);

            // 02, 02-1 and 02-A succeed; the last row, A-2, has no description and counts in
            // neither total.
            Assert.Equal(3, result.SuccessfulRowCount);
            // A is refused because a already exists, and its child A-1 and grandchild A-1-x fail
            // with the invalid-parent message, which has an empty field name before the colon.
            Assert.Equal(new[] { "A", "A-1", "A-1-x" }, result.Errors.Cast<ImportCostCodeModel>().Select(row => row.FullCode).OrderBy(code => code));
            Assert.Equal(new[] { "code: has already been taken", ": " + Resources.ErrorMessageParentCostCodeInvalid, ": " + Resources.ErrorMessageParentCostCodeInvalid },
                result.Errors.OrderBy(row => ((ImportCostCodeModel)row).FullCode).Select(row => row.UploadErrorsString));
            var codes = await app.Client.CostCodes.ListAllProjectCostCodesAsync(101);
            // A-1 and A-1-x are absent, and a keeps its lower-case code.
            Assert.Equal(new[] { "02-1<02", "02-A<02", "02<", "a<" }, _Codes(codes));
            // The id matches the seeded one, so 02 was updated rather than deleted and recreated.
            Assert.Equal(existing.Id, codes.Single(code => code.Code == "02").Id);
        }

        [Fact]
        public async Task CompanyCostCodes_ARowRepeatedInALaterBatchFailsAloneAndLeavesTheEarlierBatchesUploaded()
        {
            var app = new AppContainer();
            await app.SelectAsync(10);

            // The third row repeats the second exactly.
            var param = await _ValidateAsync<ImportCostCodeModel>(app, ImportType.CostCodes, false, 0, 902, _T1 + "01" + _D + "General", _T1 + "01" + _T2 + "100" + _D + "Site", _T1 + "01" + _T2 + "100" + _D + "Site");
            var result = await _UploadAsync<ImportCostCodeModel>(app, param);

            // Two rows land and only the repeat fails; the failed row is the holder's own object
            // at index 2.
            Assert.Equal((2, 1), (result.SuccessfulRowCount, result.Errors.Count));
            Assert.Same(param.ImportsHolder.ImportsCollection[2], result.Errors.Single());
            // Both earlier codes remain, so a later failure does not undo what was already
            // uploaded.
            Assert.Equal(new[] { "01-100<01", "01<" }, _Codes(await app.Client.CostCodes.ListAllCompanyCostCodesAsync(10, 902)));
        }

        [Fact]
        public async Task CostCodesAndTieredSegmentItems_UploadedWithoutAProgressPayload_End()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            var segmentId = await _SegmentIdAsync(app, true, "Phase");

            // Three separate validations on one container: project codes, project tiered items,
            // and company tiered items in the same segment.
            var codes = await _ValidateAsync<ImportCostCodeModel>(app, ImportType.CostCodes, true, 0, null, _T1 + "01" + _D + "General", _T1 + "01" + _T2 + "1" + _D + "Site");
            var items = await _ValidateAsync<ImportSegmentItemTieredModel>(app, ImportType.CustomSegmentsTiered, true, segmentId, null, "Level 1=P1;Description=One", "Level 1=P1;Level 2=A;Description=Alpha");
            var companyItems = await _ValidateAsync<ImportSegmentItemTieredModel>(app, ImportType.CustomSegmentsTiered, false, segmentId, null, "Level 1=P2;Description=Two");
            var tiered = app.Resolve<CustomSegmentsTieredUploadService>();

            // The upload services are called directly with no ProgressPayload argument, and each
            // call must still finish within the limit.
            Assert.Equal((2, 0), await _EndedAsync(app.Resolve<CostCodeUploadService>().UploadProjectImportAsync(AppContainer.ValidRecords<ImportCostCodeModel>(codes.ImportsHolder), 10, app.State.Project)));
            Assert.Equal((2, 0), await _EndedAsync(tiered.UploadProjectImportAsync(segmentId, AppContainer.ValidRecords<ImportSegmentItemTieredModel>(items.ImportsHolder), 101)));
            // The company upload takes company id 10 where the project upload took project id 101.
            Assert.Equal((1, 0), await _EndedAsync(tiered.UploadCompanyImportAsync(segmentId, AppContainer.ValidRecords<ImportSegmentItemTieredModel>(companyItems.ImportsHolder), 10)));
        }

        [Fact]
        public async Task ErpIntegratedCompany_IsRefusedCostCodes()
        {
            var app = new AppContainer();
            await app.SelectAsync(20);
            // SelectTemplatePage refuses the file when this view says so (then a MessageBox); the
            // service refuses an upload all the same.
            Assert.True((await app.Client.CostCodes.GetCompanyErpViewAsync(20)).ResponseObject is { ErpIntegrated: true });

            var param = await _ValidateAsync<ImportCostCodeModel>(app, ImportType.CostCodes, false, 0, 911, _T1 + "01" + _D + "General", _T1 + "01" + _T2 + "1" + _D + "Site");
            var result = await _UploadAsync<ImportCostCodeModel>(app, param);

            // Both rows come back as errors, none succeed, and list 911 stays empty.
            Assert.Equal((0, 2), (result.SuccessfulRowCount, result.Errors.Count));
            Assert.Empty(await app.Client.CostCodes.ListAllCompanyCostCodesAsync(20, 911));
        }

        [Fact]
        public async Task Segments_OfTheCompanyOrProjectAreListedWithoutLineItemTypesOrThoseLeftOutOfTheProject()
        {
            var app = new AppContainer();
            // Project 102 is selected, so the project-level list is that project's.
            await app.SelectAsync(10, 102);
            var segments = app.Resolve<ISegmentsHelper>();

            // The company level includes Phase; project 102 leaves it out, whereas project 101 in
            // the other tests has it.
            Assert.Equal(new[] { "Cost Code", "Area", "Phase" }, (await segments.GetSegmentsAsync(false)).Select(segment => segment.Name));
            Assert.Equal(new[] { "Cost Code", "Area" }, (await segments.GetSegmentsAsync(true)).Select(segment => segment.Name));
        }

        [Fact]
        public async Task FlatSegmentItems_AreCreated_ARefusedOneIsReportedAndOnlyItIsLeftToRetry()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            var segmentId = await _SegmentIdAsync(app, true, "Area");
            // Seeds a lower-case w in Area, so the file's W clashes with it only by case.
            await app.Client.SegmentItems.CreateProjectSegmentItemAsync(101, segmentId, new SegmentItemBody { Code = "w", Name = "Old west" });

            var param = await _ValidateAsync<ImportSegmentItemFlatModel>(app, ImportType.CustomSegmentsFlat, true, segmentId, null, "Code=N;Description=North", "Code=W;Description=West", "Code=S;Description=South");
            var result = await _UploadAsync<ImportSegmentItemFlatModel>(app, param);

            // N and S succeed and W is refused.
            Assert.Equal(2, result.SuccessfulRowCount);
            Assert.Equal("W", ((ImportSegmentItemFlatModel)result.Errors.Single()).Code);
            // IsSuccessfulResponse is set on each holder row; only W stays false, and that flag is
            // what the retry in DirectoryImportTests filters on.
            Assert.Equal(new[] { true, false, true }, param.ImportsHolder.ImportsCollection.Select(row => row.IsSuccessfulResponse));
            // The seeded w keeps its old name, and nothing reaches the company level.
            Assert.Equal(new[] { "N=North<", "S=South<", "w=Old west<" }, _Items(await app.Client.SegmentItems.ListAllProjectSegmentsItemsAsync(101, segmentId)));
            Assert.Empty(await app.Client.SegmentItems.ListAllCompanySegmentsItemsAsync(10, segmentId));
            // TrackedAsync checks that the upload recorded this event name.
            Assert.True(await app.TrackedAsync("ux.imports.custom_segment_flat.project.uploaded"));
        }

        [Fact]
        public async Task TieredSegmentItems_AreCreatedParentsFirst()
        {
            var app = new AppContainer();
            await app.SelectAsync(10);
            var segmentId = await _SegmentIdAsync(app, false, "Phase");

            // The rows are mixed, deepest first: P1-A-X comes before P1 and P1-A.
            var param = await _ValidateAsync<ImportSegmentItemTieredModel>(app, ImportType.CustomSegmentsTiered, false, segmentId, null,
                "Level 1=P1;Level 2=A;Level 3=X;Description=Ex", "Level 1=P1;Description=One", "Level 1=P1;Level 2=A;Description=Alpha", "Level 1=P2;Description=Two");
            var result = await _UploadAsync<ImportSegmentItemTieredModel>(app, param);

            Assert.Equal((4, 0), (result.SuccessfulRowCount, result.Errors.Count));
            // Every line links to its parent, for example P1-A-X=Ex<P1-A=Alpha, so parents were
            // created before children.
            Assert.Equal(new[] { "P1-A-X=Ex<P1-A=Alpha", "P1-A=Alpha<P1=One", "P1=One<", "P2=Two<" }, _Items(await app.Client.SegmentItems.ListAllCompanySegmentsItemsAsync(10, segmentId)));
        }

        [Fact]
        public async Task TieredSegmentItems_AnExistingItemIsUpdatedNotDuplicated()
        {
            var app = new AppContainer();
            await app.SelectAsync(10, 101);
            var segmentId = await _SegmentIdAsync(app, true, "Phase");
            // Keeps the id of the exact-match P1 to check later that it is updated, not
            // duplicated.
            var existing = (await app.Client.SegmentItems.CreateProjectSegmentItemAsync(101, segmentId, new SegmentItemBody { Code = "P1", Name = "Old" })).ResponseObject.Id;

            var param = await _ValidateAsync<ImportSegmentItemTieredModel>(app, ImportType.CustomSegmentsTiered, true, segmentId, null, "Level 1=P1;Description=One", "Level 1=P1;Level 2=A;Description=Alpha");
            // The exact match raises the overwrite warning on the first row, which _UploadAsync
            // then clears as approval.
            Assert.IsType<OverwriteCustomSegmentWarningMessage>(param.ImportsHolder.ImportsCollection[0].ErrorMessages.Single());
            var result = await _UploadAsync<ImportSegmentItemTieredModel>(app, param);

            Assert.Equal((2, 0), (result.SuccessfulRowCount, result.Errors.Count));
            var items = await app.Client.SegmentItems.ListAllProjectSegmentsItemsAsync(101, segmentId);
            // P1 now carries the file's description One, and its new child A links to it.
            Assert.Equal(new[] { "P1-A=Alpha<P1=One", "P1=One<" }, _Items(items));
            Assert.Equal(existing, items.Single(item => item.Code == "P1").Id);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task TieredSegmentItems_ARefusedParentFailsWithItsSubtreeAndTheUploadEnds(bool isProjectLevel)
        {
            var app = new AppContainer();
            // Project 101 is selected in both cases; only the flag chooses between company and
            // project level.
            await app.SelectAsync(10, 101);
            var segmentId = await _SegmentIdAsync(app, isProjectLevel, "Phase");
            var items = app.Client.SegmentItems;
            // Seeds a lower-case p1 at the level under test, so the file's P1 clashes with it only
            // by case.
            await (isProjectLevel ? items.CreateProjectSegmentItemAsync(101, segmentId, new SegmentItemBody { Code = "p1", Name = "Old" }) : items.CreateCompanySegmentItemAsync(10, segmentId, new SegmentItemBody { Code = "p1", Name = "Old" }));

            var param = await _ValidateAsync<ImportSegmentItemTieredModel>(app, ImportType.CustomSegmentsTiered, isProjectLevel, segmentId, null,
                "Level 1=P1;Description=One", "Level 1=P1;Level 2=A;Description=Alpha", "Level 1=P1;Level 2=A;Level 3=X;Description=Ex", "Level 1=P2;Description=Two");
            var result = await _UploadAsync<ImportSegmentItemTieredModel>(app, param);

            // Only P2 succeeds.
            Assert.Equal(1, result.SuccessfulRowCount);
            // P1 is refused, and A and X below it fail along with it.
            Assert.Equal(new[] { "P1", "P1-A", "P1-A-X" }, result.Errors.Cast<ImportSegmentItemTieredModel>().Select(row => row.FullCode).OrderBy(code => code));
            // Ordinal order puts P2=Two< ahead of p1=Old<, and p1 keeps its old name; the
            // ten-second limit in _UploadAsync is what checks that the upload ends.
            Assert.Equal(new[] { "P2=Two<", "p1=Old<" }, _Items(await (isProjectLevel ? items.ListAllProjectSegmentsItemsAsync(101, segmentId) : items.ListAllCompanySegmentsItemsAsync(10, segmentId))));
        }
    }
}
