/*
 * Builds a ResolvableWarning from one location name, used twice: inside the column label "Location
 * X" and on its own as the issue. Both texts come from Resources.
 */
using Veldalin.Imports.Properties;

namespace Veldalin.Imports.Models.ErrorMessages
{
    public class NewLocationWarningMessage : ResolvableWarning
    {
        public NewLocationWarningMessage(string location)
            : base($"Location {location}", location, Resources.WarningMessageNewLocation)
        {
        }

        public override string DisplayInstructionalMessage => Resources.InstructionalWarningMessagesNewLocations;
    }
}
