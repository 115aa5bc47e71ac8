// Stands in for the Veldalin SDK and service: the in-memory store that answers every call in place
// of the Veldalin service. It starts from a JSON data file (veldalin-data.json beside this
// assembly, or the file named by VELDALIN_API_DATA) and keeps every change made through the client.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Veldalin.Api.Exceptions;
using Veldalin.Api.Models;
using Veldalin.Api.Models.Segments;
using Veldalin.Utilities.Analytics;
using FilterType = Veldalin.Api.Managers.PermissionTemplates.FilterType;

namespace Veldalin.Api
{
    /// <summary>
    /// The service's data: seeded from a data file, changed by the client's calls. All members are
    /// safe to call from several threads at once.
    /// </summary>
    public sealed class VeldalinStore
    {
        /// <summary>
        /// The environment variable that may name another data file.
        /// </summary>
        public const string DataPathVariable = "VELDALIN_API_DATA";

        /// <summary>
        /// The data file shipped beside this assembly.
        /// </summary>
        public const string DataFileName = "veldalin-data.json";

        private const HttpStatusCode Unprocessable = (HttpStatusCode)422;

        private static readonly string[] AccessLevels = { "none", "read_only", "standard", "admin" };
        private static readonly Lazy<VeldalinStore> _current = new Lazy<VeldalinStore>(() => Load(DefaultDataPath()));

        private readonly object _sync = new object();
        private readonly SeedData _data;
        private long _lastId = 100000;

        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly List<AnalyticsEvent> _analytics = new List<AnalyticsEvent>();
        private readonly Dictionary<string, long> _userIds = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<long, List<UserRecord>> _companyUsers = new Dictionary<long, List<UserRecord>>();
        private readonly Dictionary<long, HashSet<long>> _inactiveUsers = new Dictionary<long, HashSet<long>>();
        private readonly Dictionary<long, List<ProjectMember>> _projectMembers = new Dictionary<long, List<ProjectMember>>();
        private readonly Dictionary<long, List<VendorRecord>> _vendors = new Dictionary<long, List<VendorRecord>>();
        private readonly Dictionary<long, List<long>> _projectVendors = new Dictionary<long, List<long>>();
        private readonly Dictionary<long, List<CostCodeRecord>> _listCostCodes = new Dictionary<long, List<CostCodeRecord>>();
        private readonly Dictionary<long, List<CostCodeRecord>> _projectCostCodes = new Dictionary<long, List<CostCodeRecord>>();
        private readonly Dictionary<long, List<Location>> _locations = new Dictionary<long, List<Location>>();
        private readonly Dictionary<long, List<Person>> _people = new Dictionary<long, List<Person>>();
        private readonly Dictionary<(bool, long, long), List<SegmentItem>> _segmentItems = new Dictionary<(bool, long, long), List<SegmentItem>>();
        private readonly Dictionary<long, List<ScheduleTask>> _scheduleTasks = new Dictionary<long, List<ScheduleTask>>();
        private readonly Dictionary<long, List<ScheduleResource>> _scheduleResources = new Dictionary<long, List<ScheduleResource>>();
        private readonly Dictionary<long, List<ProjectFolder>> _folders = new Dictionary<long, List<ProjectFolder>>();
        private readonly List<StoredFile> _files = new List<StoredFile>();
        private readonly Dictionary<long, List<SubmittalPackage>> _packages = new Dictionary<long, List<SubmittalPackage>>();
        private readonly Dictionary<long, List<Submittal>> _submittals = new Dictionary<long, List<Submittal>>();
        private readonly Dictionary<long, List<PunchItem>> _punchItems = new Dictionary<long, List<PunchItem>>();
        private readonly Dictionary<long, List<PunchItemComment>> _comments = new Dictionary<long, List<PunchItemComment>>();

        private VeldalinStore(SeedData data)
        {
            _data = data;
            _data.Regions = _data.Regions ?? new List<SeedRegion>();
            _data.Companies = _data.Companies ?? new List<SeedCompany>();
            _userIds[_data.User.Login.Trim()] = _data.User.Id;
        }

        #region Creating stores

        /// <summary>
        /// The store every <c>new VeldalinClient(config)</c> uses: loaded on first use from the file
        /// named by <see cref="DataPathVariable"/>, else from <see cref="DataFileName"/> beside the
        /// application.
        /// </summary>
        public static VeldalinStore Current => _current.Value;

        /// <summary>
        /// A new store started from the data file at <paramref name="path"/>.
        /// </summary>
        public static VeldalinStore Load(string path)
        {
            return FromJson(File.ReadAllText(path));
        }

        /// <summary>
        /// A new store started from data-file JSON.
        /// </summary>
        public static VeldalinStore FromJson(string json)
        {
            return new VeldalinStore(JsonConvert.DeserializeObject<SeedData>(json));
        }

        private static string DefaultDataPath()
        {
            var named = Environment.GetEnvironmentVariable(DataPathVariable);
            return string.IsNullOrWhiteSpace(named) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFileName) : named;
        }

        #endregion

        #region Reading the store (for tests)

        /// <summary>
        /// The analytics events recorded so far, oldest first.
        /// </summary>
        public IReadOnlyList<AnalyticsEvent> AnalyticsEvents
        {
            get
            {
                lock (_sync)
                {
                    return _analytics.ToList();
                }
            }
        }

        public bool IsTokenActive(string accessToken)
        {
            lock (_sync)
            {
                return accessToken != null && _tokens.Contains(accessToken);
            }
        }

        /// <summary>
        /// False once the user has been deactivated in the company.
        /// </summary>
        public bool IsUserActive(long companyId, long userId)
        {
            lock (_sync)
            {
                return !Items(_inactiveUsers, companyId).Contains(userId);
            }
        }

        public IReadOnlyList<StoredFile> GetFiles(long projectId)
        {
            lock (_sync)
            {
                return _files.Where(file => file.ProjectId == projectId).ToList();
            }
        }

        public IReadOnlyList<Submittal> GetSubmittals(long projectId)
        {
            lock (_sync)
            {
                return Items(_submittals, projectId).Select(Clone).ToList();
            }
        }

        public IReadOnlyList<PunchItemComment> GetPunchItemComments(long punchItemId)
        {
            lock (_sync)
            {
                return Items(_comments, punchItemId).Select(Clone).ToList();
            }
        }

        #endregion

        #region Session, user, analytics

        internal string StartSession(string authCode)
        {
            if (string.IsNullOrWhiteSpace(authCode))
            {
                return null;
            }

            lock (_sync)
            {
                var token = Guid.NewGuid().ToString("N");
                _tokens.Add(token);
                return token;
            }
        }

        internal bool EndSession(string accessToken)
        {
            lock (_sync)
            {
                return _tokens.Remove(accessToken);
            }
        }

        internal User GetSignedInUser()
        {
            lock (_sync)
            {
                return Clone(_data.User);
            }
        }

        internal void RecordEvent(long? companyId, long? projectId, string eventName, IAnalyticsProperty property)
        {
            lock (_sync)
            {
                _analytics.Add(new AnalyticsEvent(companyId, projectId, eventName, property));
            }
        }

        #endregion

        #region Companies, projects, permissions

        internal List<Company> ListCompanies()
        {
            lock (_sync)
            {
                return _data.Companies
                    .Where(company => !Items(_inactiveUsers, company.Id).Contains(_data.User.Id))
                    .Select(company => new Company { Id = company.Id, Name = company.Name })
                    .ToList();
            }
        }

        internal List<Project> ListProjects(long companyId)
        {
            lock (_sync)
            {
                return FindCompany(companyId).Projects.Select(ToProject).ToList();
            }
        }

