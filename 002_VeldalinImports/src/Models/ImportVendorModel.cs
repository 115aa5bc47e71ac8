/*
 * Holds one imported vendor row as 37 string properties tied to spreadsheet headers through
 * HeaderName, numbered 0 through 36 with no gaps. Most setters normalize input through a
 * CharacterFixer method before storing it. The exception is the yes/no columns numbered 16 to 31,
 * which are auto-properties kept exactly as given. TradeIds, BiddingDistributionIds,
 * CompanyCostCodeIds and the nullable PrimaryContactId carry no HeaderName; the three lists start
 * empty. Name is the only property marked NotBlank.
 */
using System.Collections.Generic;
using Veldalin.Imports.Attributes;
using Veldalin.Imports.Attributes.Validations;
using Veldalin.Imports.Utilities;

namespace Veldalin.Imports.Models
{
    public class ImportVendorModel : BaseImportModel
    {
        private string _name;
        [HeaderName("Name", Color.Red, 0)]
        [NotBlank]
        [AllCharactersValid]
        public string Name
        {
            get => _name;
            // Name goes through NormalizeSpaces; no other setter in this class uses that method.
            set => _name = CharacterFixer.NormalizeSpaces(value);
        }

        private string _entityType;
        /// <summary>
        /// The SpecificMatch list here is "abn" and "ein", with false as the first argument, the
        /// same form used on the yes/no columns.
        /// </summary>
        [SpecificMatch(false, new[] { "abn", "ein" })]
        [HeaderName("Entity Type", Color.Green, 1)]
        [AllCharactersValid]
        public string EntityType
        {
            get => _entityType;
            set => _entityType = CharacterFixer.CleanString(value);
        }

        private string _entityId;
        [HeaderName("Entity Id", Color.Green, 2)]
        [AllCharactersValid]
        public string EntityID
        {
            // The property is spelled EntityID, while its header reads "Entity Id" and its field
            // is _entityId.
            get => _entityId;
            set => _entityId = CharacterFixer.CleanString(value);
        }

