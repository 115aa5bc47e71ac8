/*
 * Holds one row of a tiered classification import: the Level 1 to Level 5 columns give the row's
 * code at each depth, and Description names it. Each level setter passes its value through
 * CharacterFixer.CleanIfNotNull. Four SetOnceProperty fields built in the constructor derive
 * FullCode, Code, IsRoot and ParentFullCode from the five levels, so these should be read only
 * after the levels are set. FullCode and ParentFullCode join levels the same way, so a child's
 * ParentFullCode equals its parent's FullCode. For example, levels "01", "200" give FullCode
 * "01-200", and levels "01", "200", "300" give ParentFullCode "01-200".
 */
using Veldalin.Imports.Attributes;
using Veldalin.Imports.Attributes.Validations;
using Veldalin.Imports.Properties;
using Veldalin.Imports.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace Veldalin.Imports.Models
{
    /// <summary>
    /// Import classifications with tiered restrictions, plotted with divider columns in the same file
    /// </summary>
    public class ImportSegmentItemTieredModel : BaseImportModel, Holders.ITieredImportModel<ImportSegmentItemTieredModel>
    {
        private string _division1;
        private string _division2;
        private string _division3;
        private string _division4;
        private string _division5;
        
        private readonly SetOnceProperty<string> _fullCode;
        private readonly SetOnceProperty<string> _code;
        private readonly SetOnceProperty<bool> _isRoot;
        private readonly SetOnceProperty<string> _parentFullCode;

        public ImportSegmentItemTieredModel()
        {
            // Method groups used as value sources must be bound here, since field initializers
            // cannot refer to instance methods.
            _fullCode = new SetOnceProperty<string>(_SetFullCode);
            _code = new SetOnceProperty<string>(_SetCode);
            _isRoot = new SetOnceProperty<bool>(_SetIsRoot);
            _parentFullCode = new SetOnceProperty<string>(_SetParentFullCode);
        }

        /// <summary>
        /// Only Level 1 carries NotBlank, so deeper levels may be empty.
        /// </summary>
        [NotBlank]
        [HeaderName("Level 1", 0)]
        [AllCharactersValid]
        public string Division1
        {
            get => _division1;
            set => _division1 = CharacterFixer.CleanIfNotNull(value);
        }

        [HeaderName("Level 2", 1)]
        [AllCharactersValid]
        public string Division2
        {
            get => _division2;
            set => _division2 = CharacterFixer.CleanIfNotNull(value);
        }

        [HeaderName("Level 3", 2)]
        [AllCharactersValid]
        public string Division3
        {
            get => _division3;
            set => _division3 = CharacterFixer.CleanIfNotNull(value);
        }

        [HeaderName("Level 4", 3)]
        [AllCharactersValid]
        public string Division4
        {
            get => _division4;
            set => _division4 = CharacterFixer.CleanIfNotNull(value);
        }

        [HeaderName("Level 5", 4)]
        [AllCharactersValid]
        public string Division5
        {
            get => _division5;
            set => _division5 = CharacterFixer.CleanIfNotNull(value);
        }
        
        [NotBlank, AllCharactersValid]
        [HeaderName("Description", 5)]
        public string Description { get; set; }
        /// <summary>
        /// ParentId and ServerId are not tied to columns and start as null.
        /// </summary>
        public long? ParentId { get; set; }
        public long? ServerId { get; set; }
        public string FullCode => _fullCode.Value;
        public string Code => _code.Value;
        public List<ImportSegmentItemTieredModel> Children { get; set; } = new List<ImportSegmentItemTieredModel>();
        public bool IsRoot => _isRoot.Value;
        public string ParentFullCode => _parentFullCode.Value;

        /// <summary>
        /// Joins the levels with "-" from Level 1 down to the deepest non-blank one. A blank level
        /// above that depth takes Resources.MissingCostCodeMessage, and blanks below it are
        /// dropped. Levels "01", blank, "300" give "01", then the placeholder, then "300". All
        /// levels blank give an empty string.
        /// </summary>
        private string _SetFullCode()
        {
            var codes = new List<string> { Division1, Division2, Division3, Division4, Division5 };
            var serverCode = new List<string>();
            var lastCode = codes.LastOrDefault(code => !string.IsNullOrWhiteSpace(code));
            // LastIndexOf lands on the deepest non-blank slot even if the same text appears at a
            // shallower level, because every later slot is blank and cannot match. With no
            // non-blank level, -1 stops the placeholder branch from firing.
            var lastIndex = lastCode == null ? -1 : codes.LastIndexOf(lastCode);
            for (int i = 0; i < codes.Count; i++)
            {
                var division = codes[i];
                if (!string.IsNullOrWhiteSpace(division))
                {
                    serverCode.Add(division);
                }
                else if (i < lastIndex)
                {
                    serverCode.Add(Resources.MissingCostCodeMessage);
                }
            }
            return string.Join("-", serverCode);
        }

        /// <summary>
        /// Returns the deepest non-blank level, searching from Level 5 up to Level 1, or an empty
        /// string when all are blank. Levels "01" and "200" give "200".
        /// </summary>
        private string _SetCode()
        {
            var codes = new List<string>();
            codes.Add(Division5);
            codes.Add(Division4);
            codes.Add(Division3);
            codes.Add(Division2);
            codes.Add(Division1);

            return codes.FirstOrDefault(code => !string.IsNullOrWhiteSpace(code)) ?? string.Empty;
        }

        /// <summary>
        /// Level 1 is not checked, so a row is a root whenever Levels 2 to 5 are all blank.
        /// </summary>
        private bool _SetIsRoot()
        {
            List<string> codes = new List<string> { Division5, Division4, Division3, Division2 };
            return codes.All(string.IsNullOrWhiteSpace);
        }
        
        /// <summary>
        /// Removes Code's slot and every deeper slot, leaving only ancestor levels, then reverses
        /// them into Level 1 first order. For levels "01", blank, "300", the list is [null, null,
        /// "300", null, "01"]. Code "300" is at index 2, and removing indices 2, 1 and 0 leaves
        /// [null, "01"], which reverses to "01" followed by the placeholder. A root row holding
        /// only "01" loses every slot and returns an empty string.
        /// </summary>
        private string _SetParentFullCode()
        {
            var codes = new List<string> { Division5, Division4, Division3, Division2, Division1 };
            // IndexOf scans deepest first, so when the same text appears at two levels it finds
            // the deeper one, which is Code's own slot.
            var index = codes.IndexOf(Code);
            while (index >= 0)
            {
                codes.RemoveAt(index);
                // Stepping the index down after each RemoveAt keeps it on the next deeper slot,
                // because entries before the removed one do not shift.
                index--;
            }

            codes.Reverse();
            // Blank ancestor levels take the placeholder, as they do in FullCode.
            return string.Join("-", codes.Select(code => string.IsNullOrWhiteSpace(code) ? Resources.MissingCostCodeMessage : code));
        }
    }
}
