/*
 * Holds snake_case tool identifier strings and a ToolType enum; the two are separate lists, and
 * nothing here maps one to the other.
 */
namespace Imports.Constants;

public static class Tools
{
  public const string ADMIN = "admin";
  public const string AGENDA = "agenda";
  public const string BIDDING = "bidding";
  public const string CALENDAR = "calendar";
  public const string CHANGE_ORDERS = "change_orders";
  public const string COMMITMENTS = "commitments";
  public const string COMMUNICATION = "communication";
  public const string DAILY_LOG = "daily_log";
  public const string DIRECTORY = "directory";
  public const string DOCUMENTS = "documents";
  public const string DRAWINGS = "drawing_log";
  /// <summary>
  /// This value differs from the constant's name, as do those for INSPECTIONS, PHOTOS,
  /// SPECIFICATIONS and SUBMITTALS, so match on the value, not the name.
  /// </summary>
  public const string FORMS = "forms";
  public const string IMPORTS = "imports";
  public const string INSPECTIONS = "checklists";
  public const string LOCATIONS = "locations";
  public const string MEETINGS = "meetings";
  public const string OBSERVATIONS = "observations";
  public const string PHOTOS = "images";
  public const string PRIME_CONTRACT = "prime_contract";
  public const string PUNCH_LIST = "punch_list";
  public const string REPORTS = "reports";
  public const string RFI = "rfi";
  public const string SPECIFICATIONS = "specification_sections";
  public const string SUBMITTALS = "submittal_log";
  public const string TRANSMITTALS = "transmittals";
}

public enum ToolType
{
  /// <summary>
  /// None is the first member, so it has the value 0 and is the default of an unset ToolType.
  /// </summary>
  None,
  Admin,
  Agenda,
  Bidding,
  Calendar,
  ChangeOrders,
  Commitments,
  Communication,
  DailyLog,
  Directory,
  Documents,
  Drawings,
  Forms,
  Imports,
  Inspections,
  Meetings,
  Observations,
  Photos,
  PrimeContract,
  PunchList,
  Reports,
  Rfi,
  Specifications,
  Submittals,
  Transmittals,
  /// <summary>
  /// Members take implicit values by position, so moving Locations into alphabetical order would
  /// change the number of every member after it.
  /// </summary>
  Locations
}
