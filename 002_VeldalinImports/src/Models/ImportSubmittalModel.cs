/*
 * Holds one row of a submittal import, covering a package, the submittal within it, and its dates,
 * people and review times as text columns. Every column setter passes its value through
 * CharacterFixer.CleanString before storing it in a private field, so the getters return cleaned
 * text. HeaderName gives each column a title and an index from 0 to 21, and declaration order does
 * not follow those indices. Beside several text columns sit nullable long properties with no
 * attributes, which start as null and leave room for ids of the package, spec sections, manager,
 * status, location and contractor.
 */
using System;
using Veldalin.Imports.Attributes;
using Veldalin.Imports.Attributes.Validations;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// Imports.Csv.Model for Import Submittals
    /// </summary>
    /// <seealso cref="Veldalin.Imports.Models.BaseImportModel" />
    public class ImportSubmittalModel : BaseImportModel
    {
        /// <summary>
        /// Backing fields for the cleaned column values. All start as null, unlike
        /// _specSectionArea, which starts empty.
        /// </summary>
        private string _packageSpecSectionNumber;
        private string _packageTitle;
        private string _packageSpecSectionDescription;
        private string _packageNumber;
        private string _submittalTitle;
        private string _submittalSpecSectionNumber;
        private string _submittalSpecSectionDescription;
        private string _submittalNumber;
        private string _description;
        private string _submittalManager;
        private string _receivedDate;
        private string _submittalType;
        private string _submittalStatus;
        private string _location;
        private string _responsibleContractor;
        private string _issueDate;
        private string _submitByDate;
        private string _requiredOnSiteDate;
        private string _leadTime;
        private string _designTeamReviewTime;
        private string _internalReviewTime;

        /// <summary>
        /// Package Title has index 0 although its field is declared after the Package Spec Section
        /// Number field. The HeaderName index, not member order, gives the column number.
        /// </summary>
        [HeaderName("Package Title", 0)]
        [AllCharactersValid]
        public string PackageTitle
        {
            get => _packageTitle;
            set => _packageTitle = Utilities.CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Id partner for the package spec section. It has no attribute, so it is not one of the 22
        /// columns, and it starts as null.
        /// </summary>
        public long? PackageSpecSectionId { get; set; }

        [HeaderName("Package Spec Section Number", 1)]
        [AllCharactersValid]
        public string PackageSpecSectionNumber
        {
            get => _packageSpecSectionNumber;
            set => _packageSpecSectionNumber = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Package Spec Section Description", 2)]
        [AllCharactersValid]
        public string PackageSpecSectionDescription
        {
            get => _packageSpecSectionDescription;
            set => _packageSpecSectionDescription = Utilities.CharacterFixer.CleanString(value);
        }

        public long? PackageId { get; set; }

        [HeaderName("Package Number", 3)]
        [AllCharactersValid]
        public string PackageNumber
        {
            get => _packageNumber;
            set => _packageNumber = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Submittal Title", 4)]
        [AllCharactersValid]
        public string SubmittalTitle
        {
            get => _submittalTitle;
            set => _submittalTitle = Utilities.CharacterFixer.CleanString(value);
        }

        public long? SubmittalSpecSectionId { get; set; }

        [HeaderName("Submittal Spec Section Number", 5)]
        [AllCharactersValid]
        public string SubmittalSpecSectionNumber
        {
            get => _submittalSpecSectionNumber;
            set => _submittalSpecSectionNumber = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Submittal Spec Section Description", 6)]
        [AllCharactersValid]
        public string SubmittalSpecSectionDescription
        {
            get => _submittalSpecSectionDescription;
            set => _submittalSpecSectionDescription = Utilities.CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Submittal Number and Submittal Manager are the only columns marked NotBlank. Every other
        /// column may be empty.
        /// </summary>
        [HeaderName("Submittal Number", 7)]
        [NotBlank]
        [AllCharactersValid]
        public string SubmittalNumber
        {
            get => _submittalNumber;
            set => _submittalNumber = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Description", 8)]
        [AllCharactersValid]
        public string Description
        {
            get => _description;
            set => _description = Utilities.CharacterFixer.CleanString(value);
        }

        public long? SubmittalManagerId { get; set; }

        /// <summary>
        /// Carries ValidSingleEmail besides NotBlank and AllCharactersValid, the only email check
        /// in this model.
        /// </summary>
        [HeaderName("Submittal Manager", 9)]
        [ValidSingleEmail]
        [NotBlank]
        [AllCharactersValid]
        public string SubmittalManager
        {
            get => _submittalManager;
            set => _submittalManager = Utilities.CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Starts as an empty string rather than null, so the getter returns "" until a value is
        /// set. Its column index, 21, is the highest in the model, although it is declared between
        /// indices 9 and 10.
        /// </summary>
        private string _specSectionArea = string.Empty;

        [HeaderName("Spec Section Area", 21)]
        [AllCharactersValid]
        public string SpecSectionArea
        {
            get => _specSectionArea;
            set => _specSectionArea = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Submittal Status", 10)]
        [AllCharactersValid]
        public string SubmittalStatus
        {
            get => _submittalStatus;
            set => _submittalStatus = Utilities.CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// StatusId sits beside Submittal Status with no attribute and starts as null.
        /// </summary>
        public long? StatusId { get; set; }

        [HeaderName("Submittal Type", 11)]
        [AllCharactersValid]
        public string SubmittalType
        {
            get => _submittalType;
            set => _submittalType = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Location", 12)]
        [AllCharactersValid]
        public string Location
        {
            get => _location;
            set => _location = Utilities.CharacterFixer.CleanString(value);
        }

        public long? LocationId { get; set; }

        /// <summary>
        /// Four date columns carry DateFormat: Received Date, Issue Date, Submit By Date and
        /// Required On-Site Date.
        /// </summary>
        [HeaderName("Received Date", 13)]
        [DateFormat]
        [AllCharactersValid]
        public string ReceivedDate
        {
            get => _receivedDate;
            set => _receivedDate = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Issue Date", 14)]
        [DateFormat]
        [AllCharactersValid]
        public string IssueDate
        {
            get => _issueDate;
            set => _issueDate = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Submit By Date", 15)]
        [DateFormat]
        [AllCharactersValid]
        public string SubmitByDate
        {
            get => _submitByDate;
            set => _submitByDate = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Responsible Contractor Name", 16)]
        [AllCharactersValid]
        public string ResponsibleContractor
        {
            get => _responsibleContractor;
            set => _responsibleContractor = Utilities.CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// ResponsibleContractorId pairs with the contractor name column and starts as null.
        /// </summary>
        public long? ResponsibleContractorId { get; set; }

        [HeaderName("Required On-Site Date", 17)]
        [DateFormat]
        [AllCharactersValid]
        public string RequiredOnSiteDate
        {
            get => _requiredOnSiteDate;
            set => _requiredOnSiteDate = Utilities.CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Lead Time and the two review time columns carry only AllCharactersValid, so no numeric
        /// or date check applies to them.
        /// </summary>
        [HeaderName("Lead Time", 18)]
        [AllCharactersValid]
        public string LeadTime
        {
            get => _leadTime;
            set => _leadTime = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Design Team Review Time", 19)]
        [AllCharactersValid]
        public string DesignTeamReviewTime
        {
            get => _designTeamReviewTime;
            set => _designTeamReviewTime = Utilities.CharacterFixer.CleanString(value);
        }

        [HeaderName("Internal Review Time", 20)]
        [AllCharactersValid]
        public string InternalReviewTime
        {
            get => _internalReviewTime;
            set => _internalReviewTime = Utilities.CharacterFixer.CleanString(value);
        }
    }
}
