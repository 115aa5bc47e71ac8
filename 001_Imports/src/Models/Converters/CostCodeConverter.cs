/*
 * Maps an imported cost code row to the sync request bodies for company-level and project-level
 * cost codes. Both methods copy ParentId and Code and send Description as Name. They set Id only
 * when the row already has a ServerId.
 */
using Veldalin.Api.Models;
using Veldalin.Imports.Models;

namespace Imports.Models.Converters
{
    public static class CostCodeConverter
    {
        public static CompanyCostCodeSyncBodyUpdate ConvertToCompanyCostCodeBodyUpdate(ImportCostCodeModel model)
        {
            var companyCostCodeModel = new CompanyCostCodeSyncBodyUpdate()
            {
                ParentId = model.ParentId,
                Code = model.Code,
                Name = model.Description
            };

            // When ServerId is null, Id keeps the body's default, so the row is sent with no
            // identifier.
            if (model.ServerId.HasValue)
                companyCostCodeModel.Id = model.ServerId;

            return companyCostCodeModel;
        }

        public static ProjectCostCodeSyncBodyUpdate ConvertToProjectCostCodeSyncBodyUpdate(ImportCostCodeModel model)
        {
            var projectCostCodeModel = new ProjectCostCodeSyncBodyUpdate()
            {
                ParentId = model.ParentId,
                Code = model.Code,
                Name = model.Description
            };

            if (model.ServerId.HasValue)
                projectCostCodeModel.Id = model.ServerId;

            return projectCostCodeModel;
        }
    }
}
