using Veldalin.Imports.Attributes;
using Veldalin.Imports.Attributes.Validations;
using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Utilities;

namespace Veldalin.Imports.Models {
    /// <summary>
    ///     This Model is responsible for handling an ImportContact. An Import Contact
    ///     has a first name, last name, is employee of, employee id, and work classification.
    /// </summary>
    public class ImportContactModel : BaseImportModel {
        #region Properties

        /// <summary>
        /// Backing fields exist so that every assignment, including one made by CsvHelper while
        /// reading, passes through the cleaning setter.
        /// </summary>
        private string _employeeId;
        private string _firstName;
        private string _lastName;
        private string _workClassification;

        /// <summary>
        ///     The contact's first name
        /// </summary>
        [HeaderName("First Name", 0)]
        [AllCharactersValid]
        [NotBlank]
        public string FirstName {
            get => _firstName;
            // CleanString runs even on null or blank input. Unlike the tier models, this does not
            // use CleanIfNotNull.
            set => _firstName = CharacterFixer.CleanString(value);
        }

        /// <summary>
        ///     The contact's last name
        /// </summary>
        [HeaderName("Last Name", 1)]
        [AllCharactersValid]
        [NotBlank]
        public string LastName {
            // The same cleaning as FirstName applies, so validators see the cleaned value, not the
            // raw cell.
            get => _lastName;
            set => _lastName = CharacterFixer.CleanString(value);
        }

        /// <summary>
        ///     The contact's employee status
        /// </summary>
        [HeaderName("Is Employee", 2)]
        [SpecificMatch(false, "yes", "no")]
        public string IsEmployeeOf { get; set; }

        /// <summary>
        ///     The contact's employee id
        /// </summary>
        [HeaderName("Employee Id", 3)]
        [AllCharactersValid]
        public string EmployeeId {
            // The employee id is cleaned but carries no NotBlank attribute, so it may stay empty.
            get => _employeeId;
            set => _employeeId = CharacterFixer.CleanString(value);
        }

        /// <summary>
        ///     The contact's work classification id
        /// </summary>
        public long? WorkClassificationId { get; set; }

        /// <summary>
        ///     The Contact's work classification, may be null
        /// </summary>
        [HeaderName("Work Classification", 4)]
        [AllCharactersValid]
        public string WorkClassification {
            // WorkClassificationId has no HeaderName, so it is never read from or written to the
            // file. Only this text column is mapped.
            get => _workClassification;
            set => _workClassification = CharacterFixer.CleanString(value);
        }

        #endregion
    }
}
