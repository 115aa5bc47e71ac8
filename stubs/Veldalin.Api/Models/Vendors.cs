// Stands in for the Veldalin SDK and service: vendors (companies in the directory), their business
// registers, and trades.
using System.Collections.Generic;

namespace Veldalin.Api.Models
{
    /// <summary>
    /// The fields a vendor and a vendor sync row share.
    /// </summary>
    public abstract class VendorFields
    {
        public string Name { get; set; }

        public string TradeName { get; set; }

        public string Address { get; set; }

        public string City { get; set; }

        public string StateCode { get; set; }

        public string Zip { get; set; }

        public string CountryCode { get; set; }

        public string BusinessPhone { get; set; }

        public string FaxNumber { get; set; }

        public string EmailAddress { get; set; }

        public string Website { get; set; }

        public string LicenseNumber { get; set; }

        public string Notes { get; set; }

        public VendorBidding Bidding { get; set; }
    }

    public class VendorExtendedCompany : VendorFields
    {
        public long Id { get; set; }

        public bool? AuthorizedBidder { get; set; }

        public bool? IsUnionMember { get; set; }

        public bool? IsNonUnionPrevailingWage { get; set; }

        public bool? Prequalified { get; set; }

        public BusinessRegisterBodyBusinessRegister BusinessRegister { get; set; }

        public CompanyUser PrimaryContact { get; set; }

        public List<Trade> Trades { get; set; }

        /// <summary>
        /// The users invited to bid by default.
        /// </summary>
        public List<User> BiddingDistributionList { get; set; }

        public List<CostCode> StandardCostCodes { get; set; }
    }

    public class VendorNormal
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    public class VendorCompact
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    public class VendorBidding
    {
        public bool IsAffirmativeAction { get; set; }

        public bool IsSmallBusiness { get; set; }

        public bool IsAfricanAmericanBusiness { get; set; }

        public bool IsHispanicBusiness { get; set; }

        public bool IsWomensBusiness { get; set; }

        public bool IsHistoricallyUnderutilizedBusiness { get; set; }

        public bool IsSdvoBusiness { get; set; }

        public bool IsCertifiedBusinessEnterprise { get; set; }

        public bool IsAsianAmericanBusiness { get; set; }

        public bool IsNativeAmericanBusiness { get; set; }

        public bool IsDisadvantagedBusiness { get; set; }

        public bool IsMinorityBusinessEnterprise { get; set; }

        public bool IsEightABusiness { get; set; }
    }

    public class CompanyVendorSyncBody
    {
        public long CompanyId { get; set; }

        public CompanyVendorSyncBodyUpdate[] Updates { get; set; }
    }

    public class CompanyVendorSyncBodyUpdate : VendorFields
    {
        /// <summary>
        /// The vendor to update; null creates a vendor.
        /// </summary>
        public long? Id { get; set; }

        public long? PrimaryContactId { get; set; }

        public bool IsAuthorizedBidder { get; set; }

        public bool IsUnionMember { get; set; }

        public bool IsNonUnionPrevailingWage { get; set; }

        public bool IsPrequalified { get; set; }

        public long[] BiddingDistributionIds { get; set; }

        public long[] TradeIds { get; set; }

        public long[] StandardCostCodeIds { get; set; }
    }

    public class CompanyVendorSyncResponse
    {
        public VendorNormal[] Entities { get; set; }

        public VendorSyncError[] Errors { get; set; }
    }

    public class VendorSyncError
    {
        /// <summary>
        /// The id sent in the row, or 0 for a row that had none.
        /// </summary>
        public long Id { get; set; }

        public string Name { get; set; }

        public IDictionary<string, IEnumerable<string>> Errors { get; set; }
    }

    public class Trade
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }

    public class TradeCreateBody
    {
        public TradeCreateBodyTrade Trade { get; set; }
    }

    public class TradeCreateBodyTrade
    {
        public string Name { get; set; }
    }

    public class BusinessRegisterBody
    {
        public BusinessRegisterBodyBusinessRegister BusinessRegister { get; set; }
    }

    /// <summary>
    /// A vendor's business register entry: its type (e.g. "ein") and identifier.
    /// </summary>
    public class BusinessRegisterBodyBusinessRegister
    {
        public string Type { get; set; }

        public string Identifier { get; set; }
    }
}
