using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Veldalin.Imports.Models;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Attributes.Validations
{
    /// <summary>
    /// Not thread-safe: the cached PropertyInfos are shared static state for all calls.
    /// </summary>
    public static class CountryStateValidator
    {
        private static PropertyInfo _countryPropertyInfo;
        private static PropertyInfo _statePropertyInfo;
        private static string _cacheKey;

        /// <summary>
        ///     Validate the country and the state of the model
        /// </summary>
        /// <typeparam name="T">The type of model being validated</typeparam>
        /// <param name="model">The model being validated</param>
        /// <param name="countryProperty">The property that represents the country in the model</param>
        /// <param name="stateProperty">The property that represents the state in the model</param>
        public static void Validate<T>(T model, Expression<Func<T, string>> countryProperty,
            Expression<Func<T, string>> stateProperty, IList<Region> regions) where T : BaseImportModel
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            // The expressions are compiled again on every call, which costs time for each row.
            var country = countryProperty.Compile().Invoke(model);
            var state = stateProperty.Compile().Invoke(model);

            // Recorded before the blank-country return, so a state given without a country is
            // still reported.
            if (_HasStateAndNotCountry(country, state))
            {
                model.ErrorMessages.Add(new ErrorMessage("Country", ErrorType.Error, Resources.ErrorMessageHasStateNotCountry));
            }

            if (string.IsNullOrWhiteSpace(country))
                return;


            // Handle the region

            var countryObject = regions.FirstOrDefault(r => r.FullName.Equals(country, StringComparison.OrdinalIgnoreCase) ||
                                                             r.Code.Equals(country, StringComparison.OrdinalIgnoreCase));

            // Check if country exists
            if (countryObject == null)
            {
                model.ErrorMessages.Add(new ErrorMessage("Country", ErrorType.Error, Resources.ErrorMessageUnrecognizedCountry));
                // Returning here leaves both fields as they were typed, and the state is not
                // checked.
                return;
            }

            // The cache is keyed by model type and both property expressions, so other
            // properties of the same type are looked up again.
            var cacheKey = typeof(T).FullName + countryProperty + stateProperty;
            if (_cacheKey != cacheKey)
            {
                // Each expression must be a direct property access such as m => m.Country;
                // anything else throws an InvalidCastException or gives a null PropertyInfo.
                _countryPropertyInfo = ((MemberExpression)countryProperty.Body).Member as PropertyInfo;
                _statePropertyInfo = ((MemberExpression)stateProperty.Body).Member as PropertyInfo;
                _cacheKey = cacheKey;
            }

            // Should pass the check now. Replace the input with the proper code.
            // Note that this is necessary for both US and not-US. For example, Japan's code is "JP"
            _countryPropertyInfo.SetValue(model, countryObject.Code);


            // Handle the state
            if (!string.IsNullOrWhiteSpace(state))
            {
                var stateObject = countryObject.Subregions.FirstOrDefault(r => r.FullName.Equals(state, StringComparison.OrdinalIgnoreCase) ||
                                                                                r.Code.Equals(state, StringComparison.OrdinalIgnoreCase));

                // Check if state exists
                if (stateObject == null)
                {
                    model.ErrorMessages.Add(new ErrorMessage("State", ErrorType.Error, Resources.ErrorMessageUnrecognizedState));

                    return;
                }

                // An unknown state leaves the typed text in place, while the country has already
                // been replaced with its code.
                _statePropertyInfo.SetValue(model, stateObject.Code);
            }
        }

        private static bool _HasStateAndNotCountry(string country, string state)
        {
            return !string.IsNullOrWhiteSpace(state) && string.IsNullOrWhiteSpace(country);
        }
    }
}
