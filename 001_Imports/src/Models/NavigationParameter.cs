using Veldalin.Imports.Holders;
using Veldalin.Imports.Models;
using static Veldalin.Imports.ImportConstants;

namespace Imports.Models
{
    /// <summary>
    /// <see cref="NavigationParameter"/> is used to pass the parameters between ViewModels
    /// </summary>
    public class NavigationParameter
    {
        /// <summary>
        /// <see cref="NavigationParameter"/> is used to pass the parameters (Default Constructor)
        /// </summary>
        public NavigationParameter()
        {
        }

        /// <summary>
        /// <see cref="NavigationParameter"/> is used to pass the parameters (Overload Constructor)
        /// </summary>
        /// <param name="isProjectLevel"></param>
        /// <param name="importType"></param>
        /// <param name="importAction"></param>
        public NavigationParameter(bool isProjectLevel, ImportType importType, ImportAction importAction)
        {
            // Segment id, import holder and schedule temp file are not set here and must be
            // assigned separately when needed.
            IsProjectLevel = isProjectLevel;
            ImportType = importType;
            ImportAction = importAction;
        }

        #region Public Fields...

        /// <summary>
        /// Determines whether the import is Company Level or Project Level
        /// </summary>
        public bool IsProjectLevel { get; set; }

        /// <summary>
        /// Type of the import
        /// </summary>
        public ImportType ImportType { get; set; }

        /// <summary>
        /// ImportAction includes My imports and Import types
        /// </summary>
        public ImportAction ImportAction { get; set; }

        /// <summary>
        /// Holds the data while importing
        /// </summary>
        public IImportsHolder ImportsHolder { get; set; }

        /// <summary>
        /// Id for the selected segment
        /// </summary>
        public long SelectedSegmentId { get; set; }

        /// <summary>
        /// Temp file information for schedule import (only for schedule import)
        /// </summary>
        public ScheduleTempFile? ScheduleTempFile { get; set; }

        #endregion Public Fields...
    }
}
