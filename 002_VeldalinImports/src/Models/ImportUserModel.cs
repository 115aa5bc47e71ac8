/*
 * Holds one imported user row as string properties tied to spreadsheet headers through HeaderName.
 * The third HeaderName argument numbers the columns 0 through 19 with no gaps. Nearly every setter
 * passes the incoming text through a CharacterFixer method before storing it, so reads return the
 * normalized form rather than the raw cell. The nullable id properties and IsProjectLevel carry no
 * HeaderName, so they are not among the numbered columns; each id sits next to the text column
 * with the matching name.
 */
using Veldalin.Imports.Attributes;
using Veldalin.Imports.Attributes.Validations;
using Veldalin.Imports.Utilities;

namespace Veldalin.Imports.Models
{
    public class ImportUserModel : BaseImportModel
    {
        /// <summary>
        /// Has no HeaderName attribute, so it is not one of the numbered columns.
        /// </summary>
        public bool IsProjectLevel { get; set; }

        private string _firstName;
        [HeaderName("First Name", Color.Red, 0)]
        [AllCharactersValid]
        [NotBlank]
        public string FirstName
        {
            get => _firstName;
            // Each assignment goes through CleanString, so reads return the cleaned value rather
            // than what was passed in; the same pattern repeats for most text columns below.
            set => _firstName = CharacterFixer.CleanString(value);
        }

        private string _lastName;
        [HeaderName("Last Name", Color.Red, 1)]
        [AllCharactersValid]
        [NotBlank]
        public string LastName
        {
            get => _lastName;
            set => _lastName = CharacterFixer.CleanString(value);
        }

        private string _emailAddress;
        /// <summary>
        /// FirstName, LastName and EmailAddress are the only properties here marked NotBlank.
        /// </summary>
        [HeaderName("Email Address", Color.Red, 2)]
        [NotBlank]
        [ValidSingleEmail]
        [AllCharactersValid]
        public string EmailAddress
        {
            get => _emailAddress;
            set => _emailAddress = CharacterFixer.CleanString(value).ToLower();
        }

        /// <summary>
        /// Nullable ids with no HeaderName. They stay null until other code assigns them, next to
        /// the DefaultPermissionTemplate text column.
        /// </summary>
        public long? ProjectPermissionTemplateId { get; set; }
        public long? DefaultPermissionTemplateIdCompany { get; set; }
        private string _permissionTemplate;
        [HeaderName("Permission Template", Color.Red, 3)]
        [AllCharactersValid]
        public string DefaultPermissionTemplate
        {
            get => _permissionTemplate;
            set => _permissionTemplate = CharacterFixer.CleanString(value);
        }

        private string _company;
        [HeaderName("Company", Color.Orange, 4)]
        [AllCharactersValid]
        public string Company
        {
            get => _company;
            set => _company = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// An auto-property, so unlike its neighbours the text is stored exactly as given, with no
        /// CharacterFixer pass. It carries SpecificMatch with false and the values "yes" and "no".
        /// </summary>
        [HeaderName("Is Employee", Color.Green, 5)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        public string IsEmployeeOf { get; set; }

        private string _employeeId;
        [HeaderName("Employee Id", Color.Green, 6)]
        [AllCharactersValid]
        public string EmployeeId
        {
            get => _employeeId;
            set => _employeeId = CharacterFixer.CleanString(value);
        }

        private string _jobTitle;
        /// <summary>
        /// ShorterThan(256) appears on JobTitle, City, Zip and the three phone and fax columns, but
        /// not on Address or Notes.
        /// </summary>
        [HeaderName("Job Title", Color.Green, 7)]
        [AllCharactersValid]
        [ShorterThan(256)]
        public string JobTitle
        {
            get => _jobTitle;
            set => _jobTitle = CharacterFixer.CleanString(value);
        }

        private string _address;
        [HeaderName("Address", Color.Green, 8)]
        [AllCharactersValid]
        public string Address
        {
            get => _address;
            set => _address = CharacterFixer.CleanString(value);
        }

        private string _city;
        [HeaderName("City", Color.Green, 9)]
        [AllCharactersValid]
        [ShorterThan(256)]
        public string City
        {
            get => _city;
            set => _city = CharacterFixer.CleanString(value);
        }

        private string _state;
        [HeaderName("State", Color.Orange, 10)]
        [AllCharactersValid]
        public string State
        {
            get => _state;
            // Periods are stripped after cleaning, so "N.Y." is stored as "NY".
            set => _state = CharacterFixer.CleanString(value).Replace(".", "");
        }

        private string _zip;
        [HeaderName("Zip", Color.Green, 11)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string Zip
        {
            get => _zip;
            set => _zip = CharacterFixer.CleanString(value);
        }

        private string _country;
        [HeaderName("Country", Color.Orange, 12)]
        [AllCharactersValid]
        public string Country
        {
            get => _country;
            set
            {
                // Cleans and then strips periods, so "U.S." becomes "US" before the length test.
                var veldalinCountryName = CharacterFixer.CleanString(value).Replace(".", "");
                // Only results longer than two characters go to
                // RegionAbbreviationConverter.SetCountryName. "Canada" is converted, while "US" or
                // an empty string is stored unchanged.
                _country = (veldalinCountryName.Length > 2) ? RegionAbbreviationConverter.SetCountryName(veldalinCountryName) : veldalinCountryName;
            }
        }

        private string _businessPhone;
        [HeaderName("Business Phone", Color.Green, 13)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string BusinessPhone
        {
            get => _businessPhone;
            set => _businessPhone = CharacterFixer.CleanString(value);
        }

        private string _businessPhoneExtension;
        [HeaderName("Business Phone Extension", Color.Green, 14)]
        [AllCharactersValid]
        [MaxNumericValue(99999999)]
        public string BusinessPhoneExtension
        {
            get => _businessPhoneExtension;
            // Uses RemoveNonDigits instead of CleanString, so only the digit form is kept; the
            // paired MaxNumericValue bound is 99999999, eight digits.
            set => _businessPhoneExtension = CharacterFixer.RemoveNonDigits(value);
        }

        private string _faxNumber;
        [HeaderName("Fax Number", Color.Green, 15)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string FaxNumber
        {
            get => _faxNumber;
            set => _faxNumber = CharacterFixer.CleanString(value);
        }

        private string _mobilePhone;
        [HeaderName("Mobile Phone", Color.Green, 16)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string MobilePhone
        {
            get => _mobilePhone;
            set => _mobilePhone = CharacterFixer.CleanString(value);
        }

        private string _notes;
        [HeaderName("Notes", Color.Green, 17)]
        [AllCharactersValid]
        public string Notes
        {
            get => _notes;
            set => _notes = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Nullable id with no header, sitting beside the WorkClassification text column; it is
        /// null until assigned elsewhere.
        /// </summary>
        public long? WorkClassificationId { get; set; }
        private string _workClassification;
        [HeaderName("Work Classification", Color.Green, 18)]
        [AllCharactersValid]
        public string WorkClassification
        {
            get => _workClassification;
            set => _workClassification = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Nullable id with no header, beside CompanyPermissionTemplate; that text column has index
        /// 19, the last number in the sequence.
        /// </summary>
        public long? CompanyPermissionTemplateId { get; set; }
        private string _companyPermissionTemplate;
        [HeaderName("Company Permission Template", Color.Green, 19)]
        [AllCharactersValid]
        public string CompanyPermissionTemplate
        {
            get => _companyPermissionTemplate;
            set => _companyPermissionTemplate = CharacterFixer.CleanString(value);
        }
    }
}
