/*
 * Checks the import rules without a server or files on disk. Most tests read rows from key=value
 * lines through Read and give the holder small lists of existing data through Validate. Each list
 * is passed as a name followed by its value. They then compare each row's messages with the
 * strings from Found, written as field:key, where a leading W marks a warning. The order of those
 * expected strings counts, because Assert.Equal compares sequences. The later tests run the CSV
 * and Excel transporters and ExcelFile on memory streams to check column order, round trips, and
 * the exceptions for mismatched, legacy, empty or header-only input.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CsvHelper;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Veldalin.Imports;
using Veldalin.Imports.Exceptions;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Transporters;
using Veldalin.Imports.Utilities.Excel;
using Xunit;
using static Imports.Tests.ImportRulesHelper;

namespace Imports.Tests
{
    /// <summary>
    /// The rules the import jobs rest on (jobs 17-19, 22-34): each file type read from a small
    /// CSV, checked by its holder against small lists of existing data, and the file formats.
    /// </summary>
    public class ImportRulesTests
    {
        /// <summary>
        /// One e-mail fills all three staff columns, so a punch row fails on those columns only
        /// where a test writes a different value.
        /// </summary>
        private const string _PUNCH_STAFF = "Punch Item Manager=mo@x.com;Created By=mo@x.com;Final Approver=mo@x.com";

        [Fact]
        public void Users_AreCheckedForFormatDuplicatesTemplatesAndExistingData()
        {
            // Five rows, each built to trip different checks: names matched regardless of case, a
            // new company with a stray employee id, format errors, and two e-mails that differ
            // only in case.
            var rows = Read<ImportUserModel>(
                "First Name=Ann;Last Name=Lee;Email Address=ann@x.com;Permission Template=standard;Company=Acme;Country=usa;State=N.Y.;Work Classification=sitelead;Company Permission Template=Admin",
                "First Name=Bob;Last Name=Ray;Email Address=bob@x.com;Permission Template=Project Manager;Company=NewCo;Is Employee=no;Employee Id=E1;Business Phone Extension=123456789",
                "Last Name=Poe;Email Address=cy@x;Is Employee=maybe;Country=Narnia",
                "First Name=Dee;Last Name=Fox;Email Address=dup@x.com;Permission Template=Nope",
                "First Name=Eve;Last Name=Fox;Email Address=DUP@x.com;Work Classification=Clown");
            object[] lists =
            {
                "listOfExistingPermissions", new[] { ("Standard", 1L, (bool?)false), ("Project Manager", 2L, (bool?)true) },
                "listOfExistingUsersEmailAddresses", new[] { "ANN@x.com" },
                "listOfExistingVendors", new[] { ("Acme ", 5L) },
                "listOfExistingRegionsAndSubregions", new[] { new Region("United States", "US") { Subregions = { new SubRegion("New York", "NY") } } },
                "listOfCompanyExistingPermissions", new[] { ("Admin", 7L) },
                "listOfWorkClassifications", new[] { ("Site Lead", 9L) },
            };

            // With the Update action, an e-mail that already exists warns about overwriting
            // instead of failing.
            Validate(new UserImportsHolder(rows, false, ImportConstants.ImportAction.Update), lists);

            Assert.Equal(new[] { "W Email Address:WarningMessageOverwriteUsers" }, Found(rows[0]));
            // Lower-case standard, usa, N.Y. and sitelead still resolve, to template 1, company
            // template 7 and classification 9. The country and state are written back as the codes
            // US and NY.
            Assert.Equal((1L, 7L, 9L, "US", "NY"), (rows[0].DefaultPermissionTemplateIdCompany, rows[0].CompanyPermissionTemplateId, rows[0].WorkClassificationId, rows[0].Country, rows[0].State));
            // The extension 123456789 is above 99999999. An employee id is given although Is
            // Employee is no, and Project Manager is a project-specific template. NewCo is not in
            // the vendor list, so it warns that a company will be created.
            Assert.Equal(new[] { "Business Phone Extension:Must be a number no greater than 99999999.", "Employee Id:ErrorMessageEmployeeIdIssue",
                "Permission Template:ErrorMessageProjectSpecificPermissionTemplate", "W Company:WarningMessagesCreateCompanies" }, Found(rows[1]));
            // The third row's e-mail is reported twice, and both entries are part of the expected
            // sequence.
            Assert.Equal(new[] { "First Name:ValidationAttributeMessageNotBlank", "Email Address:ValidationAttributeMessageInvalidEmail", "Is Employee:Must be one of: yes, no.",
                "Email Address:ValidationAttributeMessageInvalidEmail", "Country:ErrorMessageUnrecognizedCountry" }, Found(rows[2]));
            // The fourth and fifth e-mails differ only in case and count as the same, so both rows
            // get the duplicate error.
            Assert.Equal(new[] { "Email Address:ErrorMessageDuplicateEmail", "Permission Template:ErrorMessageNonexistantPermissionTemplate" }, Found(rows[3]));
            Assert.Equal(new[] { "Email Address:ErrorMessageDuplicateEmail", "Work Classification:ErrorMessageProblemAssociatingWorkClassification" }, Found(rows[4]));

            // Importing contacts refuses an existing e-mail; a project takes the default template.
            var contact = Read<ImportUserModel>("First Name=Ann;Last Name=Lee;Email Address=ann@x.com;Permission Template=projectmanager");
            // ImportContacts with the flag true refuses an existing e-mail outright.
            // projectmanager, with no space, still matches Project Manager, and its id 2 goes to
            // ProjectPermissionTemplateId.
            Validate(new UserImportsHolder(contact, true, ImportConstants.ImportAction.ImportContacts), lists);
            Assert.Equal(new[] { "Email Address:ErrorMessageOverwriteContact" }, Found(contact[0]));
            Assert.Equal(2L, contact[0].ProjectPermissionTemplateId);
        }

        [Fact]
        public void Vendors_AddRefusesIdsAndKnownNames_UpdateMatchesByIdOrName()
        {
            object[] lists =
            {
                "listOfExistingTrades", new[] { "Concrete" },
                "listOfExistingUsers", new[] { ("pat@acme.com", 50L, "Acme", (long?)5) },
                "listOfExistingVendors", new[] { ("Acme", 5L), ("Twin", 6L), ("Twin", 7L) },
                "listOfExistingCostCodes", new[] { ("01-100", 11L) },
                "listOfExistingRegionsAndSubregions", new Region[0],
            };
            // Under Add: a known vendor name with several bad fields, a row carrying an id, a name
            // shared by two existing vendors, and a new vendor with people checks.
            var added = Read<ImportVendorModel>(
                "Name=Acme;Entity Type=EIN;Entity Id=12-345;Trades=Concrete|Steel;Cost Codes=01-100|99;Authorized Bidder=maybe",
                "Name=Twin;Id=6",
                "Name=Twin;Entity Id=123",
                "Name=Solo;Primary Contact Email Address=pat@acme.com;Default Bid Invitee Email Address=nobody@x.com");

            Validate(new VendorImportsHolder(added, false, ImportConstants.ImportAction.Add), lists);

            // In the first row, Authorized Bidder accepts only yes or no, and the entity id does
            // not fit the EIN form. Steel is a new trade, so it warns. The name already exists
            // under Add, and 99 is not a standard cost code.
            Assert.Equal(new[] { "Authorized Bidder:Must be one of: yes, no.", "Entity Id:ErrorMessageInvalidEIN", "W trades:WarningMessagesCreateTrades",
                "Acme:ErrorMessageOverwriteContact", "Cost Codes:ErrorMessageInvalidStandardCostCode" }, Found(added[0]));
            // The known cost code 01-100 still resolves to 11, although the row has errors.
            Assert.Equal(new[] { 11L }, added[0].CompanyCostCodeIds);
            // Add refuses any row that carries an Id.
            Assert.Equal(new[] { "Id:ErrorMessageVendorIdPresent" }, Found(added[1]));
            // Two existing vendors share this name, so a row without an id is both ambiguous and a
            // duplicate. An entity id without an entity type is refused as well.
            Assert.Equal(new[] { "Entity Type:ErrorMessageUnspecifiedEntityType", "Name:ErrorMessageDuplicateVendorNoId", "Name:ErrorMessageDuplicateVendor" }, Found(added[2]));
            // The invitee e-mail belongs to no user. The primary contact does exist, but it is
            // tied to vendor 5 and not to this new vendor.
            Assert.Equal(new[] { "Default Bid Invitee Email Address:ErrorMessageNonexistantUser", "Primary Contact Email Address:ErrorMessageNonAssociatedUserVendor" }, Found(added[3]));

            var updated = Read<ImportVendorModel>("Name=Acme Corp;Id=5;Primary Contact Email Address=pat@acme.com", "Name=Ghost;Id=77", "Name=acme");

            Validate(new VendorImportsHolder(updated, false, ImportConstants.ImportAction.Update), lists);

            // Id 5 matches an existing vendor, so renaming it warns twice, once for the name and
            // once for the overwrite. The primary contact resolves to 50 because that user belongs
            // to vendor 5.
            Assert.Equal(new[] { "W Name:WarningMessagesOverwriteCompanyNames", "W Name:WarningMessagesOverwriteCompanies" }, Found(updated[0]));
            Assert.Equal(50L, updated[0].PrimaryContactId);
            // Under Update an id that matches no vendor is an error, not a new vendor.
            Assert.Equal(new[] { "Id:ErrorMessageInvalidVendorId" }, Found(updated[1]));
            Assert.Equal(new[] { "W name:WarningMessagesOverwriteCompanies" }, Found(updated[2]));
            // A row with no id matches the existing vendor by name regardless of case and takes
            // its id 5, stored as text.
            Assert.Equal("5", updated[2].Id);
        }

        [Fact]
        public void CostCodes_LinkParentsAndFailGapsOrphansAndTheirChildren()
        {
            // Eleven rows cover a matched code and its child, a new parent and child, a tier gap,
            // an orphan, a blank description, a missing code, and children of each failed row.
            var rows = Read<ImportCostCodeModel>(
                "Cost Code Tier 1=01;Description=Concrete",
                "Cost Code Tier 1=01;Cost Code Tier 2=200;Description=Walls",
                "Cost Code Tier 1=02;Description=Steel",
                "Cost Code Tier 1=02;Cost Code Tier 2=300;Description=Beams",
                "Cost Code Tier 1=03;Cost Code Tier 3=500;Description=Gap",
                "Cost Code Tier 1=04;Cost Code Tier 2=410;Description=Orphan",
                "Cost Code Tier 1=04;Cost Code Tier 2=410;Cost Code Tier 3=411;Description=Under orphan",
                "Cost Code Tier 1=05",
                "Cost Code Tier 1=05;Cost Code Tier 2=510;Description=Under blank",
                "Description=No code",
                "Cost Code Tier 1=03;Cost Code Tier 3=500;Cost Code Tier 4=510;Description=Under gap");
            var holder = new CostCodeImportsHolder(rows, false);

            // Code 01 exists with server id 100.
            Validate(holder, "listOfExistingCostCodes", new[] { ("01", "01", (long?)null, 100L), ("100", "01-100", (long?)100, 101L) });

            // A match with an existing code is reported as a warning, and the row takes the server
            // id on the next line.
            Assert.Equal(new[] { "W Cost Code:ErrorMessageCostCodeAlreadyExists" }, Found(rows[0]));
            Assert.Equal(100L, rows[0].ServerId);
            // 01-200 links to the existing 01 through that code's server id 100 and has no
            // messages.
            Assert.Equal((100L, 0), (rows[1].ParentId, Found(rows[1]).Length));
            // 02 is new, so 02-300 is attached to it as a child object and has no ParentId of its
            // own.
            Assert.Equal(new[] { rows[3] }, rows[2].Children);
            Assert.Equal((null, 0), (rows[3].ParentId, Found(rows[3]).Length));
            // 03 with tier 3 but no tier 2 leaves a gap, which breaks the filled-from-left rule.
            Assert.Equal(new[] { "Cost Code:ErrorMessagesMustBeFilledFullyFromLeft" }, Found(rows[4]));
            // Neither the file nor the server has a tier-1 row for 04, so 04-410 is an orphan, and
            // 04-410-411 on the next line fails with it.
            Assert.Equal(new[] { "Parent Invalid:ErrorMessageParentCostCodeInvalid" }, Found(rows[5]));
            Assert.Equal(new[] { "Parent Invalid:ErrorMessageParentCostCodeInvalid" }, Found(rows[6]));
            // 05 has no description, so it fails, and 05-510 under it fails with a parent error.
            Assert.Equal(new[] { "Description:ValidationAttributeMessageNotBlank" }, Found(rows[7]));
            Assert.Equal(new[] { "Parent Invalid:ErrorMessageParentCostCodeInvalid" }, Found(rows[8]));
            // A row with no tier 1 gets the missing-code message, not the gap message.
            Assert.Equal(new[] { "Cost Code Tier 1:MissingCostCodeMessage" }, Found(rows[9]));
            // The last row has its own gap and also sits under the gapped 03 row, so it carries
            // both errors in that order.
            Assert.Equal(new[] { "Cost Code:ErrorMessagesMustBeFilledFullyFromLeft", "Parent Invalid:ErrorMessageParentCostCodeInvalid" }, Found(rows[10]));
            // Every row from index 4 on has an error and only row 0 has a warning; both holder
            // lists keep the rows in file order.
            Assert.Equal(rows.Skip(4).Cast<BaseImportModel>(), holder.ImportsWithErrors);
            Assert.Equal(new BaseImportModel[] { rows[0] }, holder.ImportsWithWarnings);
        }

        [Fact]
        public void TieredSegments_MatchExistingPathsAndFailOrphansAndTheirChildren()
        {
            var rows = Read<ImportSegmentItemTieredModel>(
                "Level 1=A;Description=Alpha",
                "Level 1=A;Level 2=B;Description=Beta",
                "Level 1=C;Level 2=D;Description=Orphan",
                "Level 1=C;Level 2=D;Level 3=E;Description=Under orphan",
                "Level 1=A;Level 3=F;Description=Gap",
                "Level 1=A;Level 3=F;Level 4=G;Description=Under gap");

            // Tiered segments follow the same tier rules as cost codes, using Level columns; A
            // exists with id 1.
            Validate(new CustomSegmentsTieredHolder(rows, true), "listOfCustomTieredSegments", new[] { ("A", "A", (long?)null, 1L) });

            Assert.Equal(new[] { "W Code:ErrorMessageCustomSegmentAlreadyExists" }, Found(rows[0]));
            // A takes server id 1, and A-B links to it as its parent.
            Assert.Equal((1L, 1L), (rows[0].ServerId, rows[1].ParentId));
            Assert.Empty(Found(rows[1]));
            // No row or existing item is C alone, so C-D is an orphan and its child on the next
            // line fails too.
            Assert.Equal(new[] { "Parent Invalid:ErrorMessageParentCostCodeInvalid" }, Found(rows[2]));
            Assert.Equal(new[] { "Parent Invalid:ErrorMessageParentCostCodeInvalid" }, Found(rows[3]));
            Assert.Equal(new[] { "Code:ErrorMessagesMustBeFilledFullyFromLeft" }, Found(rows[4]));
            Assert.Equal(new[] { "Code:ErrorMessagesMustBeFilledFullyFromLeft", "Parent Invalid:ErrorMessageParentCostCodeInvalid" }, Found(rows[5]));
        }

        [Fact]
        public void FlatSegments_WarnWhenTheDescriptionNamesAnExistingItem()
        {
            var rows = Read<ImportSegmentItemFlatModel>("Code=C1;Description=concrete", "Code=C2;Description=Steel", "Description=No code");

            // Description matching ignores case: concrete matches the existing Concrete and draws
            // the already-exists warning.
            Validate(new CustomSegmentsFlatHolder(rows, false), "listOfCustomFlatSegments", new[] { ("1", "Concrete") });

            Assert.Equal(new[] { "W Description:ErrorMessageCustomSegmentAlreadyExists" }, Found(rows[0]));
            Assert.Empty(Found(rows[1]));
            // A row without a code gets the not-blank error.
            Assert.Equal(new[] { "Code:ValidationAttributeMessageNotBlank" }, Found(rows[2]));
        }

        [Fact]
        public void Locations_DropDuplicatesAddMissingParentsAndFailBadTiers()
        {
            var rows = Read<ImportLocationModel>(
                "Tier 1=Site;Tier 2=Floor 1",
                "Tier 1=Site;Tier 2=Floor 1",
                "Tier 1=Yard;Tier 2=Shed;Tier 3=Bay",
                "Tier 1=Site;Tier 3=Room",
                "Tier 1=Site;Tier 2=Ga>te",
                "Tier 1=Site;Tier 2=Ga>te;Tier 3=Post",
                "Tier 1=Site;Tier 3=Room;Tier 4=Desk");
            // Unlike the other holders, this one is built from the rows alone.
            var holder = new LocationImportsHolder(rows);

            Validate(holder, "listOfExistingProjectLocations", new[] { (1L, "site", "Site", (long?)null) });

            // Imports is rebuilt from the file's seven rows. The duplicate Site>Floor 1 is
            // dropped, each gap is filled with Missing location, and the missing parents Yard>Shed
            // and Yard are appended, which gives eight entries.
            Assert.Equal(new[] { "Site>Floor 1", "Yard>Shed>Bay", "Site>Missing location>Room", "Site>Ga>te", "Site>Ga>te>Post", "Site>Missing location>Room>Desk", "Yard>Shed", "Yard" },
                holder.Imports.Select(location => location.FullLocation));
            // Floor 1's parent is the existing site, matched regardless of case, with id 1.
            Assert.Equal(1L, holder.Imports[0].ParentId);
            // Index 2 holds the gapped row because dropping the duplicate moved every later row up
            // by one.
            Assert.Equal(new[] { "Location:ErrorMessagesMustBeFilledFullyFromLeft" }, Found(holder.Imports[2]));
            // A > inside a tier name is refused, since > is what joins the tiers in a path.
            Assert.Equal(new[] { "Tier 2:ValidationAttributeMessageInvalidLocationName" }, Found(holder.Imports[3]));
            // Ga>te>Post fails on its own tier-2 name and again for sitting under the invalid
            // Ga>te row.
            Assert.Equal(new[] { "Tier 2:ValidationAttributeMessageInvalidLocationName", "Parent Invalid:ErrorMessageParentLocationInvalid" }, Found(holder.Imports[4]));
            // The Desk row fails on its own gap and again for sitting under the gapped Room row.
            Assert.Equal(new[] { "Location:ErrorMessagesMustBeFilledFullyFromLeft", "Parent Invalid:ErrorMessageParentLocationInvalid" }, Found(holder.Imports[5]));
        }

        [Fact]
        public void Submittals_ResolveIdsAndReportWhatDoesNotExist()
        {
            var rows = Read<ImportSubmittalModel>(
                "Submittal Number=1;Submittal Manager=sam@x.com;Submittal Spec Section Number=033000;Package Number=P1;Package Title=Concrete;Location=site",
                "Submittal Number=2;Submittal Manager=nobody@x.com;Location=Mars;Submittal Status=Weird;Submittal Type=memo;Spec Section Area=Area Z;Package Title=Orphan;Received Date=31/12/2024",
                "Submittal Manager=sam@x.com;Package Number=P9;Package Title=New");

            Validate(new SubmittalImportsHolder(rows),
                "listOfExistingUsersEmailAddresses", new[] { ("sam@x.com", 3L) },
                "listOfExistingSpecificationSections", new[] { ("03 30 00", 30L) },
                "listofExistingSubmittalPackages", new[] { ("P1", "Concrete", (long?)30, 40L) },
                "listOfExistingProjectLocations", new[] { (1L, "Site") },
                "listOfPotentialResponsibleContractors", new[] { ("Acme", 5L) },
                "listOfExistingSubmittalStatuses", new[] { (1L, "Open") },
                "listOfExistingSubmittalTypes", new[] { ("Shop Drawing", "shop_drawing") },
                "listOfSpecificationAreas", new[] { "Area A" },
                "listOfSpecAreaSectionByLabel", new[] { ("Area A", "033000") });

            Assert.Empty(Found(rows[0]));
            // The spec section 033000 matches 03 30 00 despite the spaces, the package resolves to
            // 40, and site matches Site regardless of case.
            Assert.Equal((3L, 30L, 40L, 1L), (rows[0].SubmittalManagerId, rows[0].SubmittalSpecSectionId, rows[0].PackageId, rows[0].LocationId));
            // The second row collects one message per check. These are a day-first received date,
            // an unknown manager, location, status and type, and an area missing from the area
            // list. Last comes a package title given without a package number.
            Assert.Equal(new[] { "Received Date:ValidationAttributeMessageInvalidDateFormat", "Submittal Manager:ErrorMessageInvalidUser", "Location:ErrorMessageLocationMustExist",
                "Submittal Status:ErrorMessageSubmittalStatusMustExist", "Submittal Type:ErrorMessageSubmittalTypeMustExist", "Area Spec:AreaDoesNotExist",
                "Package Number:ErrorMessagePackageNumberRequiredIfPackageTitlePresent" }, Found(rows[1]));
            // A missing submittal number is an error, and the unknown package P9 warns that it
            // will be created.
            Assert.Equal(new[] { "Submittal Number:ValidationAttributeMessageNotBlank", "W Package Number:WarningMessagesCreatePackages" }, Found(rows[2]));
        }

        [Fact]
        public void Punch_ChecksImpactsPeopleAndRepeatedNumbers()
        {
            var rows = Read<ImportPunchModel>(
                $"Item Name=Leak;Punch Item Number=7;{_PUNCH_STAFF};Assigned To=al@x.com|zed@x.com;Trade=concrete;Punch Item Type=Safety;Cost Code=01-100;Schedule Impact=yes_known",
                $"Item Name=Crack;Punch Item Number=8;{_PUNCH_STAFF};Priority=High;Cost Impact Amount=1.5;Punch Item Type=Nope;Assigned To=al@x.com,zed@x.com",
                $"Item Name=A;Punch Item Number=9;{_PUNCH_STAFF};Schedule Impact Days=1.5",
                $"Item Name=B;Punch Item Number=9;Punch Item Manager=ann@x.com;Created By=mo@x.com;Final Approver=mo@x.com",
                $"Item Name=Big;Punch Item Number=3000000000;{_PUNCH_STAFF}");

            Validate(new PunchImportsHolder(rows),
                "listOfPunchItemTypes", new[] { ("Safety", 1L) },
                "listOfExistingTrades", new[] { ("Concrete", 2L) },
                "listOfPotentialPunchItemAssigness", new[] { ("al@x.com", 3L) },
                "listOfPotentialPunchItemManagers", new[] { ("mo@x.com", 4L) },
                "listOfExistingProjectCostCodes", new[] { ("100", "01-100", 5L) },
                "listOfPotentialCreators", new[] { ("mo@x.com", 4L) },
                "listOfPotentialFinalApprovers", new[] { ("mo@x.com", 4L) },
                "listOfPunchItems", new[] { ("Old", 7) });

            // yes_known needs Schedule Impact Days, the second assignee is not a possible
            // assignee, and number 7 already exists among the punch items.
            Assert.Equal(new[] { "Schedule Impact Days:ErrorMessageScheduleImpactDaysNeeded", "zed@x.com:ErrorMessageInvalidAssignee", "W Punch Item Number:WarningMessageExistingPunchItemNumber" }, Found(rows[0]));
            // The values that did match still resolve to their ids, although the row has errors.
            Assert.Equal((3L, 2L, 1L, 5L, 4L), (rows[0].AssigneeIds.Single().Value, rows[0].TradeId.Value, rows[0].PunchItemTypeId.Value, rows[0].CostCodeId.Value, rows[0].FinalApproverId.Value));
            // Assignees joined with a comma are read as one e-mail. That fails the e-mail format
            // and is reported whole as an invalid assignee, because only | splits the list.
            Assert.Equal(new[] { "Assigned To:ValidationAttributeMessageInvalidEmail", "Priority:Must be one of: low, medium, high.", "Punch Item Type:ErrorMessageInvalidPunchItemType",
                "al@x.com,zed@x.com:ErrorMessageInvalidAssignee" }, Found(rows[1]));
            // 1.5 days is not a whole number. Number 9 appears on two rows, and both get the
            // repeated-number warning.
            Assert.Equal(new[] { "Schedule Impact Days:ValidationAttributeMessageInvalidWholeNumber", "W Punch Item Number:WarningMessageExistingPunchItemNumber" }, Found(rows[2]));
            // The fourth row's manager is not among the possible managers, which is an error
            // beside the warning.
            Assert.Equal(new[] { "W Punch Item Number:WarningMessageExistingPunchItemNumber", "Punch Item Manager:ErrorMessageInvalidPunchItemManager" }, Found(rows[3]));
            // 3000000000 is above the 32-bit int maximum of 2147483647, yet it raises no message
            // and stays as text.
            Assert.Equal((0, "3000000000"), (Found(rows[4]).Length, rows[4].PunchItemNumber));
        }

        [Fact]
        public void Contacts_RefuseDuplicatesExistingPeopleAndStrayEmployeeIds()
        {
            var rows = Read<ImportContactModel>(
                "First Name=Ann;Last Name=Lee;Is Employee=yes;Employee Id=E1",
                "First Name=Bob;Last Name=Ray;Is Employee=no;Employee Id=E2;Work Classification=Clown",
                "First Name=Cy;Last Name=Doe",
                "First Name=Cy;Last Name=Doe",
                "First Name=Dee;Last Name=Fox;Work Classification=site lead");

            Validate(new ContactImportsHolder(rows), "listOfPeople", new[] { ("Ann", "Lee", "E1") }, "listOfWorkClassifications", new[] { ("Site Lead", 9L) });

            // The existing list already holds the first row's name and employee id.
            Assert.Equal(new[] { "First Name:ErrorMessageDuplicatePerson" }, Found(rows[0]));
            // An employee id is given although Is Employee is no, and the classification matches
            // no list entry.
            Assert.Equal(new[] { "Employee Id:ErrorMessageEmployeeIdIssue", "Work Classification:ErrorMessageProblemAssociatingWorkClassification" }, Found(rows[1]));
            // The second copy of the same name is the one checked, and its duplicate message is
            // reported on Employee Id.
            Assert.Equal(new[] { "Employee Id:ErrorMessageDuplicatePerson" }, Found(rows[3]));
            // site lead matches Site Lead regardless of case and resolves to 9 with no message.
            Assert.Equal((0, 9L), (Found(rows[4]).Length, rows[4].WorkClassificationId));
        }

        [Fact]
        public void Schedule_AddRefusesIds_UpdateOverwritesByIdOrName_ParentsAndResourcesAreResolved()
        {
            var rows = Read<ImportScheduleModel>(
                "Task Name=Build;Task Type=Task;Start Datetime=03/14/2024 13:30;Resources=Crane,Crew;Percent Complete=50",
                "Task Name=Frame;Task Type=phase;Start Datetime=tomorrow;Parent Name=Build;Percent Complete=150;Id=12",
                "Task Name=Roof;Start Datetime=3/14/2024;Parent Name=Ghost",
                "Task Name=Tile;Start Datetime=3/14/2024 1:30 PM;Parent Name=Roof",
                "Task Name=Paint;Start Datetime=03/14/2024 01:30 PM -05:00;Parent Name=site work");
            object[] lists = { "listOfScheduleTasks", new[] { (20L, "Site Work"), (21L, "Pour") }, "listOfScheduleResources", new[] { (8L, "crane", "u1") } };

            // The Add action, with null as the third argument.
            Validate(new ScheduleImportsHolder(rows, ImportConstants.ImportAction.Add, null), lists);

            Assert.Empty(Found(rows[0]));
            // Of Crane,Crew only Crane resolves, matching crane regardless of case; Crew is simply
            // absent from ResourceIds, since the row has no messages.
            Assert.Equal(new[] { "Crane" }, rows[0].ResourceIds.Keys);
            // Frame names Build, a row in the same file, as its parent, so it becomes Build's
            // child object and keeps a null ParentId.
            Assert.Equal((8L, rows[1], (long?)null), (rows[0].ResourceIds["Crane"], rows[0].Children.Single(), rows[1].ParentId));
            // phase is neither task nor milestone, tomorrow is no date, 150 is outside the percent
            // range, and Add refuses an Id.
            Assert.Equal(new[] { "Task Type:Must be one of: task, milestone.", "Start Datetime:ValidationAttributeMessageInvalidDateTimeFormat",
                "Percent Complete:ValidationAttributeMessageInvalidPercent", "Id:ErrorMessageScheduleIdPresent" }, Found(rows[1]));
            // Ghost is neither a row in the file nor an existing task.
            Assert.Equal(new[] { "Parent Name:ErrorMessageParentScheduleTaskInvalid" }, Found(rows[2]));
            // Tile's parent Roof is itself invalid, so Tile fails too.
            Assert.Equal(new[] { "Parent Name:ErrorMessageParentScheduleTaskInvalid" }, Found(rows[3]));
            // site work matches the existing Site Work regardless of case and takes id 20; the
            // start date with an offset is accepted.
            Assert.Equal((0, 20L), (Found(rows[4]).Length, rows[4].ParentId.Value));

            var updates = Read<ImportScheduleModel>("Task Name=site work;Start Datetime=3/14/2024", "Task Name=Poured;Start Datetime=3/14/2024;Id=21", "Task Name=New;Start Datetime=3/14/2024");

            Validate(new ScheduleImportsHolder(updates, ImportConstants.ImportAction.Update, null), lists);

            // Update matches a task by name regardless of case and writes its id 20 back as text,
            // as the next assertion checks.
            Assert.Equal(new[] { "W Task Name:WarningMessageOverwriteScheduleTask" }, Found(updates[0]));
            // Id 21 matches the existing task, so giving it another name warns about overwriting
            // it.
            Assert.Equal(new[] { "W Task Name:WarningMessageOverwriteScheduleTask" }, Found(updates[1]));
            // A name and id that match nothing get no message and an empty Id.
            Assert.Equal(("20", 0, ""), (updates[0].Id, Found(updates[2]).Length, updates[2].Id));
        }

        [Fact]
        public async Task Xlsx_ExportedByTheExcelTransporterIsReadBackIntoRows()
        {
            // Submittals declare Spec Section Area before Submittal Status but index it last.
            var rows = Read<ImportSubmittalModel>("Submittal Title=Shop drawings, east;Spec Section Area=North;Submittal Status=Open", "Submittal Title=12;Submittal Status=Draft");
            var file = new MemoryStream();

            // The workbook is exported into one stream and imported back from a copy of its bytes.
            await new ExcelTransporter().ExportAsync(file, rows);
            var read = new ExcelTransporter().Import<ImportSubmittalModel>(new MemoryStream(file.ToArray()));

            // The comma in the title survives the round trip, and the area the second row leaves
            // out reads back as an empty string.
            Assert.Equal(new[] { ("Shop drawings, east", "North", "Open"), ("12", "", "Draft") }, read.Select(row => (row.SubmittalTitle, row.SpecSectionArea, row.SubmittalStatus)));
            // A number is written as an inline string, which Excel reads from its own element.
            var cells = SpreadsheetDocument.Open(new MemoryStream(file.ToArray()), false).WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>();
            // Because of ?., a cell without an InlineString child gives null and fails the
            // comparison without throwing.
            Assert.Equal("12", cells.Single(cell => cell.DataType.Value == CellValues.InlineString && cell.InnerText == "12").InlineString?.InnerText);
        }

        [Fact]
        public async Task Xlsx_FormulaCellsAreReadAsTheirValues()
        {
            // Excel keeps the CSV export's ="01" as a formula cell with its value when saved as xlsx.
            var exported = new MemoryStream();
            await new ExcelTransporter().ExportAsync(exported, Read<ImportCostCodeModel>("Cost Code Tier 1=01;Description=Steel"));
            var file = new MemoryStream();
            // The bytes are copied into a growable stream, because a MemoryStream built on an
            // array cannot grow, and the document is edited here.
            new MemoryStream(exported.ToArray()).CopyTo(file);
            using (var document = SpreadsheetDocument.Open(file, true))
            {
                // A2 is the first data row's first column, which holds Cost Code Tier 1.
                var cell = document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().Single(c => c.CellReference.Value == "A2");
                // The inline text is replaced by a formula with its cached value, typed as String.
                cell.InlineString = null;
                cell.Append(new CellFormula("\"01\""), new CellValue("01"));
                cell.DataType = CellValues.String;
            }

            var read = new ExcelTransporter().Import<ImportCostCodeModel>(new MemoryStream(file.ToArray()));

            // The importer takes the cached value, so the leading zero of 01 survives.
            Assert.Equal("01", read.Single().Division1);
        }

        [Fact]
        public async Task XlsxExport_WritesUploadErrorsInTheirOwnColumn()
        {
            var rows = Read<ImportCostCodeModel>("Cost Code Tier 1=01;Description=Steel");
            // The upload error is added by hand and exported with ErrorType.UploadError.
            rows[0].ErrorMessages.Add(new UploadErrorMessage("Code", "taken"));
            var file = new MemoryStream();

            await new ExcelTransporter().ExportAsync(file, rows, ErrorType.UploadError);

            var sheet = ExcelFile.Open(new MemoryStream(file.ToArray()));
            // The upload errors column comes after the model's own headers.
            Assert.Equal("upload errors", sheet.Headers.Last());
            // Each message is written as its field, a colon and the message text.
            Assert.Equal("Code: taken", sheet[0]["upload errors"].Data);
        }

        [Fact]
        public async Task CsvExport_WritesErrorWarningAndUploadErrorColumnsAfterTheData()
        {
            var rows = Read<ImportCostCodeModel>("Cost Code Tier 1=01;Description=Concrete", "Cost Code Tier 1=1;Description=Steel");
            // Row 0 gets a warning and an error; row 1 gets only an upload error.
            rows[0].ErrorMessages.Add(new OverwriteCostCodeWarningMessage("Cost Code", "01"));
            rows[0].ErrorMessages.Add(new ErrorMessage("Description", ErrorType.Error, "bad"));
            rows[1].ErrorMessages.Add(new UploadErrorMessage("Code", "taken"));
            var file = new MemoryStream();

            await new CSVTransporter().ExportAsync(file, rows, ErrorType.Error | ErrorType.Warning | ErrorType.UploadError);

            var csv = new CsvReader(new StreamReader(new MemoryStream(file.ToArray())), System.Globalization.CultureInfo.InvariantCulture);
            // The formula that keeps a leading zero for Excel is quoted inside, which is no CSV quoting.
            csv.Configuration.BadDataFound = null;
            csv.Read();
            csv.ReadHeader();
            // The three message columns follow the model's headers, in the order errors, warnings,
            // upload errors.
            Assert.Equal(BaseImportModel.GetHeaderNames<ImportCostCodeModel>().Concat(new[] { "errors", "warnings", "upload errors" }), csv.Context.HeaderRecord);
            csv.Read();
            // 01 is written as the formula ="01", the error and the warning land in their own
            // columns, and the upload errors cell is empty.
            Assert.Equal(new[] { "=\"01\"", "Concrete", "Description: bad", "Cost Code: " + rows[0].ErrorMessages[0].Message, "" },
                new[] { csv.GetField("Cost Code Tier 1"), csv.GetField("Description"), csv.GetField("errors"), csv.GetField("warnings"), csv.GetField("upload errors") });
            csv.Read();
            // 1 has no leading zero, so it is written plain. Row 1's upload error shows in the
            // errors column as well as in upload errors.
            Assert.Equal(new[] { "1", "Code: taken", "", "Code: taken" }, new[] { csv.GetField("Cost Code Tier 1"), csv.GetField("errors"), csv.GetField("warnings"), csv.GetField("upload errors") });
        }

        [Fact]
        public void HeaderMismatch_IsThrownForOtherColumnsOrAnotherOrder()
        {
            string csv = Csv<ImportSegmentItemFlatModel>("Code=C1;Description=Steel");

            var reordered = Assert.Throws<HeaderMismatchException>(() => ReadCsv<ImportSegmentItemFlatModel>(csv.Replace("Code,Description", "Description,Code")));
            var extra = Assert.Throws<HeaderMismatchException>(() => ReadCsv<ImportSegmentItemFlatModel>(csv.Replace("Code,Description", "Code,Description,Notes")));

            // For the swapped header the exception carries the expected and actual first column;
            // for the extra column both values are empty strings.
            Assert.Equal(("Code", "Description"), (reordered.ExpectedValue, reordered.ActualValue));
            Assert.Equal(("", ""), (extra.ExpectedValue, extra.ActualValue));
        }

        [Fact]
        public void LegacyCostCodeHeaders_AreReportedBeforeAnyMismatch()
        {
            // The legacy header is recognised despite its surrounding spaces and lower case. The
            // exception gives the expected name in its proper case and the raw header as the
            // actual value.
            var legacy = Assert.Throws<LegacyCostCodeHeadersException>(() => ReadCsv<ImportCostCodeModel>(" cost code level 1 ,Description\n01,Concrete"));

            Assert.Equal(("Cost Code Level 1", " cost code level 1 "), (legacy.ExpectedValue, legacy.ActualValue));
        }

        [Fact]
        public void XlsxSave_ReturnsTheWholeWorkbookFromItsStart()
        {
            var sheet = new ExcelSheet();
            sheet.AddHeader("Code");
            var copy = new MemoryStream();

            // CopyTo copies from the stream's current position, so this passes only when Save
            // returns the stream positioned at its start.
            ExcelFile.Save(sheet).CopyTo(copy);

            Assert.Equal(new[] { "Code" }, ExcelFile.Open(copy).Headers);
        }

        [Fact]
        public void HeadersMissing_IsThrownForAnEmptySheet()
        {
            Stream emptySheet = ExcelFile.Save(new ExcelSheet());

            // A workbook with no header row is refused before any row is read.
            Assert.Throws<HeadersMissingException>(() => new ExcelTransporter().Import<ImportCostCodeModel>(emptySheet));
        }

        [Fact]
        public async Task NoImportData_IsThrownForASheetWithHeadersOnly()
        {
            var file = new MemoryStream();
            // Exporting no rows writes only the header row, which the importer refuses as having
            // no data.
            await new ExcelTransporter().ExportAsync(file, new ImportCostCodeModel[0]);

            Assert.Throws<NoImportDataException>(() => new ExcelTransporter().Import<ImportCostCodeModel>(new MemoryStream(file.ToArray())));
        }
    }
}