        private string _address;
        [HeaderName("Address", Color.Green, 3)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string Address
        {
            get => _address;
            set => _address = CharacterFixer.CleanString(value);
        }

        private string _city;
        [HeaderName("City", Color.Green, 4)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string City
        {
            get => _city;
            set => _city = CharacterFixer.CleanString(value);
        }

        private string _state;
        [HeaderName("State", Color.Orange, 5)]
        [AllCharactersValid]
        public string State
        {
            get => _state;
            // Periods are stripped after cleaning, so "N.S.W." is stored as "NSW".
            set => _state = CharacterFixer.CleanString(value).Replace(".", "");
        }

        private string _zip;
        [HeaderName("Zip", Color.Green, 6)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string Zip
        {
            get => _zip;
            set => _zip = CharacterFixer.CleanString(value);
        }

        private string _country;
        [HeaderName("Country", Color.Orange, 7)]
        [AllCharactersValid]
        public string Country
        {
            get => _country;
            set
            {
                // The same rule as ImportUserModel.Country: clean the text and strip its periods,
                // so "U.S.A." becomes "USA".
                var veldalinCountryName = CharacterFixer.CleanString(value).Replace(".", "");
                // Anything longer than two characters, such as "USA", goes to
                // RegionAbbreviationConverter.SetCountryName; "US" is stored as it is.
                _country = (veldalinCountryName.Length > 2) ? RegionAbbreviationConverter.SetCountryName(veldalinCountryName) : veldalinCountryName;
            }
        }

        private string _businessPhone;
        [HeaderName("Business Phone", Color.Green, 8)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string BusinessPhone
        {
            get => _businessPhone;
            set => _businessPhone = CharacterFixer.CleanString(value);
        }

        private string _faxNumber;
        [HeaderName("Fax Number", Color.Green, 9)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string FaxNumber
        {
            get => _faxNumber;
            set => _faxNumber = CharacterFixer.CleanString(value);
        }

        private string _companyEmailAddress;
        [HeaderName("Company Email Address", Color.Green, 10)]
        [ShorterThan(256)]
        [ValidSingleEmail]
        [AllCharactersValid]
        public string CompanyEmailAddress
        {
            get => _companyEmailAddress;
            // There is no ToLower call here, unlike ImportUserModel.EmailAddress, so the casing
            // that CleanString returns is kept.
            set => _companyEmailAddress = CharacterFixer.CleanString(value);
        }

        private string _primaryContactEmailAddress;
        /// <summary>
        /// Carries ValidSingleEmail like CompanyEmailAddress but has no ShorterThan(256).
        /// </summary>
        [HeaderName("Primary Contact Email Address", Color.Green, 11)]
        [ValidSingleEmail]
        [AllCharactersValid]
        public string PrimaryContactEmailAddress
        {
            get => _primaryContactEmailAddress;
            set => _primaryContactEmailAddress = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Nullable id with no HeaderName. It is null until other code assigns it, beside the
        /// primary contact email column.
        /// </summary>
        public long? PrimaryContactId { get; set; }
        private string _defaultBidInviteeEmailAddress;
        /// <summary>
        /// Marked ValidMultipleEmail, where the two email columns above use ValidSingleEmail.
        /// </summary>
        [HeaderName("Default Bid Invitee Email Address", Color.Green, 12)]
        [ValidMultipleEmail]
        [AllCharactersValid]
        public string DefaultBidInviteeEmailAddress
        {
            get => _defaultBidInviteeEmailAddress;
            set => _defaultBidInviteeEmailAddress = CharacterFixer.CleanString(value);
        }

        private string _dbaName;
        [HeaderName("DBA Name", Color.Green, 13)]
        [AllCharactersValid]
        public string DbaName
        {
            get => _dbaName;
            set => _dbaName = CharacterFixer.CleanString(value);
        }

        private string _website;
        [HeaderName("Website", Color.Green, 14)]
        [AllCharactersValid]
        public string Website
        {
            get => _website;
            // Uses CleanIfNotNull, the only setter in this class that does.
            set => _website = CharacterFixer.CleanIfNotNull(value);
        }

        private string _trades;
        /// <summary>
        /// Carries DelimitedStringShorterThan(256), the only column here with that attribute
        /// instead of ShorterThan.
        /// </summary>
        [HeaderName("Trades", Color.Green, 15)]
        [AllCharactersValid]
        [DelimitedStringShorterThan(256)]
        public string Trades
        {
            get => _trades;
            set => _trades = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Starts as an empty list, so Add works without a null check unless the property is
        /// replaced with null.
        /// </summary>
        public List<long> TradeIds { get; set; } = new List<long>();

        /// <summary>
        /// Columns 16 through 31 are auto-properties with SpecificMatch(false, "yes", "no"). Their
        /// text is stored exactly as given, with no CharacterFixer pass.
        /// </summary>
        [HeaderName("Authorized Bidder", Color.Green, 16)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string AuthorizedBidder { get; set; }

        [HeaderName("Union Member", Color.Green, 17)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string UnionMember { get; set; }

        [HeaderName("Prevailing Wage", Color.Green, 18)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string PrevailingWage { get; set; }

        /// <summary>
        /// From here through index 31, the header text and the property name differ. For example,
        /// the header "Small Business" is on BiddingMbeSbe and "8a Business Enterprise" is on
        /// BiddingMbe8a.
        /// </summary>
        [HeaderName("Small Business", Color.Green, 19)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeSbe { get; set; }

        [HeaderName("African American Business", Color.Green, 20)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeAabe { get; set; }

        [HeaderName("Asian American Business", Color.Green, 21)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeAbe { get; set; }

        [HeaderName("Hispanic Business", Color.Green, 22)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeHbe { get; set; }

        [HeaderName("Native American Business", Color.Green, 23)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeNabe { get; set; }

        [HeaderName("Women's Business", Color.Green, 24)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeWbe { get; set; }

        [HeaderName("Disadvantaged Business", Color.Green, 25)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeDbe { get; set; }

        [HeaderName("Historically Underutilized Business", Color.Green, 26)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeHub { get; set; }

        [HeaderName("Minority Business Enterprise", Color.Green, 27)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeMbe { get; set; }

        [HeaderName("Service-Disabled Veteran-Owned Small Business", Color.Green, 28)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbeSdvosb { get; set; }

        [HeaderName("8a Business Enterprise", Color.Green, 29)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingMbe8a { get; set; }

        [HeaderName("Affirmative Action", Color.Green, 30)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingAffirmativeAction { get; set; }

        [HeaderName("Certified Business Enterprise", Color.Green, 31)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string BiddingCbe { get; set; }

        private string _prequalified;
        /// <summary>
        /// Carries the same yes/no SpecificMatch as the flags above, but unlike them its value goes
        /// through CleanString before it is stored.
        /// </summary>
        [HeaderName("Prequalified", Color.Green, 32)]
        [SpecificMatch(false, new[] { "yes", "no" })]
        [AllCharactersValid]
        public string Prequalified
        {
            get => _prequalified;
            set => _prequalified = CharacterFixer.CleanString(value);
        }

        private string _licenseNumber;
        [HeaderName("License Number", Color.Green, 33)]
        [ShorterThan(256)]
        [AllCharactersValid]
        public string LicenseNumber
        {
            get => _licenseNumber;
            set => _licenseNumber = CharacterFixer.CleanString(value);
        }

        private string _tagsKeywords;
        [HeaderName("Tags Keywords", Color.Green, 34)]
        [AllCharactersValid]
        public string TagsKeywords
        {
            get => _tagsKeywords;
            set => _tagsKeywords = CharacterFixer.CleanString(value);
        }

        private string _costCodes;
        [HeaderName("Cost Codes", Color.Green, 35)]
        [AllCharactersValid]
        public string CostCodes
        {
            get => _costCodes;
            set => _costCodes = CharacterFixer.CleanString(value);
        }

        private string _id;
        /// <summary>
        /// Id is a string header column, separate from the numeric id properties, which have no
        /// header.
        /// </summary>
        [HeaderName("Id", Color.Green, 36)]
        [AllCharactersValid]
        public string Id
        {
            get => _id;
            set => _id = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Both lists start empty and have no HeaderName, like TradeIds.
        /// </summary>
        public List<long> BiddingDistributionIds { get; set; } = new List<long>();
        public List<long> CompanyCostCodeIds { get; set; } = new List<long>();
    }
}
