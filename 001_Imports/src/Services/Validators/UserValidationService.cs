/*
 * Gathers the company and project data needed to check a batch of user import rows, then hands the
 * rows and that data to Validator.Validate. The existing-users request is started first and always
 * runs. A single pass over the rows starts each of the vendor, permission template, company
 * permission template and work classification requests at most once, and only when some row fills
 * the matching column. While those requests are in flight, regions and their subregions are
 * fetched for the countries named in the rows. Each started request is then awaited and reduced to
 * plain tuples or strings, and all lookups go into one dictionary keyed by
 * ListOfExistingFieldKeys, with an empty list for any lookup no row needed.
 */
using Imports.Services;
using Veldalin.Api;
using Veldalin.Api.Models;
using Veldalin.Api.Wrappers;
using Veldalin.Imports;
using Veldalin.Imports.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Veldalin.Api.Managers.PermissionTemplates;

namespace Imports.Services.Validators
{
    public class UserValidationService : ValidationService<Veldalin.Imports.Holders.UserImportsHolder>
    {
        public UserValidationService(IApplicationState applicationState, IVeldalinClient veldalinClient) : base(applicationState, veldalinClient)
        {
        }

        /// <summary>
        /// Reads _applicationState.Company.Id for every request. It also reads
        /// _applicationState.Project.Id when the holder is project level and a row names a default
        /// permission template, so that state must be set before this is called.
        /// </summary>
        public override async Task ValidateAsync(Veldalin.Imports.Holders.UserImportsHolder userImportHolder)
        {
            // Started without awaiting so it overlaps the region lookups; its email addresses are
            // awaited last, just before the dictionary is built.
            Task<IList<CompanyUser>> listOfCompanyUsersTask = _veldalinClient.Users.ListAllCompanyUsersAsync(_applicationState.Company.Id);
            Task<IList<VendorExtendedCompany>>? listOfCompanyVendorsTask = null;
            Task<IVeldalinResponse<IList<PermissionTemplate>>>? listOfPermissionsTask = null;
            Task<IVeldalinResponse<IList<PermissionTemplate>>>? listOfCompanyPermissionsTask = null;
            Task<IVeldalinResponse<IList<WorkClassification>>>? listOfWorkClassificationsTask = null;

            // Each flag makes its request start once for the whole batch rather than once per row;
            // a task stays null when no row fills its column.
            bool isGettingVendors = false;
            bool isGettingPermissionTemplates = false;
            bool isGettingCompanyPermissionTemplates = false;
            bool isGettingWorkClassifications = false;

            foreach (Veldalin.Imports.Models.ImportUserModel import in userImportHolder.Imports)
            {
                if (!string.IsNullOrWhiteSpace(import.Company) && !isGettingVendors)
                {
                    isGettingVendors = true;
                    listOfCompanyVendorsTask = _veldalinClient.Vendors.ListAllAsync(_applicationState.Company.Id, Veldalin.Api.Managers.View.View_Default);
                }
                if (!string.IsNullOrWhiteSpace(import.DefaultPermissionTemplate) && !isGettingPermissionTemplates)
                {
                    isGettingPermissionTemplates = true;
                    // Project-level holders are checked against the project's templates and all
                    // others against the company's, so PERMISSIONS holds whichever set matches the
                    // holder.
                    listOfPermissionsTask = userImportHolder.IsProjectLevel ? _veldalinClient.PermissionTemplates.ListForProjectAsync(_applicationState.Project.Id) : _veldalinClient.PermissionTemplates.ListForCompanyAsync(_applicationState.Company.Id);
                }
                if (!string.IsNullOrWhiteSpace(import.CompanyPermissionTemplate) && !isGettingCompanyPermissionTemplates)
                {
                    isGettingCompanyPermissionTemplates = true;
                    // Company permission templates are filtered to the VeldalinDefault type, so
                    // this request differs from the company call above even when both run.
                    PermissionTemplatesParameters parametersCompany = new PermissionTemplatesParameters
                    {
                        FilterTypes = FilterType.VeldalinDefault
                    };
                    listOfCompanyPermissionsTask = _veldalinClient.PermissionTemplates.ListForCompanyAsync(_applicationState.Company.Id, parametersCompany);
                }
                if (!string.IsNullOrWhiteSpace(import.WorkClassification) && !isGettingWorkClassifications)
                {
                    isGettingWorkClassifications = true;
                    listOfWorkClassificationsTask = _veldalinClient.WorkClassifications.ListAsync(_applicationState.Company.Id);
                }
            }

            // Build regions from country input
            List<Veldalin.Imports.Models.Region> regions = new List<Veldalin.Imports.Models.Region>();
            // Countries are lowercased before Distinct, so "Canada", "CANADA" and a null country
            // become "canada" and null, and the blank filter then leaves just "canada".
            var countries = userImportHolder.Imports.Select(import => import?.Country?.ToLower()).Distinct().Where(country => !string.IsNullOrWhiteSpace(country)).ToList();
            // When no row names a country, the region endpoints are never called and
            // REGIONS_AND_SUBREGIONS stays empty.
            if (countries.Any())
            {
                // A region matches when a country value equals either its name or its id, ignoring
                // case, so rows may give either form.
                var existingRegions = (await _veldalinClient.Regions.ListRegionsAsync().ConfigureAwait(false)).ResponseObject.Where(r => countries.Contains(r.Name, StringComparer.OrdinalIgnoreCase) || countries.Contains(r.Id, StringComparer.OrdinalIgnoreCase));
                foreach (var region in existingRegions)
                {
                    var currentRegion = new Veldalin.Imports.Models.Region(region.Name, region.Id);
                    // Subregions are fetched one region at a time, with each request awaited
                    // before the next starts.
                    var subregions = await _veldalinClient.Regions.ListSubRegionsAsync(region.Id).ConfigureAwait(false);
                    currentRegion.Subregions = subregions.ResponseObject.Select(sr => new Veldalin.Imports.Models.SubRegion(sr.Name, sr.Id)).ToList();
                    regions.Add(currentRegion);
                }
            }
            
            List<(string, long, bool?)> existingPermissionTemplates = new List<(string, long, bool?)>();
            // A null task means no row named a default permission template, so the list is left
            // empty instead of being awaited.
            if (listOfPermissionsTask != null)
            {
                var listOfPermissions =  await listOfPermissionsTask.ConfigureAwait(false);
                // Each template keeps its name, server id and project-specific flag, and that flag
                // may be null.
                existingPermissionTemplates = listOfPermissions.ResponseObject.Select(item => (item.Name, item.ServerId, item.IsProjectSpecific)).ToList();
            }

            List<(string, long)> existingCompanyPermissionTemplates = new List<(string, long)>();
            if (listOfCompanyPermissionsTask != null)
            {
                var listOfCompanyPermissions = await listOfCompanyPermissionsTask.ConfigureAwait(false);
                // Only the name and server id are kept for the company-level templates.
                existingCompanyPermissionTemplates = listOfCompanyPermissions.ResponseObject.Select(item => (item.Name, item.ServerId)).ToList();
            }

            List<(string, long)> existingVendors = new List<(string, long)>();
            if(listOfCompanyVendorsTask != null)
            {
                var existingCompanyVendors = await listOfCompanyVendorsTask.ConfigureAwait(false);
                // This call returns the vendor list itself, so there is no ResponseObject to
                // unwrap here.
                existingVendors = existingCompanyVendors.Select(vendor => (vendor.Name, vendor.Id)).ToList();
            }

            List<(string, long)> existingWorkClassifications = new List<(string, long)>();
            if (listOfWorkClassificationsTask != null)
            {
                var listOfWorkClassifications = await listOfWorkClassificationsTask.ConfigureAwait(false);
                existingWorkClassifications = listOfWorkClassifications.ResponseObject.Select(wc => (wc.Name, wc.Id)).ToList();
            }

            // Awaited last; the email address of each existing company user is kept.
            List<string> listOfExistingUsersEmailAddresses = (await listOfCompanyUsersTask.ConfigureAwait(false)).Select(contact => contact.EmailAddress).ToList();

            // The tuples are boxed to object so every lookup fits one dictionary type, and the
            // reader must unpack them with the same shapes, such as (string, long, bool?) for
            // PERMISSIONS.
            Dictionary<string, IList<object>> validations = new Dictionary<string, IList<object>>
            {
                { ListOfExistingFieldKeys.PERMISSIONS, existingPermissionTemplates.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.USERS_EMAIL_ADDRESSES, listOfExistingUsersEmailAddresses.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.VENDORS, existingVendors.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.REGIONS_AND_SUBREGIONS, regions.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.COMPANY_PERMISSIONS, existingCompanyPermissionTemplates.Cast<object>().ToList() },
                { ListOfExistingFieldKeys.WORK_CLASSIFICATIONS, existingWorkClassifications.Cast<object>().ToList() },
            };

            // Reached only after every started request has completed, because a failed request
            // throws at its await and ends the method first.
            Validator.Validate(userImportHolder, validations);
        }
    }
}
