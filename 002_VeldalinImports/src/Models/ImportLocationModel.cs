namespace Veldalin.Imports.Models
{
  using System;
  using System.Linq;
  using System.Collections.Generic;

  using Attributes;
  using Attributes.Validations;

  using ErrorMessages;

  using Utilities;

  using Veldalin.Imports.Properties;

  /// <summary>
  /// This Model is responsible for handling a ImportLocation. An Import Location
  /// has 6 divisions and all information stored in those divisions
  /// to be useable by the api. Additionally, it holds a nested list of children and whether
  /// or not it is a root model.
  /// </summary>
  public class ImportLocationModel : BaseImportModel
  {
    #region Properties

    /// <summary>
    /// Initialized here so Children is never null before the tree is assembled.
    /// </summary>
    public List<ImportLocationModel> Children { get; set; } = new List<ImportLocationModel>();

    private string _division1;
    private string _division2;
    private string _division3;
    private string _division4;
    private string _division5;
    private string _division6;

    /// <summary>
    /// Column indexes 0 to 5 give the export order of the six tiers.
    /// </summary>
    [HeaderName("Tier 1", 0)]
    [AllCharactersValid]
    [ValidLocationName]
    public string Division1
    {
      get => _division1;
      // Null cells stay null. Blank and null tiers are treated alike by the path methods.
      set => _division1 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Tier 2", 1)]
    [AllCharactersValid]
    [ValidLocationName]
    public string Division2
    {
      get => _division2;
      set => _division2 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Tier 3", 2)]
    [AllCharactersValid]
    [ValidLocationName]
    public string Division3
    {
      get => _division3;
      set => _division3 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Tier 4", 3)]
    [AllCharactersValid]
    [ValidLocationName]
    public string Division4
    {
      get => _division4;
      set => _division4 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Tier 5", 4)]
    [AllCharactersValid]
    [ValidLocationName]
    public string Division5
    {
      get => _division5;
      set => _division5 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Tier 6", 5)]
    [AllCharactersValid]
    [ValidLocationName]
    public string Division6
    {
      get => _division6;
      set => _division6 = CharacterFixer.CleanIfNotNull(value);
    }

    public long? ParentId { get; set; }

    public long? ServerId { get; set; }

    /// <summary>
    /// SetOnceProperty for determining this objects Location
    /// </summary>
    private SetOnceProperty<string> _fullLocation;

    /// <summary>
    /// SetOnceProperty for determining this objects Location
    /// </summary>
    private SetOnceProperty<string> _location;

    /// <summary>
    /// SetOnceProperty for determining this model is a root model
    /// </summary>
    private SetOnceProperty<bool> _isRoot;

    /// <summary>
    /// SetOnceProperty for determining this objects parent's full location
    /// </summary>
    private SetOnceProperty<string> _parentFullLocation;

    /// <summary>
    /// Unparsed full location value. This field represents the full
    /// full path to the model.
    /// </summary>
    public string FullLocation => _fullLocation.Value;

    /// <summary>
    /// Leaf location value
    /// </summary>
    public string Location => _location.Value;

    /// <summary>
    /// Bool value determining whether this object is a root object within its tree
    /// </summary>
    public bool IsRoot => _isRoot.Value;

    /// <summary>
    /// Import value of this object's parent's FullLocation
    /// </summary>
    public string ParentFullLocation => _parentFullLocation.Value;

    #endregion

    /// <summary>
    /// Constructor for ImportLocationModel.
    /// Will trigger SetOnceProperties to evaluate.
    /// </summary>
    public ImportLocationModel()
    {
      _InitializeConstructedFields();
    }

    /// <summary>
    /// The path is split on '&gt;', the same separator FullLocation uses. A null argument throws.
    /// Segments beyond the sixth are ignored, and missing ones leave their tiers null.
    /// </summary>
    public ImportLocationModel(string fullLocation)
    {
      var locations = fullLocation.Split('>').ToList();
      // Assigning through the properties makes each segment pass through the same cleaning as
      // values read from a file.
      Division1 = locations.ElementAtOrDefault(0);
      Division2 = locations.ElementAtOrDefault(1);
      Division3 = locations.ElementAtOrDefault(2);
      Division4 = locations.ElementAtOrDefault(3);
      Division5 = locations.ElementAtOrDefault(4);
      Division6 = locations.ElementAtOrDefault(5);
      // The lazy fields are created after the tiers are set. Being lazy, they would still read the
      // tiers on first access either way.
      _InitializeConstructedFields();
    }

    /// <summary>
    /// The fields cannot be readonly because they are assigned here rather than in a constructor.
    /// </summary>
    private void _InitializeConstructedFields()
    {
      _fullLocation = new SetOnceProperty<string>(_SetFullLocation);
      _location = new SetOnceProperty<string>(_SetLocation);
      _isRoot = new SetOnceProperty<bool>(_SetIsRoot);
      _parentFullLocation = new SetOnceProperty<string>(_SetParentFullLocation);
    }

    /// <summary>
    /// Creates a FullLocation string appended with '>'
    /// </summary>
    /// <returns>A string representing the full location of this object</returns>
    private string _SetFullLocation()
    {
      // Example: "Site", blank, "Room 1" gives "Site>" + MissingLocationMessage + ">Room 1".
      // Trailing blanks are dropped, and all blank gives an empty string.
      List<string> divisions = new List<string>
      {
        Division1, Division2, Division3, Division4, Division5, Division6
      };
      var locations = new List<string>();
      var lastString = divisions.LastOrDefault(loc => !String.IsNullOrWhiteSpace(loc));
      var lastIndex = lastString == null ? -1 : divisions.LastIndexOf(lastString);

      for (var i = 0; i < divisions.Count; i++)
      {
        var division = divisions[i];
        if (!String.IsNullOrWhiteSpace(division))
        {
          locations.Add(division);
        }
        else if (i < lastIndex)
        {
          locations.Add(Resources.MissingLocationMessage);
        }
      }

      return String.Join(">", locations);
    }

    /// <summary>
    /// Determines the the Location value of this object
    /// </summary>
    /// <returns>A string representing the location</returns>
    private string _SetLocation()
    {
      // Listed deepest first, so the first non-blank tier is the leaf. When every tier is blank,
      // the result is an empty string.
      List<string> locations = new List<string>
      {
        Division6, Division5, Division4, Division3, Division2, Division1
      };
      return locations.FirstOrDefault(loc => !String.IsNullOrWhiteSpace(loc)) ?? String.Empty;
    }

    /// <summary>
    /// Determines if this object is a root
    /// </summary>
    /// <returns>Bool value representing whether this object is a root</returns>
    private bool _SetIsRoot()
    {
      // A root may have only Division1 filled. A row with every tier blank is also a root.
      List<string> locations = new List<string>
      {
        Division6, Division5, Division4, Division3, Division2
      };

      return locations.All(String.IsNullOrWhiteSpace);
    }

    /// <summary>
    /// Creates a string value representing this object's parent FullLocation
    /// </summary>
    /// <returns>String representing the objects parent's full location</returns>
    private string _SetParentFullLocation()
    {
      // Example: "Site", "Floor", "Room" gives [null, null, null, "Room", "Floor", "Site"].
      // Removing index 3 and everything before it leaves ["Floor", "Site"], which becomes
      // "Site>Floor".
      List<string> locations = new List<string>
      {
        Division6, Division5, Division4, Division3, Division2, Division1
      };
      var index = locations.IndexOf(Location);
      for (var i = index; i >= 0; i--)
      {
        locations.RemoveAt(i);
      }

      // The list is reversed back into tier order before joining. Inner blank tiers become the
      // missing placeholder, as in FullLocation, and a root yields an empty string.
      locations.Reverse();

      return String.Join(">", locations.Select(loc => String.IsNullOrWhiteSpace(loc) ? Resources.MissingLocationMessage : loc));
    }
  }
}