        internal Project GetProject(long companyId, long projectId)
        {
            lock (_sync)
            {
                var project = FindCompany(companyId).Projects.FirstOrDefault(candidate => candidate.Id == projectId);
                return ToProject(project ?? throw NotFound("Project", projectId));
            }
        }

        internal ProjectConfiguration GetProjectConfiguration(long projectId)
        {
            lock (_sync)
            {
                return new ProjectConfiguration { AllowManualCalendarEdits = FindProject(projectId).Project.AllowManualCalendarEdits };
            }
        }

        internal PermissionManifest GetCompanyPermissions(long companyId)
        {
            lock (_sync)
            {
                var company = FindCompany(companyId);
                if (!company.AppConnected)
                {
                    throw new VeldalinException("This app is not connected to this company.", HttpStatusCode.Forbidden);
                }

                return ToManifest(company.Tools);
            }
        }

        internal PermissionManifest GetProjectPermissions(long projectId)
        {
            lock (_sync)
            {
                return ToManifest(FindProject(projectId).Project.Tools);
            }
        }

        internal List<SubmittalStatus> ListSubmittalStatuses(long companyId)
        {
            lock (_sync)
            {
                return FindCompany(companyId).SubmittalStatuses.Select(Clone).ToList();
            }
        }

        internal List<WorkClassification> ListWorkClassifications(long companyId)
        {
            lock (_sync)
            {
                return FindCompany(companyId).WorkClassifications.Select(Clone).ToList();
            }
        }

        internal List<Region> ListRegions()
        {
            lock (_sync)
            {
                return _data.Regions.Select(region => new Region { Id = region.Id, Name = region.Name }).ToList();
            }
        }

        internal List<SubRegion> ListSubRegions(string regionId)
        {
            lock (_sync)
            {
                var region = _data.Regions.FirstOrDefault(candidate => string.Equals(candidate.Id, regionId, StringComparison.OrdinalIgnoreCase));
                return (region ?? throw NotFound("Region", regionId)).SubRegions.Select(Clone).ToList();
            }
        }

