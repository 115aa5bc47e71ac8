/*
 * Holds one row of a schedule import, with each text column kept in a private field. Every setter
 * except Task Type's passes its value through CharacterFixer.CleanString, so the getters return
 * cleaned text. HeaderName ties each column to a title, a Color value and an index from 0 to 13.
 * ParentId, Children and ResourceIds are not tied to columns and give room to link rows into a
 * tree and to map string keys to long ids. IsRoot is derived from ParentName through a
 * SetOnceProperty built in the constructor.
 */
using Veldalin.Imports.Attributes;
using Veldalin.Imports.Attributes.Validations;
using Veldalin.Imports.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// Schedule Import Model.
    /// </summary>
    public class ImportScheduleModel : BaseImportModel
    {
        private string _taskName;
        private string _startDatetime;
        private string _finishDatetime;
        private string _percentage;
        private string _baselineStartDatetime;
        private string _baselineFinishDatetime;
        private string _actualStartDatetime;
        private string _actualFinishDatetime;
        private string _resources;
        private string _parentName;
        private string _isCriticalPath;
        private string _notes;
        private string _id;

        /// <summary>
        /// Public field, not a property, with no attribute and a null starting value.
        /// </summary>
        public long? ParentId;
        public List<ImportScheduleModel> Children { get; set; } = new List<ImportScheduleModel>();
        /// <summary>
        /// Maps a string key to a long id. It starts empty rather than null.
        /// </summary>
        public Dictionary<string, long> ResourceIds = new Dictionary<string, long>();
        /// <summary>
        /// Supplies IsRoot. Its value comes from _SetIsRoot over ParentName, so IsRoot should be
        /// read only once ParentName has been assigned.
        /// </summary>
        private readonly SetOnceProperty<bool> _isRoot;

        public ImportScheduleModel()
        {
            // The method group _SetIsRoot is passed as the value source, which has to happen in
            // the constructor because field initializers cannot refer to instance methods.
            _isRoot = new SetOnceProperty<bool>(_SetIsRoot);
        }

        [HeaderName("Task Name", Color.Red, 0)]
        [AllCharactersValid, NotBlank]
        public string TaskName
        {
            get => _taskName;
            set => _taskName = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// The only column with an auto-property. Task Type is stored as given, without the
        /// CleanString step the other setters apply.
        /// </summary>
        [HeaderName("Task Type", Color.Red, 1)]
        [SpecificMatch(false, "task", "milestone")]
        public string TaskType { get; set; }

        [HeaderName("Start Datetime", Color.Red, 2)]
        [DateTimeFormat, AllCharactersValid, NotBlank]
        public string StartDatetime
        {
            get => _startDatetime;
            set => _startDatetime = CharacterFixer.CleanString(value);
        }

        [HeaderName("Finish Datetime", Color.Orange, 3)]
        [DateTimeFormat, AllCharactersValid]
        public string FinishDatetime
        {
            get => _finishDatetime;
            set => _finishDatetime = CharacterFixer.CleanString(value);
        }

        [HeaderName("Parent Name", Color.Green, 4)]
        [AllCharactersValid]
        public string ParentName
        {
            get => _parentName;
            set => _parentName = CharacterFixer.CleanString(value);
        }

        [HeaderName("Percent Complete", Color.Green, 5)]
        [Percent, AllCharactersValid]
        public string PercentComplete
        {
            get => _percentage;
            set => _percentage = CharacterFixer.CleanString(value);
        }

        [HeaderName("Baseline Start Datetime", Color.Green, 6)]
        [DateTimeFormat, AllCharactersValid]
        public string BaselineStartDatetime
        {
            get => _baselineStartDatetime;
            set => _baselineStartDatetime = CharacterFixer.CleanString(value);
        }

        [HeaderName("Baseline Finish Datetime", Color.Green, 7)]
        [DateTimeFormat, AllCharactersValid]
        public string BaselineFinishDatetime
        {
            get => _baselineFinishDatetime;
            set => _baselineFinishDatetime = CharacterFixer.CleanString(value);
        }

        [HeaderName("Actual Start Datetime", Color.Green, 8)]
        [DateTimeFormat, AllCharactersValid]
        public string ActualStartDatetime
        {
            get => _actualStartDatetime;
            set => _actualStartDatetime = CharacterFixer.CleanString(value);
        }

        [HeaderName("Actual Finish Datetime", Color.Green, 9)]
        [DateTimeFormat, AllCharactersValid]
        public string ActualFinishDatetime
        {
            get => _actualFinishDatetime;
            set => _actualFinishDatetime = CharacterFixer.CleanString(value);
        }

        [HeaderName("Resources", Color.Green, 10)]
        [AllCharactersValid]
        public string Resources
        {
            get => _resources;
            set => _resources = CharacterFixer.CleanString(value);
        }

        public bool IsRoot => _isRoot.Value;

        [HeaderName("Critical Path?", Color.Green, 11)]
        [SpecificMatch(false, "yes", "no"), AllCharactersValid]
        public string CriticalPath
        {
            get => _isCriticalPath;
            set => _isCriticalPath = CharacterFixer.CleanString(value);
        }

        [HeaderName("Notes", Color.Green, 12)]
        [AllCharactersValid]
        public string Notes
        {
            get => _notes;
            set => _notes = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// The row's id arrives as text and is checked with Numeric, unlike ParentId, which is a
        /// long.
        /// </summary>
        [HeaderName("Id", Color.Green, 13)]
        [Numeric(false)]
        public string Id
        {
            get => _id;
            set => _id = CharacterFixer.CleanString(value);
        }

        /// <summary>
        /// Puts ParentName in a one-item list and tests that every item is null, empty or
        /// whitespace, so the row is a root exactly when no parent name was given. For example,
        /// ParentName "Phase 1" gives false and "   " gives true. The value read here has already
        /// passed through CleanString in the setter.
        /// </summary>
        private bool _SetIsRoot()
        {
            List<string> parents = new List<string>
            {
                ParentName
            };
            return parents.All(string.IsNullOrWhiteSpace);
        }
    }
}
