// Stands in for the Veldalin SDK and service: the client and its managers, answered by one
// in-memory VeldalinStore instead of the Veldalin service.
using Veldalin.Api.Config;
using Veldalin.Api.Managers;

namespace Veldalin.Api
{
    /// <summary>
    /// The Veldalin API client: one manager per area of the API.
    /// </summary>
    public interface IVeldalinClient
    {
        VeldalinConfig Config { get; }
        Auth Auth { get; }
        Me Me { get; }
        Companies Companies { get; }
        CompanyUsers CompanyUsers { get; }
        Projects Projects { get; }
        ProjectConfigurations ProjectConfigurations { get; }
        Permissions Permissions { get; }
        PermissionTemplates PermissionTemplates { get; }
        PermissionTemplateAssignments PermissionTemplateAssignments { get; }
        Users Users { get; }
        Vendors Vendors { get; }
        Trades Trades { get; }
        BusinessRegisters BusinessRegisters { get; }
        Regions Regions { get; }
        WorkClassifications WorkClassifications { get; }
        CostCodes CostCodes { get; }
        Locations Locations { get; }
        People People { get; }
        Segments Segments { get; }
        SegmentItems SegmentItems { get; }
        ScheduleTasks ScheduleTasks { get; }
        ScheduleResources ScheduleResources { get; }
        ScheduleIntegrations ScheduleIntegrations { get; }
        Files Files { get; }
        Submittals Submittals { get; }
        SubmittalPackages SubmittalPackages { get; }
        SpecificationSections SpecificationSections { get; }
        PunchItems PunchItems { get; }
        PunchItemTypes PunchItemTypes { get; }
        PrimeContracts PrimeContracts { get; }
        PayApplications PayApplications { get; }
        Analytics Analytics { get; }
    }

    /// <summary>
    /// A client whose calls are answered by a <see cref="VeldalinStore"/>: the process-wide
    /// <see cref="VeldalinStore.Current"/>, or the store given to the constructor.
    /// </summary>
    public class VeldalinClient : IVeldalinClient
    {
        public VeldalinClient(VeldalinConfig config)
            : this(config, VeldalinStore.Current)
        {
        }

        public VeldalinClient(VeldalinConfig config, VeldalinStore store)
        {
            Config = config;
            var session = new ClientSession();
            Auth = new Auth(store, session);
            Me = new Me(store);
            Companies = new Companies(store);
            CompanyUsers = new CompanyUsers(store);
            Projects = new Projects(store);
            ProjectConfigurations = new ProjectConfigurations(store);
            Permissions = new Permissions(store);
            PermissionTemplates = new PermissionTemplates(store);
            PermissionTemplateAssignments = new PermissionTemplateAssignments(store);
            Users = new Users(store);
            Vendors = new Vendors(store);
            Trades = new Trades(store);
            BusinessRegisters = new BusinessRegisters(store);
            Regions = new Regions(store);
            WorkClassifications = new WorkClassifications(store);
            CostCodes = new CostCodes(store);
            Locations = new Locations(store);
            People = new People(store);
            Segments = new Segments(store);
            SegmentItems = new SegmentItems(store);
            ScheduleTasks = new ScheduleTasks(store);
            ScheduleResources = new ScheduleResources(store);
            ScheduleIntegrations = new ScheduleIntegrations(store);
            Files = new Files(store);
            Submittals = new Submittals(store);
            SubmittalPackages = new SubmittalPackages(store);
            SpecificationSections = new SpecificationSections(store);
            PunchItems = new PunchItems(store);
            PunchItemTypes = new PunchItemTypes(store);
            PrimeContracts = new PrimeContracts(store);
            PayApplications = new PayApplications(store);
            Analytics = new Analytics(store);
        }

        public VeldalinConfig Config { get; }
        public Auth Auth { get; }
        public Me Me { get; }
        public Companies Companies { get; }
        public CompanyUsers CompanyUsers { get; }
        public Projects Projects { get; }
        public ProjectConfigurations ProjectConfigurations { get; }
        public Permissions Permissions { get; }
        public PermissionTemplates PermissionTemplates { get; }
        public PermissionTemplateAssignments PermissionTemplateAssignments { get; }
        public Users Users { get; }
        public Vendors Vendors { get; }
        public Trades Trades { get; }
        public BusinessRegisters BusinessRegisters { get; }
        public Regions Regions { get; }
        public WorkClassifications WorkClassifications { get; }
        public CostCodes CostCodes { get; }
        public Locations Locations { get; }
        public People People { get; }
        public Segments Segments { get; }
        public SegmentItems SegmentItems { get; }
        public ScheduleTasks ScheduleTasks { get; }
        public ScheduleResources ScheduleResources { get; }
        public ScheduleIntegrations ScheduleIntegrations { get; }
        public Files Files { get; }
        public Submittals Submittals { get; }
        public SubmittalPackages SubmittalPackages { get; }
        public SpecificationSections SpecificationSections { get; }
        public PunchItems PunchItems { get; }
        public PunchItemTypes PunchItemTypes { get; }
        public PrimeContracts PrimeContracts { get; }
        public PayApplications PayApplications { get; }
        public Analytics Analytics { get; }
    }
}
