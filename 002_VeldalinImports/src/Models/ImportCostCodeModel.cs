namespace Veldalin.Imports.Models
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Attributes;
  using Attributes.Validations;
  using ErrorMessages;
  using Utilities;

  /// <summary>
  /// This Model is responsible for handling a ImportCostCode. An Import CostCode
  /// has 5 divisions, a description, and all information stored in those divisions
  /// to be useable by the api. Additionally, it holds a nested list of children
  /// and whether or not it is a root model.
  /// </summary>
  public class ImportCostCodeModel : BaseImportModel, Holders.ITieredImportModel<ImportCostCodeModel>
  {
    /// <summary>
    /// Initialized here so Children is never null on a new instance, even before any tree is built.
    /// </summary>
    public List<ImportCostCodeModel> Children { get; set; } = new List<ImportCostCodeModel>();
    #region Properties

    private string _division1;
    private string _division2;
    private string _division3;
    private string _division4;
    private string _division5;

    /// <summary>
    /// Column indexes 0 to 4 give the export order of the tiers, with Description at index 5.
    /// </summary>
    [HeaderName("Cost Code Tier 1", 0)]
    [AllCharactersValid]
    public string Division1
    {
      get => _division1;
      // Null cells stay null rather than being cleaned. The path methods treat null and whitespace
      // the same.
      set => _division1 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Cost Code Tier 2", 1)]
    [AllCharactersValid]
    public string Division2
    {
      get => _division2;
      set => _division2 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Cost Code Tier 3", 2)]
    [AllCharactersValid]
    public string Division3
    {
      get => _division3;
      set => _division3 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Cost Code Tier 4", 3)]
    [AllCharactersValid]
    public string Division4
    {
      get => _division4;
      set => _division4 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Cost Code Tier 5", 4)]
    [AllCharactersValid]
    public string Division5
    {
      get => _division5;
      set => _division5 = CharacterFixer.CleanIfNotNull(value);
    }

    [HeaderName("Description", 5)]
    [NotBlank]
    [AllCharactersValid]
    public string Description { get; set; }

    public long? ParentId { get; set; }

    public long? ServerId { get; set; }

    /// <summary>
    /// SetOnceProperty for determining this objects FullCode
    /// </summary>
    private readonly SetOnceProperty<string> _fullCode;

    /// <summary>
    /// SetOnceProperty for determining this objects Code
    /// </summary>
    private readonly SetOnceProperty<string> _code;

    /// <summary>
    /// SetOnceProperty for determining this model is a root model
    /// </summary>
    private readonly SetOnceProperty<bool> _isRoot;

    /// <summary>
    /// SetOnceProperty for determining this objects parent's full code
    /// </summary>
    private readonly SetOnceProperty<string> _parentFullCode;

    /// <summary>
    /// Unparsed full cost code value. This field represents the full
    /// full path to the model.
    /// </summary>
    public string FullCode => _fullCode.Value;

    /// <summary>
    /// Leaf code value
    /// </summary>
    public string Code => _code.Value;

    /// <summary>
    /// Bool value determining whether this object is a root object within its tree
    /// </summary>
    public bool IsRoot => _isRoot.Value;

    /// <summary>
    /// Import value of this object's parent's FullCost
    /// </summary>
    public string ParentFullCode => _parentFullCode.Value;

    #endregion

    /// <summary>
    /// Constructor for ImportCostCodeModel.
    /// Will trigger SetOnceProperties to evaluate.
    /// </summary>
    public ImportCostCodeModel()
    {
      // Each value is computed lazily by its delegate and then fixed. The divisions must therefore
      // be set before FullCode, Code, IsRoot or ParentFullCode is first read; later changes are
      // not reflected.
      _fullCode = new SetOnceProperty<string>(_SetFullCode);
      _code = new SetOnceProperty<string>(_SetCode);
      _isRoot = new SetOnceProperty<bool>(_SetIsRoot);
      _parentFullCode = new SetOnceProperty<string>(_SetParentFullCode);
    }

    /// <summary>
    /// Creates a FullCode string appended with '-'
    /// </summary>
    /// <returns>A string representing the full code of this object</returns>
    private string _SetFullCode()
    {
      // Example: tiers "01", blank, "200", blank, blank give "01-" + MissingCostCodeMessage +
      // "-200". Inner gaps get the placeholder, and trailing blanks are dropped.
      List<string> divisions = new List<string>
      {
        Division1, Division2, Division3, Division4, Division5
      };
      var code = new List<string>();
      var lastString = divisions.LastOrDefault(division => !String.IsNullOrWhiteSpace(division));
      var lastIndex = lastString == null ? -1 : divisions.LastIndexOf(lastString);

      for (var i = 0; i < divisions.Count; i++)
      {
        var division = divisions[i];
        if (!String.IsNullOrWhiteSpace(division))
        {
          code.Add(division);
        }
        else if (i < lastIndex)
        {
          // The placeholder is added only before the last filled tier. If every tier is blank, the
          // result is an empty string.
          code.Add(Properties.Resources.MissingCostCodeMessage);
        }
      }

      return String.Join("-", code);
    }

    /// <summary>
    /// Determines the the Code value of this object
    /// </summary>
    /// <returns>A string representing the code</returns>
    private string _SetCode()
    {
      // The tiers are listed deepest first, so the first non-blank one is the leaf. For example,
      // "01", "02", blank gives "02".
      var codes = new List<string>();
      codes.Add(Division5);
      codes.Add(Division4);
      codes.Add(Division3);
      codes.Add(Division2);
      codes.Add(Division1);
      // When all tiers are blank, Code is an empty string, not null.
      return codes.FirstOrDefault(code => !String.IsNullOrWhiteSpace(code)) ?? String.Empty;
    }

    /// <summary>
    /// Determines if this object is a root
    /// </summary>
    /// <returns>Bool value representing whether this object is a root</returns>
    private bool _SetIsRoot() =>
      new List<string>
      {
        Division5, Division4, Division3, Division2
      }.All(String.IsNullOrWhiteSpace);

    /// <summary>
    /// Creates a string value representing this object's parent FullCode
    /// </summary>
    /// <returns>String representing the objects parent's full code</returns>
    private string _SetParentFullCode()
    {
      // Example: tiers "01", "02", "03" give the list [null, null, "03", "02", "01"]. The leaf
      // "03" is at index 2, so removing indexes 2 to 0 leaves ["02", "01"]. Reversing that and
      // joining gives "01-02".
      var divisions = new List<string>
      {
        Division5, Division4, Division3, Division2, Division1
      };
      var index = divisions.IndexOf(Code);
      for (var i = index; i >= 0; i--)
      {
        divisions.RemoveAt(i);
      }
      // The list was built deepest first, so it is reversed to restore tier order before joining.
      divisions.Reverse();
      // As in FullCode, inner blank tiers appear here as the missing placeholder. For a root, the
      // result is empty.
      return String.Join("-", divisions.Select(division => String.IsNullOrWhiteSpace(division) ? Properties.Resources.MissingCostCodeMessage : division));
    }
  }
}