        internal List<PermissionTemplate> ListProjectPermissionTemplates(long projectId)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                return company.PermissionTemplates
                    .Where(template => IsUsableIn(template, project.Id))
                    .Select(ToTemplate)
                    .ToList();
            }
        }

        internal List<PermissionTemplate> ListCompanyPermissionTemplates(long companyId, FilterType? filter)
        {
            lock (_sync)
            {
                var kind = filter == FilterType.VeldalinDefault ? SeedTemplate.CompanyKind : SeedTemplate.ProjectKind;
                return FindCompany(companyId).PermissionTemplates
                    .Where(template => template.Kind == kind)
                    .Select(ToTemplate)
                    .ToList();
            }
        }

        #endregion

        #region Users

        internal List<CompanyUser> ListCompanyUsers(long companyId)
        {
            lock (_sync)
            {
                var company = FindCompany(companyId);
                return ActiveUsers(company).Select(record => ToCompanyUser(company, record)).ToList();
            }
        }

        internal List<ProjectUser> ListProjectUsers(long projectId)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var users = ActiveUsers(company).ToDictionary(record => record.Id);
                return Items(_projectMembers, project.Id)
                    .Where(member => users.ContainsKey(member.UserId))
                    .Select(member =>
                    {
                        var user = CopyProperties(ToCompanyUser(company, users[member.UserId]), new ProjectUser());
                        user.PermissionTemplate = TemplateReference(company, member.PermissionTemplateId);
                        return user;
                    })
                    .ToList();
            }
        }

        internal CompanyUserSyncResponse SyncCompanyUsers(long companyId, CompanyUserSyncBody body)
        {
            lock (_sync)
            {
                var company = FindCompany(companyId);
                var records = Items(_companyUsers, company.Id);
                var entities = new List<CompanyUser>();
                var errors = new List<CompanyUserSyncError>();
                foreach (var update in body?.Updates ?? new CompanyUserSyncBodyUpdate[0])
                {
                    var email = update.EmailAddress?.Trim();
                    var rowErrors = new Dictionary<string, IEnumerable<string>>();
                    if (string.IsNullOrEmpty(email))
                    {
                        rowErrors["email_address"] = new[] { "can't be blank" };
                    }
                    else if (!email.Contains("@"))
                    {
                        rowErrors["email_address"] = new[] { "is invalid" };
                    }

                    if (string.IsNullOrWhiteSpace(update.LastName))
                    {
                        rowErrors["last_name"] = new[] { "can't be blank" };
                    }

                    if (update.VendorId.HasValue && Items(_vendors, company.Id).All(vendor => vendor.Id != update.VendorId))
                    {
                        rowErrors["vendor_id"] = new[] { $"vendor {update.VendorId} does not exist" };
                    }

                    if (update.DefaultPermissionTemplateId.HasValue && !HasTemplate(company, update.DefaultPermissionTemplateId, SeedTemplate.ProjectKind))
                    {
                        rowErrors["default_permission_template_id"] = new[] { $"permission template {update.DefaultPermissionTemplateId} does not exist" };
                    }

                    if (update.CompanyPermissionTemplateId.HasValue && !HasTemplate(company, update.CompanyPermissionTemplateId, SeedTemplate.CompanyKind))
                    {
                        rowErrors["company_permission_template_id"] = new[] { $"permission template {update.CompanyPermissionTemplateId} does not exist" };
                    }

                    if (update.WorkClassificationId.HasValue && company.WorkClassifications.All(work => work.Id != update.WorkClassificationId))
                    {
                        rowErrors["work_classification_id"] = new[] { $"work classification {update.WorkClassificationId} does not exist" };
                    }

                    if (rowErrors.Count > 0)
                    {
                        errors.Add(new CompanyUserSyncError { EmailAddress = update.EmailAddress, Errors = rowErrors });
                        continue;
                    }

                    var fields = Clone(update);
                    fields.EmailAddress = email;
                    var record = records.FirstOrDefault(candidate => string.Equals(candidate.Fields.EmailAddress, email, StringComparison.OrdinalIgnoreCase));
                    if (record == null)
                    {
                        if (!_userIds.TryGetValue(email, out var userId))
                        {
                            userId = _userIds[email] = NextId();
                        }

                        record = new UserRecord { Id = userId, Fields = fields };
                        records.Add(record);
                    }
                    else
                    {
                        CopyProperties(fields, record.Fields, true);
                    }

                    entities.Add(ToCompanyUser(company, record));
                }

                return new CompanyUserSyncResponse { Entities = entities.ToArray(), Errors = errors.ToArray() };
            }
        }

        internal void UpdateCompanyUser(long companyId, FullUser user)
        {
            lock (_sync)
            {
                var company = FindCompany(companyId);
                var userId = user.Id.Value;
                if (userId != _data.User.Id && Items(_companyUsers, company.Id).All(record => record.Id != userId))
                {
                    throw NotFound("User", userId);
                }

                if (user.IsActive == false)
                {
                    Items(_inactiveUsers, company.Id).Add(userId);
                }
                else if (user.IsActive == true)
                {
                    Items(_inactiveUsers, company.Id).Remove(userId);
                }
            }
        }

        internal void AddUserToProject(long userId, long projectId, ProjectContactAddBody body)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var record = ActiveUsers(company).FirstOrDefault(candidate => candidate.Id == userId) ?? throw NotFound("User", userId);
                var members = Items(_projectMembers, project.Id);
                if (members.Any(member => member.UserId == userId))
                {
                    throw Invalid("User has already been added to the project");
                }

                var templateId = body?.User?.PermissionTemplateId;
                if (templateId.HasValue && !IsUsableTemplate(company, project.Id, templateId.Value))
                {
                    throw Invalid($"Permission template {templateId} can't be used in the project");
                }

                // Without a template in the body, the user's default template is used when the project allows it.
                var defaultId = record.Fields.DefaultPermissionTemplateId;
                if (!templateId.HasValue && defaultId.HasValue && IsUsableTemplate(company, project.Id, defaultId.Value))
                {
                    templateId = defaultId;
                }

                members.Add(new ProjectMember { UserId = userId, PermissionTemplateId = templateId });
            }
        }

        internal void AssignPermissionTemplate(long projectId, PermissionTemplateAssignmentsBody body)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var assignment = body.PermissionTemplateAssignments;
                var member = Items(_projectMembers, project.Id).FirstOrDefault(candidate => candidate.UserId == assignment.UserId)
                    ?? throw NotFound("Project user", assignment.UserId);
                if (!IsUsableTemplate(company, project.Id, assignment.PermissionTemplateId))
                {
                    throw Invalid($"Permission template {assignment.PermissionTemplateId} can't be used in the project");
                }

                member.PermissionTemplateId = assignment.PermissionTemplateId;
            }
        }

        #endregion

        #region Vendors, trades

        internal List<VendorExtendedCompany> ListVendors(long companyId)
        {
            lock (_sync)
            {
                var company = FindCompany(companyId);
                return Items(_vendors, company.Id).Select(record => ToVendor(company, record)).ToList();
            }
        }

        internal List<VendorNormal> ListProjectVendors(long projectId)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var ids = Items(_projectVendors, project.Id);
                return Items(_vendors, company.Id)
                    .Where(record => ids.Contains(record.Id))
                    .Select(record => new VendorNormal { Id = record.Id, Name = record.Fields.Name })
                    .ToList();
            }
        }

        internal CompanyVendorSyncResponse SyncVendors(CompanyVendorSyncBody body)
        {
            lock (_sync)
            {
                var company = FindCompany(body?.CompanyId ?? 0);
                var records = Items(_vendors, company.Id);
                var costCodeIds = new HashSet<long>(company.CostCodeLists.SelectMany(list => Items(_listCostCodes, list.Id ?? 0)).Select(code => code.Id));
                var userIds = new HashSet<long>(ActiveUsers(company).Select(user => user.Id));
                var entities = new List<VendorNormal>();
                var errors = new List<VendorSyncError>();
                foreach (var update in body.Updates ?? new CompanyVendorSyncBodyUpdate[0])
                {
                    var rowErrors = new Dictionary<string, IEnumerable<string>>();
                    var record = update.Id.HasValue ? records.FirstOrDefault(candidate => candidate.Id == update.Id) : null;
                    if (update.Id.HasValue && record == null)
                    {
                        rowErrors["id"] = new[] { $"vendor {update.Id} does not exist" };
                    }

                    if (string.IsNullOrWhiteSpace(update.Name) && (record == null || update.Name != null))
                    {
                        rowErrors["name"] = new[] { "can't be blank" };
                    }
                    else if (records.Any(other => other != record && SameName(other.Fields.Name, update.Name)))
                    {
                        rowErrors["name"] = new[] { "has already been taken" };
                    }

                    AddUnknownIds(rowErrors, "trade_ids", "trade", update.TradeIds, company.Trades.Select(trade => trade.Id));
                    AddUnknownIds(rowErrors, "standard_cost_code_ids", "cost code", update.StandardCostCodeIds, costCodeIds);
                    AddUnknownIds(rowErrors, "bidding_distribution_ids", "user", update.BiddingDistributionIds, userIds);
                    if (update.PrimaryContactId.HasValue && !userIds.Contains(update.PrimaryContactId.Value))
                    {
                        rowErrors["primary_contact_id"] = new[] { $"user {update.PrimaryContactId} does not exist" };
                    }

                    if (rowErrors.Count > 0)
                    {
                        errors.Add(new VendorSyncError { Id = update.Id ?? 0, Name = update.Name, Errors = rowErrors });
                        continue;
                    }

                    var fields = Clone(update);
                    if (record == null)
                    {
                        record = new VendorRecord { Id = NextId(), Fields = fields };
                        record.Fields.Id = record.Id;
                        records.Add(record);
                    }
                    else
                    {
                        CopyProperties(fields, record.Fields, true);
                    }

                    entities.Add(new VendorNormal { Id = record.Id, Name = record.Fields.Name });
                }

                return new CompanyVendorSyncResponse { Entities = entities.ToArray(), Errors = errors.ToArray() };
            }
        }

        internal void AddVendorToProject(long companyId, long vendorId, long projectId)
        {
            lock (_sync)
            {
                var company = FindCompany(companyId);
                var project = company.Projects.FirstOrDefault(candidate => candidate.Id == projectId) ?? throw NotFound("Project", projectId);
                if (Items(_vendors, company.Id).All(record => record.Id != vendorId))
                {
                    throw NotFound("Vendor", vendorId);
                }

                var ids = Items(_projectVendors, project.Id);
                if (!ids.Contains(vendorId))
                {
                    ids.Add(vendorId);
                }
            }
        }

        internal void SetBusinessRegister(BusinessRegisterBody body, long companyId, long vendorId, bool create)
        {
            lock (_sync)
            {
                var record = Items(_vendors, FindCompany(companyId).Id).FirstOrDefault(candidate => candidate.Id == vendorId) ?? throw NotFound("Vendor", vendorId);
                var register = body?.BusinessRegister;
                if (string.IsNullOrWhiteSpace(register?.Type) || string.IsNullOrWhiteSpace(register.Identifier))
                {
                    throw Invalid("Business register type and identifier can't be blank");
                }

                if (create && record.Register != null)
                {
                    throw Invalid("Business register has already been taken");
                }

                if (!create && record.Register == null)
                {
                    throw NotFound("Business register of vendor", vendorId);
                }

                record.Register = Clone(register);
            }
        }

        internal List<Trade> ListTrades(long companyId, bool includeInactive)
        {
            lock (_sync)
            {
                return FindCompany(companyId).Trades
                    .Where(trade => includeInactive || trade.Active)
                    .Select(trade => new Trade { Id = trade.Id, Name = trade.Name })
                    .ToList();
            }
        }

        internal Trade CreateTrade(long companyId, TradeCreateBody body)
        {
            lock (_sync)
            {
                var company = FindCompany(companyId);
                var name = body?.Trade?.Name?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    throw Invalid("Name can't be blank");
                }

                if (company.Trades.Any(trade => SameName(trade.Name, name)))
                {
                    throw Invalid("Name has already been taken");
                }

                var created = new SeedTrade { Id = NextId(), Name = name, Active = true };
                company.Trades.Add(created);
                return new Trade { Id = created.Id, Name = created.Name };
            }
        }

        #endregion

        #region People, locations

        internal List<Person> ListPeople(long projectId)
        {
            lock (_sync)
            {
                return Items(_people, FindProject(projectId).Project.Id).Select(Clone).ToList();
            }
        }

        internal Person CreatePerson(long projectId, FullPerson person)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                if (string.IsNullOrWhiteSpace(person?.LastName))
                {
                    throw Invalid("Last name can't be blank");
                }

                if (person.WorkClassificationId.HasValue && company.WorkClassifications.All(work => work.Id != person.WorkClassificationId))
                {
                    throw Invalid($"Work classification {person.WorkClassificationId} does not exist");
                }

                var created = CopyProperties(person, new Person());
                created.Id = NextId();
                Items(_people, project.Id).Add(created);
                return Clone(created);
            }
        }

        internal List<Location> ListLocations(long projectId)
        {
            lock (_sync)
            {
                return Items(_locations, FindProject(projectId).Project.Id).Select(Clone).ToList();
            }
        }

        internal Location CreateLocation(long projectId, LocationCreateBody body)
        {
            lock (_sync)
            {
                var locations = Items(_locations, FindProject(projectId).Project.Id);
                var nodeName = body?.Location?.NodeName?.Trim();
                if (string.IsNullOrEmpty(nodeName))
                {
                    throw Invalid("Name can't be blank");
                }

                var parentId = body.Location.ParentId;
                var parent = parentId.HasValue
                    ? locations.FirstOrDefault(candidate => candidate.Id == parentId) ?? throw NotFound("Location", parentId.Value)
                    : null;
                if (locations.Any(sibling => sibling.ParentId == parentId && SameName(sibling.NodeName, nodeName)))
                {
                    throw Invalid("Name has already been taken");
                }

                var created = new Location
                {
                    Id = NextId(),
                    NodeName = nodeName,
                    Name = parent == null ? nodeName : parent.Name + ">" + nodeName,
                    ParentId = parentId,
                };
                locations.Add(created);
                return Clone(created);
            }
        }

        #endregion

        #region Cost codes

        internal List<StandardCostCodeList> ListCostCodeLists(long companyId)
        {
            lock (_sync)
            {
                return FindCompany(companyId).CostCodeLists.Select(Clone).ToList();
            }
        }

        internal CompanyErpView GetErpView(long companyId)
        {
            lock (_sync)
            {
                return new CompanyErpView { ErpIntegrated = FindCompany(companyId).ErpIntegrated };
            }
        }

        internal List<CostCode> ListCompanyCostCodes(long companyId, long listId)
        {
            lock (_sync)
            {
                var codes = Items(_listCostCodes, CostCodeList(FindCompany(companyId), listId));
                return codes.Select(code => ToCostCode(codes, code)).ToList();
            }
        }

        internal List<CostCode> ListProjectCostCodes(long projectId)
        {
            lock (_sync)
            {
                var codes = Items(_projectCostCodes, FindProject(projectId).Project.Id);
                return codes.Select(code => ToCostCode(codes, code)).ToList();
            }
        }

        internal CompanyCostCodeSyncResponse SyncCompanyCostCodes(long companyId, CompanyCostCodeSyncBody body)
        {
            lock (_sync)
            {
                var company = FindCompany(companyId);
                var codes = Items(_listCostCodes, CostCodeList(company, body.StandardCostCodeListId));
                RefuseWhenErpIntegrated(company);
                var rows = (body.Updates ?? new CompanyCostCodeSyncBodyUpdate[0]).Select(update => SyncCostCode(codes, update)).ToList();
                return new CompanyCostCodeSyncResponse
                {
                    Entities = rows.Where(row => row.Entity != null).Select(row => row.Entity).ToArray(),
                    Errors = rows.Where(row => row.Entity == null)
                        .Select(row => new CompanyCostCodeSyncError { Code = row.Code, ParentId = row.ParentId, Errors = row.Errors })
                        .ToArray(),
                };
            }
        }

        internal ProjectCostCodeSyncResponse SyncProjectCostCodes(long projectId, ProjectCostCodeSyncBody body)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                RefuseWhenErpIntegrated(company);
                var codes = Items(_projectCostCodes, project.Id);
                var rows = (body?.Updates ?? new ProjectCostCodeSyncBodyUpdate[0]).Select(update => SyncCostCode(codes, update)).ToList();
                return new ProjectCostCodeSyncResponse
                {
                    Entities = rows.Where(row => row.Entity != null).Select(row => row.Entity).ToArray(),
                    Errors = rows.Where(row => row.Entity == null)
                        .Select(row => new ProjectCostCodeSyncError
                        {
                            Code = row.Code,
                            Parent = row.ParentId.HasValue ? new CostCodeParent { Id = row.ParentId } : null,
                            Errors = row.Errors,
                        })
                        .ToArray(),
                };
            }
        }

        private CostCodeRow SyncCostCode(List<CostCodeRecord> codes, CostCodeSyncBodyUpdate update)
        {
            var (id, parentId, code, name) = (update.Id, update.ParentId, update.Code, update.Name);
            var row = new CostCodeRow { Code = code, ParentId = parentId, Errors = new Dictionary<string, IEnumerable<string>>() };
            var record = id.HasValue ? codes.FirstOrDefault(candidate => candidate.Id == id) : null;
            if (id.HasValue && record == null)
            {
                row.Errors["id"] = new[] { $"cost code {id} does not exist" };
            }

            if (string.IsNullOrWhiteSpace(code))
            {
                row.Errors["code"] = new[] { "can't be blank" };
            }
            else if (codes.Any(other => other != record && other.ParentId == parentId && SameName(other.Code, code)))
            {
                row.Errors["code"] = new[] { "has already been taken" };
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                row.Errors["name"] = new[] { "can't be blank" };
            }

            if (parentId.HasValue && !IsValidParent(parentId.Value, record?.Id, candidate => codes.FirstOrDefault(other => other.Id == candidate)?.ParentId, codes.Select(other => other.Id)))
            {
                row.Errors["parent_id"] = new[] { $"cost code {parentId} can't be the parent" };
            }

            if (row.Errors.Count > 0)
            {
                return row;
            }

            if (record == null)
            {
                record = new CostCodeRecord { Id = NextId() };
                codes.Add(record);
            }

            record.ParentId = parentId;
            record.Code = code.Trim();
            record.Name = name.Trim();
            row.Entity = ToCostCode(codes, record);
            return row;
        }

        #endregion

        #region Segments

        internal List<Segment> ListSegments(bool forProject, long ownerId)
        {
            lock (_sync)
            {
                var company = forProject ? FindProject(ownerId).Company : FindCompany(ownerId);
                return company.Segments
                    .Select(segment => new Segment
                    {
                        Id = segment.Id,
                        Name = segment.Name,
                        Type = segment.Type,
                        Structure = segment.Structure,
                        IsIncludedInProject = forProject ? segment.ProjectIds == null || segment.ProjectIds.Contains(ownerId) : (bool?)null,
                    })
                    .ToList();
            }
        }

        internal List<SegmentItem> ListSegmentItems(bool forProject, long ownerId, long segmentId)
        {
            lock (_sync)
            {
                var items = SegmentItems(forProject, ownerId, segmentId, out _);
                return items.Select(item => ToSegmentItem(items, item)).ToList();
            }
        }

        internal CreateSegmentItemResponse SaveSegmentItem(bool forProject, long ownerId, long segmentId, long? itemId, SegmentItemBody body)
        {
            lock (_sync)
            {
                var items = SegmentItems(forProject, ownerId, segmentId, out var segment);
                var item = itemId.HasValue ? items.FirstOrDefault(candidate => candidate.Id == itemId) ?? throw NotFound("Segment item", itemId.Value) : null;
                var code = body?.Code?.Trim();
                var parentId = body?.ParentId;
                if (string.IsNullOrEmpty(code))
                {
                    throw Invalid("Code can't be blank");
                }

                if (string.IsNullOrWhiteSpace(body.Name))
                {
                    throw Invalid("Name can't be blank");
                }

                if (parentId.HasValue && !string.Equals(segment.Structure, "tiered", StringComparison.OrdinalIgnoreCase))
                {
                    throw Invalid("Items of a flat segment have no parent");
                }

                if (parentId.HasValue && !IsValidParent(parentId.Value, item?.Id, candidate => items.FirstOrDefault(other => other.Id == candidate)?.ParentId, items.Select(other => other.Id)))
                {
                    throw Invalid($"Segment item {parentId} can't be the parent");
                }

                if (items.Any(other => other != item && other.ParentId == parentId && SameName(other.Code, code)))
                {
                    throw Invalid("Code has already been taken");
                }

                if (item == null)
                {
                    item = new SegmentItem { Id = NextId() };
                    items.Add(item);
                }

                item.Code = code;
                item.Name = body.Name.Trim();
                item.ParentId = parentId;
                return new CreateSegmentItemResponse { Id = item.Id };
            }
        }

        private List<SegmentItem> SegmentItems(bool forProject, long ownerId, long segmentId, out SeedSegment segment)
        {
            var company = forProject ? FindProject(ownerId).Company : FindCompany(ownerId);
            segment = company.Segments.FirstOrDefault(candidate => candidate.Id == segmentId) ?? throw NotFound("Segment", segmentId);
            return Items(_segmentItems, (forProject, ownerId, segmentId));
        }

        private static SegmentItem ToSegmentItem(List<SegmentItem> items, SegmentItem item)
        {
            var copy = Clone(item);
            copy.PathCode = JoinPath(item, items, candidate => candidate.Code, candidate => candidate.ParentId, candidate => candidate.Id, "-");
            return copy;
        }

        #endregion

        #region Schedules, folders, files

        internal List<ScheduleTask> ListScheduleTasks(long projectId)
        {
            lock (_sync)
            {
                return Items(_scheduleTasks, FindProject(projectId).Project.Id).Select(Clone).ToList();
            }
        }

        internal ScheduleTaskSyncResponse SyncScheduleTasks(long projectId, IList<ScheduleTaskSyncBody> bodies)
        {
            lock (_sync)
            {
                var project = FindProject(projectId).Project;
                var tasks = Items(_scheduleTasks, project.Id);
                var resourceIds = Items(_scheduleResources, project.Id).Select(resource => resource.Id);
                var synced = new List<ScheduleTask>();
                var errors = new List<ScheduleTaskSyncError>();
                foreach (var body in bodies ?? new ScheduleTaskSyncBody[0])
                {
                    var rowErrors = new Dictionary<string, IEnumerable<string>>();
                    var task = body.Id.HasValue ? tasks.FirstOrDefault(candidate => candidate.Id == body.Id) : null;
                    if (body.Id.HasValue && task == null)
                    {
                        rowErrors["id"] = new[] { $"task {body.Id} does not exist" };
                    }

                    if (string.IsNullOrWhiteSpace(body.Name))
                    {
                        rowErrors["name"] = new[] { "can't be blank" };
                    }
                    else if (tasks.Any(other => other != task && other.ParentId == body.ParentId && SameName(other.Name, body.Name)))
                    {
                        rowErrors["name"] = new[] { "has already been taken" };
                    }

                    if (body.ParentId.HasValue && !IsValidParent(body.ParentId.Value, task?.Id, candidate => tasks.FirstOrDefault(other => other.Id == candidate)?.ParentId, tasks.Select(other => other.Id)))
                    {
                        rowErrors["parent_id"] = new[] { $"task {body.ParentId} can't be the parent" };
                    }

                    if (body.Percentage < 0 || body.Percentage > 100)
                    {
                        rowErrors["percentage"] = new[] { "must be between 0 and 100" };
                    }

                    if (body.Start > body.Finish)
                    {
                        rowErrors["finish"] = new[] { "must not be before the start" };
                    }

                    AddUnknownIds(rowErrors, "resource_ids", "resource", body.ResourceIds, resourceIds);
                    if (rowErrors.Count > 0)
                    {
                        errors.Add(new ScheduleTaskSyncError { Name = body.Name, Errors = rowErrors });
                        continue;
                    }

                    if (task == null)
                    {
                        task = new ScheduleTask { Id = NextId(), ResourceIds = new long[0] };
                        tasks.Add(task);
                    }

                    task.Name = task.TaskName = body.Name;
                    task.ParentId = body.ParentId;
                    task.Notes = body.Notes ?? task.Notes;
                    task.Milestone = body.Milestone ?? task.Milestone;
                    task.CriticalPath = body.CriticalPath ?? task.CriticalPath;
                    task.Percentage = body.Percentage ?? task.Percentage;
                    task.StartDatetime = body.Start ?? task.StartDatetime;
                    task.FinishDatetime = body.Finish ?? task.FinishDatetime;
                    task.BaselineStart = body.BaselineStart ?? task.BaselineStart;
                    task.BaselineFinish = body.BaselineFinish ?? task.BaselineFinish;
                    task.ActualStart = body.ActualStart ?? task.ActualStart;
                    task.ActualFinish = body.ActualFinish ?? task.ActualFinish;
                    task.ResourceIds = body.ResourceIds?.Distinct().ToArray() ?? task.ResourceIds;
                    synced.Add(Clone(task));
                }

                return new ScheduleTaskSyncResponse { Tasks = synced.ToArray(), Errors = errors.ToArray() };
            }
        }

        internal List<ScheduleResource> ListScheduleResources(long projectId)
        {
            lock (_sync)
            {
                return Items(_scheduleResources, FindProject(projectId).Project.Id).Select(Clone).ToList();
            }
        }

        internal ScheduleResource CreateScheduleResource(long projectId, ScheduleResourceBody body)
        {
            lock (_sync)
            {
                var resources = Items(_scheduleResources, FindProject(projectId).Project.Id);
                var name = body?.Name?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    throw Invalid("Name can't be blank");
                }

                if (resources.Any(resource => SameName(resource.Name, name)))
                {
                    throw Invalid("Name has already been taken");
                }

                var created = new ScheduleResource { Id = NextId(), Name = name };
                resources.Add(created);
                return Clone(created);
            }
        }

        internal ProjectFolder GetOrCreateSchedulesFolder(long projectId)
        {
            lock (_sync)
            {
                var folders = Items(_folders, FindProject(projectId).Project.Id);
                var folder = folders.FirstOrDefault(candidate => candidate.Name == "Schedules");
                if (folder == null)
                {
                    folder = new ProjectFolder { Id = NextId(), Name = "Schedules" };
                    folders.Add(folder);
                }

                return Clone(folder);
            }
        }

        internal ProjectFile CreateFile(long projectId, FileBody body, byte[] data)
        {
            lock (_sync)
            {
                var project = FindProject(projectId).Project;
                var parentId = body?.ParentId ?? 0;
                if (Items(_folders, project.Id).All(folder => folder.Id != parentId))
                {
                    throw NotFound("Folder", parentId);
                }

                var name = body.Name?.Trim();
                if (string.IsNullOrEmpty(name))
                {
                    throw Invalid("Name can't be blank");
                }

                var taken = new HashSet<string>(_files.Where(file => file.FolderId == parentId).Select(file => file.Name), StringComparer.OrdinalIgnoreCase);
                if (taken.Contains(name) && !body.UniqueName)
                {
                    throw Invalid("Name has already been taken");
                }

                var unique = name;
                for (var number = 1; taken.Contains(unique); number++)
                {
                    unique = $"{Path.GetFileNameWithoutExtension(name)} ({number}){Path.GetExtension(name)}";
                }

                var stored = new StoredFile(NextId(), project.Id, parentId, unique, data);
                _files.Add(stored);
                return new ProjectFile { Id = stored.Id };
            }
        }

        #endregion

        #region Submittals, specification sections

        internal List<User> ListPotentialSubmittalManagers(long projectId)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var members = new HashSet<long>(Items(_projectMembers, project.Id).Select(member => member.UserId));
                var projectUsers = ActiveUsers(company)
                    .Where(record => members.Contains(record.Id))
                    .Select(record => new User { Id = record.Id, Login = record.Fields.EmailAddress, Name = $"{record.Fields.FirstName} {record.Fields.LastName}".Trim() });
                return project.SubmittalManagers.Select(Clone).Concat(projectUsers)
                    .GroupBy(user => user.Id)
                    .Select(group => group.First())
                    .ToList();
            }
        }

        internal List<VendorCompact> ListPotentialResponsibleContractors(long projectId)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var ids = Items(_projectVendors, project.Id);
                var projectVendors = Items(_vendors, company.Id)
                    .Where(record => ids.Contains(record.Id))
                    .Select(record => new VendorCompact { Id = record.Id, Name = record.Fields.Name });
                return project.ResponsibleContractors.Select(Clone).Concat(projectVendors)
                    .GroupBy(vendor => vendor.Id)
                    .Select(group => group.First())
                    .ToList();
            }
        }

        internal List<SubmittalType> ListSubmittalTypes(long companyId)
        {
            lock (_sync)
            {
                return FindCompany(companyId).SubmittalTypes.Select(Clone).ToList();
            }
        }

        internal List<SubmittalPackage> ListSubmittalPackages(long projectId)
        {
            lock (_sync)
            {
                return Items(_packages, FindProject(projectId).Project.Id).Select(Clone).ToList();
            }
        }

        internal SubmittalPackage CreateSubmittalPackage(long projectId, SubmittalPackageBodyPackage package)
        {
            lock (_sync)
            {
                var project = FindProject(projectId).Project;
                var packages = Items(_packages, project.Id);
                if (string.IsNullOrWhiteSpace(package?.Title))
                {
                    throw Invalid("Title can't be blank");
                }

                if (package.SpecificationSectionId.HasValue && project.SpecificationSections.All(section => section.Id != package.SpecificationSectionId))
                {
                    throw NotFound("Specification section", package.SpecificationSectionId.Value);
                }

                if (!string.IsNullOrWhiteSpace(package.Number) && packages.Any(other => SameName(other.Number, package.Number)))
                {
                    throw Invalid("Number has already been taken");
                }

                var created = new SubmittalPackage
                {
                    ServerId = NextId(),
                    Number = package.Number?.Trim(),
                    Title = package.Title.Trim(),
                    SpecSectionId = package.SpecificationSectionId,
                };
                packages.Add(created);
                return Clone(created);
            }
        }

        internal Submittal CreateSubmittal(long projectId, SubmittalBodySubmittal submittal)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var managers = ListPotentialSubmittalManagers(projectId).Select(user => user.Id);
                var contractors = ListPotentialResponsibleContractors(projectId).Select(vendor => vendor.Id);
                var problems = new List<string>();
                if (string.IsNullOrWhiteSpace(submittal?.Title))
                {
                    throw Invalid("Title can't be blank");
                }

                CheckReference(problems, "Status", submittal.StatusId, company.SubmittalStatuses.Select(status => status.ServerId));
                CheckReference(problems, "Location", submittal.LocationId, Items(_locations, project.Id).Select(location => location.Id));
                CheckReference(problems, "Responsible contractor", submittal.ResponsibleContractorId, contractors);
                CheckReference(problems, "Submittal manager", submittal.SubmittalManagerId, managers);
                CheckReference(problems, "Specification section", submittal.SpecificationSectionId, project.SpecificationSections.Select(section => section.Id));
                CheckReference(problems, "Submittal package", submittal.SubmittalPackageId, Items(_packages, project.Id).Select(package => package.ServerId));
                if (!string.IsNullOrWhiteSpace(submittal.Type) && !company.SubmittalTypes.Any(type => SameName(type.Name, submittal.Type)))
                {
                    problems.Add($"Type {submittal.Type} does not exist");
                }

                foreach (var date in new[] { submittal.IssueDate, submittal.ReceivedDate, submittal.RequiredOnSiteDate, submittal.SubmitBy })
                {
                    if (!string.IsNullOrEmpty(date) && !DateTime.TryParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                    {
                        problems.Add($"Date {date} is not yyyy-MM-dd");
                    }
                }

                if (problems.Count > 0)
                {
                    throw Invalid(string.Join("; ", problems));
                }

                var created = CopyProperties(submittal, new Submittal());
                Items(_submittals, project.Id).Add(created);
                return Clone(created);
            }
        }

        internal List<SpecificationSectionDivision> ListSpecificationSections(long projectId, int? page, int? perPage)
        {
            lock (_sync)
            {
                var sections = FindProject(projectId).Project.SpecificationSections.Select(Clone);
                if (perPage.HasValue)
                {
                    sections = sections.Skip(((page ?? 1) - 1) * perPage.Value).Take(perPage.Value);
                }

                return sections.ToList();
            }
        }

        #endregion

        #region Punch

        internal List<PunchItemType> ListPunchItemTypes(long projectId)
        {
            lock (_sync)
            {
                return FindProject(projectId).Company.PunchItemTypes.Select(Clone).ToList();
            }
        }

        internal List<PunchItem> ListPunchItems(long projectId)
        {
            lock (_sync)
            {
                return Items(_punchItems, FindProject(projectId).Project.Id).Select(Clone).ToList();
            }
        }

        internal List<PunchUserPickerOptions> ListPunchPickerOptions(long projectId)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var active = new HashSet<long>(ActiveUsers(company).Select(record => record.Id));
                return Items(_projectMembers, project.Id)
                    .Where(member => active.Contains(member.UserId))
                    .Select(member =>
                    {
                        // The punch list access of the user's template in the project: read_only
                        // can be assigned, standard can also create, admin can also manage and approve.
                        var template = company.PermissionTemplates.FirstOrDefault(candidate => candidate.Id == member.PermissionTemplateId);
                        var access = Array.IndexOf(AccessLevels, template?.PunchListAccess ?? "read_only");
                        return new PunchUserPickerOptions
                        {
                            Id = member.UserId,
                            PotentialAssignee = access >= 1,
                            PotentialCreator = access >= 2,
                            PotentialManager = access >= 3,
                            PotentialFinalApprover = access >= 3,
                        };
                    })
                    .ToList();
            }
        }

        internal PunchItem CreatePunchItem(long projectId, PunchItemCreateBody body)
        {
            lock (_sync)
            {
                var (company, project) = FindProject(projectId);
                var pickers = ListPunchPickerOptions(projectId);
                var items = Items(_punchItems, project.Id);
                if (string.IsNullOrWhiteSpace(body?.Name))
                {
                    throw Invalid("Name can't be blank");
                }

                var position = items.Select(item => item.Position).DefaultIfEmpty(0).Max() + 1;
                if (!string.IsNullOrWhiteSpace(body.Position) && !int.TryParse(body.Position.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out position))
                {
                    throw Invalid($"Position {body.Position} is not a number");
                }

                var problems = new List<string>();
                CheckReference(problems, "Trade", body.TradeId, company.Trades.Where(trade => trade.Active).Select(trade => trade.Id));
                CheckReference(problems, "Punch item type", body.PunchItemTypeId, company.PunchItemTypes.Select(type => type.Id));
                CheckReference(problems, "Location", body.LocationId, Items(_locations, project.Id).Select(location => location.Id));
                CheckReference(problems, "Cost code", body.CostCodeId, Items(_projectCostCodes, project.Id).Select(code => code.Id));
                CheckReference(problems, "Punch item manager", body.PunchItemManagerId, pickers.Where(picker => picker.PotentialManager).Select(picker => picker.Id));
                CheckReference(problems, "Final approver", body.FinalApproverId, pickers.Where(picker => picker.PotentialFinalApprover).Select(picker => picker.Id));
                CheckReference(problems, "Creator", body.CreatedById, pickers.Where(picker => picker.PotentialCreator).Select(picker => picker.Id));
                foreach (var assigneeId in (body.AssigneeIds ?? new long?[0]).Where(id => id.HasValue))
                {
                    CheckReference(problems, "Assignee", assigneeId, pickers.Where(picker => picker.PotentialAssignee).Select(picker => picker.Id));
                }

                if (!string.IsNullOrEmpty(body.DueDate) && !DateTime.TryParseExact(body.DueDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
                {
                    problems.Add($"Due date {body.DueDate} is not yyyy-MM-dd");
                }

                if (problems.Count > 0)
                {
                    throw Invalid(string.Join("; ", problems));
                }

                var created = new PunchItem { Id = NextId(), Name = body.Name.Trim(), Position = position };
                items.Add(created);
                return Clone(created);
            }
        }

        internal PunchItemComment CreatePunchItemComment(long projectId, long punchItemId, PunchItemCommentCreateBody body)
        {
            lock (_sync)
            {
                if (Items(_punchItems, FindProject(projectId).Project.Id).All(item => item.Id != punchItemId))
                {
                    throw NotFound("Punch item", punchItemId);
                }

                if (string.IsNullOrWhiteSpace(body?.Comment?.Body))
                {
                    throw Invalid("Body can't be blank");
                }

                var created = new PunchItemComment { Id = NextId(), Body = body.Comment.Body };
                Items(_comments, punchItemId).Add(created);
                return Clone(created);
            }
        }

        #endregion

        #region Contracts

        internal List<PrimeContract> ListPrimeContracts(long projectId)
        {
            lock (_sync)
            {
                return FindProject(projectId).Project.PrimeContracts.Select(Clone).ToList();
            }
        }

        internal List<PayApplication> ListPayApplications(long projectId)
        {
            lock (_sync)
            {
                return FindProject(projectId).Project.PayApplications.Select(Clone).ToList();
            }
        }

        #endregion

        #region Helpers

        private long NextId()
        {
            return ++_lastId;
        }

        private SeedCompany FindCompany(long companyId)
        {
            return _data.Companies.FirstOrDefault(company => company.Id == companyId) ?? throw NotFound("Company", companyId);
        }

        private (SeedCompany Company, SeedProject Project) FindProject(long projectId)
        {
            foreach (var company in _data.Companies)
            {
                var project = company.Projects.FirstOrDefault(candidate => candidate.Id == projectId);
                if (project != null)
                {
                    return (company, project);
                }
            }

            throw NotFound("Project", projectId);
        }

        private long CostCodeList(SeedCompany company, long listId)
        {
            return company.CostCodeLists.Any(list => list.Id == listId) ? listId : throw NotFound("Cost code list", listId);
        }

        private static void RefuseWhenErpIntegrated(SeedCompany company)
        {
            if (company.ErpIntegrated)
            {
                throw new VeldalinException("The company's cost codes are kept by its ERP integration", HttpStatusCode.Forbidden);
            }
        }

        private IEnumerable<UserRecord> ActiveUsers(SeedCompany company)
        {
            var inactive = Items(_inactiveUsers, company.Id);
            return Items(_companyUsers, company.Id).Where(record => !inactive.Contains(record.Id));
        }

        private CompanyUser ToCompanyUser(SeedCompany company, UserRecord record)
        {
            var user = CopyProperties(record.Fields, new CompanyUser());
            user.Id = record.Id;
            var vendor = Items(_vendors, company.Id).FirstOrDefault(candidate => candidate.Id == record.Fields.VendorId);
            user.Vendor = vendor == null ? null : new VendorCompact { Id = vendor.Id, Name = vendor.Fields.Name };
            user.PermissionTemplate = TemplateReference(company, record.Fields.DefaultPermissionTemplateId);
            user.CompanyPermissionTemplate = TemplateReference(company, record.Fields.CompanyPermissionTemplateId);
            return user;
        }

        private VendorExtendedCompany ToVendor(SeedCompany company, VendorRecord record)
        {
            var fields = record.Fields;
            var vendor = CopyProperties(fields, new VendorExtendedCompany());
            vendor.Id = record.Id;
            vendor.AuthorizedBidder = fields.IsAuthorizedBidder;
            vendor.Prequalified = fields.IsPrequalified;
            vendor.Bidding = Clone(fields.Bidding);
            vendor.BusinessRegister = Clone(record.Register);
            var users = ActiveUsers(company).ToDictionary(user => user.Id);
            vendor.PrimaryContact = fields.PrimaryContactId.HasValue && users.TryGetValue(fields.PrimaryContactId.Value, out var contact) ? ToCompanyUser(company, contact) : null;
            vendor.BiddingDistributionList = (fields.BiddingDistributionIds ?? new long[0])
                .Where(users.ContainsKey)
                .Select(id => new User { Id = id, Login = users[id].Fields.EmailAddress, Name = $"{users[id].Fields.FirstName} {users[id].Fields.LastName}".Trim() })
                .ToList();
            vendor.Trades = company.Trades
                .Where(trade => fields.TradeIds?.Contains(trade.Id) == true)
                .Select(trade => new Trade { Id = trade.Id, Name = trade.Name })
                .ToList();
            vendor.StandardCostCodes = company.CostCodeLists
                .Select(list => Items(_listCostCodes, list.Id ?? 0))
                .SelectMany(codes => codes.Where(code => fields.StandardCostCodeIds?.Contains(code.Id) == true).Select(code => ToCostCode(codes, code)))
                .ToList();
            return vendor;
        }

        private static CostCode ToCostCode(List<CostCodeRecord> codes, CostCodeRecord record)
        {
            var fullCode = JoinPath(record, codes, code => code.Code, code => code.ParentId, code => code.Id, "-");
            return new CostCode
            {
                Id = record.Id,
                ParentId = record.ParentId,
                Code = record.Code,
                FullCode = fullCode,
                SortableCode = fullCode,
            };
        }

        private static Project ToProject(SeedProject project)
        {
            return new Project { Id = project.Id, Name = project.Name, Number = project.Number, TzName = project.TzName };
        }

        private static PermissionManifest ToManifest(IEnumerable<SeedTool> tools)
        {
            return new PermissionManifest
            {
                Tools = tools
                    .Select(tool => new ToolPermission { Id = tool.Id, Name = tool.Name, UserAccessLevel = new AccessLevel { Name = tool.AccessLevel } })
                    .ToList(),
            };
        }

        private static PermissionTemplate ToTemplate(SeedTemplate template)
        {
            return new PermissionTemplate { ServerId = template.Id, Name = template.Name, IsProjectSpecific = template.ProjectId.HasValue };
        }

        private static PermissionTemplate TemplateReference(SeedCompany company, long? templateId)
        {
            var template = company.PermissionTemplates.FirstOrDefault(candidate => candidate.Id == templateId);
            return template == null ? null : ToTemplate(template);
        }

        private static bool HasTemplate(SeedCompany company, long? templateId, string kind)
        {
            return company.PermissionTemplates.Any(template => template.Id == templateId && template.Kind == kind);
        }

        private static bool IsUsableIn(SeedTemplate template, long projectId)
        {
            return template.Kind == SeedTemplate.ProjectKind && (!template.ProjectId.HasValue || template.ProjectId == projectId);
        }

        private static bool IsUsableTemplate(SeedCompany company, long projectId, long templateId)
        {
            return company.PermissionTemplates.Any(template => template.Id == templateId && IsUsableIn(template, projectId));
        }

        /// <summary>
        /// Whether parentId names an existing node that is not the node itself nor below it.
        /// </summary>
        private static bool IsValidParent(long parentId, long? nodeId, Func<long, long?> parentOf, IEnumerable<long> existing)
        {
            if (!existing.Contains(parentId))
            {
                return false;
            }

            for (long? ancestor = parentId; ancestor.HasValue; ancestor = parentOf(ancestor.Value))
            {
                if (ancestor == nodeId)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The parts of a node's path from the root down, joined with the separator.
        /// </summary>
        private static string JoinPath<T>(T node, List<T> nodes, Func<T, string> part, Func<T, long?> parentOf, Func<T, long> idOf, string separator)
            where T : class
        {
            var parts = new List<string>();
            for (var current = node; current != null; current = nodes.FirstOrDefault(candidate => idOf(candidate) == parentOf(current)))
            {
                parts.Insert(0, part(current));
            }

            return string.Join(separator, parts);
        }

        private static void AddUnknownIds(IDictionary<string, IEnumerable<string>> errors, string field, string what, IEnumerable<long> ids, IEnumerable<long> known)
        {
            var unknown = (ids ?? new long[0]).Except(known).ToList();
            if (unknown.Count > 0)
            {
                errors[field] = unknown.Select(id => $"{what} {id} does not exist").ToList();
            }
        }

        private static void CheckReference(List<string> problems, string what, long? id, IEnumerable<long> known)
        {
            if (id.HasValue && !known.Contains(id.Value))
            {
                problems.Add($"{what} {id} does not exist");
            }
        }

        private static bool SameName(string first, string second)
        {
            return string.Equals(first?.Trim(), second?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static TValue Items<TKey, TValue>(Dictionary<TKey, TValue> map, TKey key)
            where TValue : new()
        {
            if (!map.TryGetValue(key, out var items))
            {
                items = map[key] = new TValue();
            }

            return items;
        }

        private static T Clone<T>(T value)
        {
            return value == null ? value : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// Copies each readable property of the source to the target's property of the same name
        /// and a type that can hold it (e.g. bool to bool?); with skipNulls, null values are left out.
        /// </summary>
        private static T CopyProperties<T>(object source, T target, bool skipNulls = false)
        {
            foreach (var from in source.GetType().GetProperties())
            {
                var to = target.GetType().GetProperty(from.Name);
                if (to == null || !to.CanWrite || !from.CanRead)
                {
                    continue;
                }

                var fromNullable = Nullable.GetUnderlyingType(from.PropertyType) != null;
                var toType = Nullable.GetUnderlyingType(to.PropertyType) ?? to.PropertyType;
                var fromType = Nullable.GetUnderlyingType(from.PropertyType) ?? from.PropertyType;
                if (!toType.IsAssignableFrom(fromType) || (fromNullable && to.PropertyType == toType && toType.IsValueType))
                {
                    continue;
                }

                var value = from.GetValue(source);
                if (value != null || !skipNulls)
                {
                    to.SetValue(target, value);
                }
            }

            return target;
        }

        private static VeldalinException NotFound(string what, object id)
        {
            return new VeldalinException($"{what} {id} was not found", HttpStatusCode.NotFound);
        }

        private static VeldalinException Invalid(string message)
        {
            return new VeldalinException(message, Unprocessable);
        }

        #endregion

        #region Recorded things

        /// <summary>
        /// An analytics event the app sent.
        /// </summary>
        public sealed class AnalyticsEvent
        {
            internal AnalyticsEvent(long? companyId, long? projectId, string name, IAnalyticsProperty property)
            {
                CompanyId = companyId;
                ProjectId = projectId;
                Name = name;
                Property = property;
            }

            public long? CompanyId { get; }

            public long? ProjectId { get; }

            public string Name { get; }

            public IAnalyticsProperty Property { get; }
        }

        /// <summary>
        /// A file saved in a project's folder.
        /// </summary>
        public sealed class StoredFile
        {
            internal StoredFile(long id, long projectId, long folderId, string name, byte[] data)
            {
                Id = id;
                ProjectId = projectId;
                FolderId = folderId;
                Name = name;
                Data = data;
            }

            public long Id { get; }

            public long ProjectId { get; }

            public long FolderId { get; }

            public string Name { get; }

            public byte[] Data { get; }
        }

        #endregion

        #region Records and data-file shapes

        private sealed class UserRecord
        {
            public long Id;
            public CompanyUserSyncBodyUpdate Fields;
        }

        private sealed class ProjectMember
        {
            public long UserId;
            public long? PermissionTemplateId;
        }

        private sealed class VendorRecord
        {
            public long Id;
            public CompanyVendorSyncBodyUpdate Fields;
            public BusinessRegisterBodyBusinessRegister Register;
        }

        private sealed class CostCodeRecord
        {
            public long Id;
            public long? ParentId;
            public string Code;
            public string Name;
        }

        private sealed class CostCodeRow
        {
            public string Code;
            public long? ParentId;
            public Dictionary<string, IEnumerable<string>> Errors;
            public CostCode Entity;
        }

        private sealed class SeedData
        {
            public User User { get; set; }

            public List<SeedRegion> Regions { get; set; }

            public List<SeedCompany> Companies { get; set; }
        }

        private sealed class SeedRegion
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public List<SubRegion> SubRegions { get; set; } = new List<SubRegion>();
        }

        private sealed class SeedCompany
        {
            public long Id { get; set; }

            public string Name { get; set; }

            public bool ErpIntegrated { get; set; }

            /// <summary>
            /// False when the company has not connected the app; its permissions are then refused.
            /// </summary>
            public bool AppConnected { get; set; } = true;

            public List<SeedTool> Tools { get; set; } = new List<SeedTool>();

            public List<WorkClassification> WorkClassifications { get; set; } = new List<WorkClassification>();

            public List<SeedTemplate> PermissionTemplates { get; set; } = new List<SeedTemplate>();

            public List<StandardCostCodeList> CostCodeLists { get; set; } = new List<StandardCostCodeList>();

            public List<SeedSegment> Segments { get; set; } = new List<SeedSegment>();

            public List<SubmittalStatus> SubmittalStatuses { get; set; } = new List<SubmittalStatus>();

            public List<SubmittalType> SubmittalTypes { get; set; } = new List<SubmittalType>();

            public List<PunchItemType> PunchItemTypes { get; set; } = new List<PunchItemType>();

            public List<SeedTrade> Trades { get; set; } = new List<SeedTrade>();

            public List<SeedProject> Projects { get; set; } = new List<SeedProject>();
        }

        private sealed class SeedProject
        {
            public long Id { get; set; }

            public string Name { get; set; }

            public string Number { get; set; }

            public string TzName { get; set; }

            public bool? AllowManualCalendarEdits { get; set; }

            public List<SeedTool> Tools { get; set; } = new List<SeedTool>();

            public List<User> SubmittalManagers { get; set; } = new List<User>();

            public List<VendorCompact> ResponsibleContractors { get; set; } = new List<VendorCompact>();

            public List<SpecificationSectionDivision> SpecificationSections { get; set; } = new List<SpecificationSectionDivision>();

            public List<PrimeContract> PrimeContracts { get; set; } = new List<PrimeContract>();

            public List<PayApplication> PayApplications { get; set; } = new List<PayApplication>();
        }

        private sealed class SeedTool
        {
            public long Id { get; set; }

            public string Name { get; set; }

            public string AccessLevel { get; set; }
        }

        /// <summary>
        /// A permission template: "project" kind (for project users; ProjectId set when it belongs
        /// to one project) or "company" kind (company-level access).
        /// </summary>
        private sealed class SeedTemplate
        {
            public const string ProjectKind = "project";
            public const string CompanyKind = "company";

            public long Id { get; set; }

            public string Name { get; set; }

            public string Kind { get; set; } = ProjectKind;

            public long? ProjectId { get; set; }

            public string PunchListAccess { get; set; } = "none";
        }

        private sealed class SeedSegment
        {
            public long Id { get; set; }

            public string Name { get; set; }

            public string Type { get; set; }

            public string Structure { get; set; }

            /// <summary>
            /// The projects that use the segment; null for all of the company's projects.
            /// </summary>
            public List<long> ProjectIds { get; set; }
        }

        private sealed class SeedTrade
        {
            public long Id { get; set; }

            public string Name { get; set; }

            public bool Active { get; set; } = true;
        }

        #endregion
    }
}
