/*
 * Nests the ImportAction enum naming four kinds of import operation.
 */
namespace Veldalin.Imports
{
    public static class ImportConstants
    {
        public enum ImportAction
        {
            Add,
            Update,
            Select,
            ImportContacts
        }
    }
}
