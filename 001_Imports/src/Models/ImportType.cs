/*
 * Lists the kinds of import, including flat and tiered custom segments.
 */
namespace Imports.Models;

public enum ImportType
{
  Users,
  Vendors,
  CostCodes,
  Locations,
  Submittals,
  Punch,
  Contacts,
  Schedule,
  Segments,
  CustomSegmentsFlat,
  CustomSegmentsTiered
}
