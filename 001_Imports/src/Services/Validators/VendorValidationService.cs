/*
 * Gathers the company data needed to check a batch of vendor import rows, then passes the rows and
 * that data to Validator.Validate. The vendor list is always requested first. A single pass over
 * the rows starts the user, cost code list and trade requests at most once each, and only when
 * some row fills a matching column. Regions and subregions for the named countries are fetched
 * while those requests run. Cost codes are then expanded list by list, and every result is reduced
 * to tuples or strings in a dictionary keyed by ListOfExistingFieldKeys.
 */
using Imports.Services;
using Veldalin.Api;
using Veldalin.Api.Managers;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;
using Veldalin.Imports;
using Veldalin.Imports.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Windows;

namespace Imports.Services.Validators
{
    public class VendorValidationService : ValidationService<Veldalin.Imports.Holders.VendorImportsHolder>
    {
        public VendorValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient) : base(applicationState, veldalinClient)
        {
        }

        /// <summary>
        /// Uses _applicationState.Company.Id for every request, so the company must be set before
        /// calling.
        /// </summary>
        public override async Task ValidateAsync(Veldalin.Imports.Holders.VendorImportsHolder vendorImportHolder)
        {
            // Started without awaiting and awaited last, just before the dictionary, so it
            // overlaps every other lookup.
            Task<IList<VendorExtendedCompany>> companyVendorsTask = _veldalinClient.Vendors.ListAllAsync(_applicationState.Company.Id, Veldalin.Api.Managers.View.View_Default);
            Task<IList<CompanyUser>>? companyUsersTask = null;
            Task<IVeldalinResponse<IList<StandardCostCodeList>>>? costCodeTask = null;
            Task<IList<Trade>>? tradeTask = null;

            bool isGettingUsers = false, isGettingCostCodes = false, isGettingTrades = false;

            foreach (var import in vendorImportHolder.Imports)
            {
                // Users are needed when a row gives either a primary contact or a default bid
                // invitee email; one such row is enough to start the request.
                if ((!string.IsNullOrWhiteSpace(import.PrimaryContactEmailAddress) || !string.IsNullOrWhiteSpace(import.DefaultBidInviteeEmailAddress)) && !isGettingUsers)
                {
                    isGettingUsers = true;
                    companyUsersTask = _veldalinClient.Users.ListAllCompanyUsersAsync(_applicationState.Company.Id);
                }

                if (!string.IsNullOrWhiteSpace(import.CostCodes) && !isGettingCostCodes)
                {
                    isGettingCostCodes = true;
                    costCodeTask = _veldalinClient.CostCodes.ListCostCodeListsAsync(_applicationState.Company.Id);
                }
                
                if (!string.IsNullOrWhiteSpace(import.Trades) && !isGettingTrades)
                {
                    isGettingTrades = true;
                    tradeTask = _veldalinClient.Trades.ListAllAsync(_applicationState.Company.Id, true);
                }
            }

            // Build regions from country input
            List<Veldalin.Imports.Models.Region> regions = new List<Veldalin.Imports.Models.Region>();
            // Lowercasing before Distinct merges case variants of a country, and null or blank
            // values are dropped afterwards.
            var countries = vendorImportHolder.Imports.Select(import => import?.Country?.ToLower()).Distinct().Where(country => !string.IsNullOrWhiteSpace(country)).ToList();
            if (countries.Any())
            {
                // A region matches when a country equals its name or its id, ignoring case.
                var existingRegions = (await _veldalinClient.Regions.ListRegionsAsync().ConfigureAwait(false)).ResponseObject.Where(r => countries.Contains(r.Name, StringComparer.OrdinalIgnoreCase) || countries.Contains(r.Id, StringComparer.OrdinalIgnoreCase));
                foreach (var region in existingRegions)
                {
                    var currentRegion = new Veldalin.Imports.Models.Region(region.Name, region.Id);
                    var subregions = await _veldalinClient.Regions.ListSubRegionsAsync(region.Id).ConfigureAwait(false);
                    currentRegion.Subregions = subregions.ResponseObject.Select(sr => new Veldalin.Imports.Models.SubRegion(sr.Name, sr.Id)).ToList();
                    regions.Add(currentRegion);
                }
            }

            List<(string, long)> existingCostCodes = new List<(string, long)>();
            // Cost codes come in two steps: first the lists, then one request per list for that
            // list's codes.
            if(costCodeTask != null)
            {
                var costCodeLists = await costCodeTask.ConfigureAwait(false);
                // Lists without an id are skipped because their codes are requested by list id,
                // and the per-list requests run one after another.
                foreach (var costCodeList in costCodeLists.ResponseObject.Where(x => x.Id.HasValue))
                {
                    var costCodes = await _veldalinClient.CostCodes.ListAllCompanyCostCodesAsync(_applicationState.Company.Id, costCodeList.Id.Value).ConfigureAwait(false);
                    // Codes without an id are dropped, and each kept code becomes a (full code,
                    // id) pair; for example, three lists of 10 codes each yield up to 30 pairs.
                    existingCostCodes.AddRange(costCodes.Where(code => code.Id.HasValue).Select(code => (code.FullCode, code.Id.Value)));
                }
            }

            List<string> existingTrades = new List<string>();
            if (tradeTask != null)
            {
                var trades = await tradeTask.ConfigureAwait(false);
                // Trade names are trimmed, so " Electrical " is stored as "Electrical".
                existingTrades = trades.Select(trade => trade.Name.Trim()).ToList();
            }

            List<(string, long, string, long?)> existingUsersEmailAndVendor = new List<(string, long, string, long?)>();
            if (companyUsersTask != null)
            {
                var companyUsers = await companyUsersTask.ConfigureAwait(false);
                // Users without an id are left out. Each kept user becomes email, id, vendor name
                // and vendor id, and the last two are null when the user has no vendor.
                existingUsersEmailAndVendor = companyUsers.Where(contact => contact.Id != null)
                .Select(contact => (contact.EmailAddress, contact.Id!.Value, contact.Vendor?.Name, contact.Vendor?.Id)).ToList();
            }

            // Awaited last because this request is always started; each vendor is kept as its name
            // and id.
            List<(string, long)> existingVendors = (await companyVendorsTask.ConfigureAwait(false)).Select(vendor => (vendor.Name, vendor.Id)).ToList();

            // The tuples are boxed to object so the lookups share one dictionary type. Users carry
            // four-part (string, long, string, long?) tuples, unlike the two-part ones for cost
            // codes and vendors.
            Dictionary<string, IList<object>> validations = new Dictionary<string, IList<object>>
            {
                { ListOfExistingFieldKeys.TRADES, existingTrades.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.COST_CODES, existingCostCodes.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.EXISTING_USERS_AND_THEIR_VENDOR, existingUsersEmailAndVendor.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.REGIONS_AND_SUBREGIONS, regions.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.VENDORS, existingVendors.Cast<object>().ToList() }
            };

            // Reached only after every request has completed, since a failed request throws at its
            // await.
            Validator.Validate(vendorImportHolder, validations);
        }

        
    }
}
