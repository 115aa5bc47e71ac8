/*
 * Converts vendors both ways between the import row model, which holds flags and lists as text,
 * and the API vendor types. ConvertToCompanyVendorSyncBodyUpdate parses text flags with
 * ParseToBoolOrDefault and groups the bidding flags into a VendorBidding. A name-only overload
 * builds a minimal body. ConvertToImportVendorModel goes the other way: it turns booleans into
 * text with ToYesNoString and joins related items into pipe-separated strings. The two directions
 * do not match field for field. Export fills names such as Trades and CostCodes, while import
 * reads TradeIds, CompanyCostCodeIds and BiddingDistributionIds. Import also leaves EntityType,
 * EntityID and the email columns unused.
 */
using Veldalin.Api.Models;
using Veldalin.Imports.Models;
using Veldalin.Utilities.Helpers;
using System.Linq;

namespace Imports.Models.Converters
{
    public static class VendorConverter
    {
        public static CompanyVendorSyncBodyUpdate ConvertToCompanyVendorSyncBodyUpdate(this ImportVendorModel importModel)
        {
            // Each bidding flag comes from its own import column, and the suffixes pair up as
            // shown. For example, BiddingMbeSbe feeds IsSmallBusiness and BiddingMbeHub feeds
            // IsHistoricallyUnderutilizedBusiness.
            VendorBidding vendorBidding = new VendorBidding()
            {
                IsAffirmativeAction = importModel.BiddingAffirmativeAction.ParseToBoolOrDefault(),
                IsSmallBusiness = importModel.BiddingMbeSbe.ParseToBoolOrDefault(),
                IsAfricanAmericanBusiness = importModel.BiddingMbeAabe.ParseToBoolOrDefault(),
                IsHispanicBusiness = importModel.BiddingMbeHbe.ParseToBoolOrDefault(),
                IsWomensBusiness = importModel.BiddingMbeWbe.ParseToBoolOrDefault(),
                IsHistoricallyUnderutilizedBusiness = importModel.BiddingMbeHub.ParseToBoolOrDefault(),
                IsSdvoBusiness = importModel.BiddingMbeSdvosb.ParseToBoolOrDefault(),
                IsCertifiedBusinessEnterprise = importModel.BiddingCbe.ParseToBoolOrDefault(),
                IsAsianAmericanBusiness = importModel.BiddingMbeAbe.ParseToBoolOrDefault(),
                IsNativeAmericanBusiness = importModel.BiddingMbeNabe.ParseToBoolOrDefault(),
                IsDisadvantagedBusiness = importModel.BiddingMbeDbe.ParseToBoolOrDefault(),
                IsMinorityBusinessEnterprise = importModel.BiddingMbeMbe.ParseToBoolOrDefault(),
                IsEightABusiness = importModel.BiddingMbe8a.ParseToBoolOrDefault(),
            };

            // A blank or whitespace Id gives null. Other text goes through long.Parse: "42" gives
            // 42, while "abc" throws FormatException and a value beyond Int64 throws
            // OverflowException.
            return new CompanyVendorSyncBodyUpdate()
            {
                Id = string.IsNullOrWhiteSpace(importModel.Id) ? (long?)null : long.Parse(importModel.Id),
                Name = importModel.Name,
                TradeName = importModel.DbaName,
                Address = importModel.Address,
                City = importModel.City,
                StateCode = importModel.State,
                Zip = importModel.Zip,
                CountryCode = importModel.Country,
                BusinessPhone = importModel.BusinessPhone,
                FaxNumber = importModel.FaxNumber,
                EmailAddress = importModel.CompanyEmailAddress,
                Website = importModel.Website,
                PrimaryContactId = importModel.PrimaryContactId,
                IsAuthorizedBidder = importModel.AuthorizedBidder.ParseToBoolOrDefault(),
                IsUnionMember = importModel.UnionMember.ParseToBoolOrDefault(),
                IsNonUnionPrevailingWage = importModel.PrevailingWage.ParseToBoolOrDefault(),
                Bidding = vendorBidding,
                IsPrequalified = importModel.Prequalified.ParseToBoolOrDefault(),
                LicenseNumber = importModel.LicenseNumber,
                BiddingDistributionIds = importModel.BiddingDistributionIds.ToArray(),
                TradeIds = importModel.TradeIds.ToArray(),
                Notes = importModel.TagsKeywords,
                StandardCostCodeIds = importModel.CompanyCostCodeIds.ToArray(),
            };
        }

