/*
 * Validates a batch of imports in fixed stages: attribute checks on each field come first,
 * followed by the holder's internal, cross-record, against-existing and final validations in that
 * order. The comparison lists are passed only to the against-existing step, and field-level errors
 * are added to each model's ErrorMessages.
 */
using Veldalin.Imports.Attributes;
using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Veldalin.Imports
{
    public static class Validator
    {
        public static void Validate<T>(ImportsHolder<T> importCollection, Dictionary<string, IList<object>> comparisonListsDictionary) where T : BaseImportModel
        {
            // An empty batch skips every stage.
            if (!importCollection.Imports.Any()) { return; }

            _ValidateIndividualFields(importCollection.Imports);

            importCollection.ValidateRecordsInternally();
            importCollection.ValidateRecordsAgainstEachOther();
            importCollection.ValidateAgainstExisting(comparisonListsDictionary);
            importCollection.FinalValidations();
        }

        private static void _ValidateIndividualFields<T>(IList<T> importModels) where T : BaseImportModel
        {
            // Attributes and header names are read once from the first model's properties and
            // matched to each model's properties by position i, which holds while every model
            // lists its properties in that same order.
            var properties = importModels[0].GetType().GetRuntimeProperties();
            var friendlyNames = new List<string>(properties.Count());
            var validationAttributes = new List<List<IValidationAttribute>>(properties.Count());
            foreach (var prop in properties)
            {
                var validations = prop.GetCustomAttributes().OfType<IValidationAttribute>().ToList(); //one time fetch of all validation attributes used in the model
                // A property carrying any validation attribute must also carry
                // HeaderNameAttribute; without it GetCustomAttribute returns null and reading Name
                // throws.
                friendlyNames.Add(validations.Any() ? prop.GetCustomAttribute<HeaderNameAttribute>().Name : string.Empty);
                validationAttributes.Add(new List<IValidationAttribute>(validations));
            }

            foreach (var model in importModels)
            {
                var modelProps = model.GetType().GetRuntimeProperties().ToList();
                for (int i = 0; i < modelProps.Count; i++)
                {
                    if (validationAttributes[i].Any())
                    {
                        // Validated properties must be strings, or this cast throws.
                        var stringVal = (string)modelProps[i].GetValue(model);
                        foreach (var validation in validationAttributes[i])
                        {
                            // Each failing attribute adds its own error, so one field can collect
                            // several.
                            if (!validation.IsValid(stringVal))
                            {
                                model.ErrorMessages.Add(new ErrorMessage(friendlyNames[i], validation.ErrorType, validation.InvalidMessage));
                            }
                        }
                    }
                }
            }
        }
    }
}