        /// <summary>
        /// Fills only Name and leaves Id and every other field at its default.
        /// </summary>
        public static CompanyVendorSyncBodyUpdate ConvertToCompanyVendorSyncBodyUpdate(string vendorName)
        {
            return new CompanyVendorSyncBodyUpdate()
            {
                Name = vendorName
            };
        }

        public static ImportVendorModel ConvertToImportVendorModel(VendorExtendedCompany vendor, bool isProjectLevel)
        {
            // A null Trades list gives a null column, not an empty string. Trades named A and B
            // become "A|B".
            var tradeNames = vendor.Trades != null ? string.Join("|", vendor.Trades.Select(trade => trade.Name)) : null;

            // bidder?.Login tolerates null entries, and string.Join writes null items as empty
            // text, so logins x, null, y become "x||y".
            var defaultBidderLogins = vendor.BiddingDistributionList != null
                ? string.Join("|", vendor.BiddingDistributionList.Select(bidder => bidder?.Login))
                : null;

            // Each standard cost code is written by its FullCode, joined with "|" in the same way
            // as trades.
            var companyCostCodes = vendor.StandardCostCodes != null ? string.Join("|", vendor.StandardCostCodes.Select(costCode => costCode.FullCode)) : null;

            // The bidding flags are read through vendor.Bidding?, so a missing Bidding object
            // hands a null bool to ToYesNoString instead of throwing. Id is written with ToString,
            // which the import direction reads back with long.Parse.
            return new ImportVendorModel
            {
                Name = vendor.Name,
                EntityType = vendor.BusinessRegister?.Type,
                EntityID = vendor.BusinessRegister?.Identifier,
                Address = vendor.Address,
                City = vendor.City,
                State = vendor.StateCode,
                Zip = vendor.Zip,
                Country = vendor.CountryCode,
                BusinessPhone = vendor.BusinessPhone,
                FaxNumber = vendor.FaxNumber,
                CompanyEmailAddress = vendor.EmailAddress,
                DefaultBidInviteeEmailAddress = defaultBidderLogins,
                PrimaryContactEmailAddress = vendor.PrimaryContact?.EmailAddress,
                Trades = tradeNames,
                DbaName = vendor.TradeName,
                Website = vendor.Website,
                AuthorizedBidder = vendor.AuthorizedBidder.ToYesNoString(),
                UnionMember = vendor.IsUnionMember.ToYesNoString(),
                BiddingMbeSbe = (vendor.Bidding?.IsSmallBusiness).ToYesNoString(),
                PrevailingWage = vendor.IsNonUnionPrevailingWage.ToYesNoString(),
                BiddingMbeAabe = (vendor.Bidding?.IsAfricanAmericanBusiness).ToYesNoString(),
                BiddingMbeAbe = (vendor.Bidding?.IsAsianAmericanBusiness).ToYesNoString(),
                BiddingMbeHbe = (vendor.Bidding?.IsHispanicBusiness).ToYesNoString(),
                BiddingMbeNabe = (vendor.Bidding?.IsNativeAmericanBusiness).ToYesNoString(),
                BiddingMbeWbe = (vendor.Bidding?.IsWomensBusiness).ToYesNoString(),
                BiddingMbeDbe = (vendor.Bidding?.IsDisadvantagedBusiness).ToYesNoString(),
                BiddingMbeHub = (vendor.Bidding?.IsHistoricallyUnderutilizedBusiness).ToYesNoString(),
                BiddingMbeMbe = (vendor.Bidding?.IsMinorityBusinessEnterprise).ToYesNoString(),
                BiddingMbeSdvosb = (vendor.Bidding?.IsSdvoBusiness).ToYesNoString(),
                BiddingMbe8a = (vendor.Bidding?.IsEightABusiness).ToYesNoString(),
                BiddingAffirmativeAction = (vendor.Bidding?.IsAffirmativeAction).ToYesNoString(),
                BiddingCbe = (vendor.Bidding?.IsCertifiedBusinessEnterprise).ToYesNoString(),
                Prequalified = vendor.Prequalified.ToYesNoString(),
                LicenseNumber = vendor.LicenseNumber,
                TagsKeywords = vendor.Notes,
                CostCodes = companyCostCodes,
                Id = vendor.Id.ToString()
            };
        }
    }
}
