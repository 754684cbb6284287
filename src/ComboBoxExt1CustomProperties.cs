using Syncfusion.Windows.Forms.Grid;

namespace Sage.Windows.Forms.CRE.Controls
{
  /// <summary>
  /// Used in setting custom properties in a Combo Box Renderer
  /// </summary>
  public class ComboBoxExt1CustomProperties : GridStyleInfoCustomProperties
  {

    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public ComboBoxExt1CustomProperties()
      : base()
    {
    }

    /// <summary>
    /// Constructor set AllowNull property
    /// </summary>
    /// <param name="bAllowNull"></param>
    public ComboBoxExt1CustomProperties(bool bAllowNull)
    {
      _allowNull = bAllowNull;
    }

    /// <summary>
    /// Constructor set AllowNull and RestoreOnlyIfValid properties
    /// </summary>
    /// <param name="bAllowNull"></param>
    /// <param name="bRestoreOnlyIfValid"></param>
    public ComboBoxExt1CustomProperties(bool bAllowNull, bool bRestoreOnlyIfValid)
    {
      _allowNull = bAllowNull;
      _restoreOnlyIfValid = bRestoreOnlyIfValid;
    }
    #endregion

    #region Properties
    public bool AllowNull
    {
      get { return _allowNull; }
      set { _allowNull = value; }
    }

    public bool RestoreOnlyIfValid
    {
      get { return _restoreOnlyIfValid; }
      set { _restoreOnlyIfValid = value; }
    }
    #endregion

    #region Variables
    /// <summary>
    /// Both flags default to false. The single-argument constructor leaves RestoreOnlyIfValid
    /// false.
    /// </summary>
    private bool _allowNull = false;
    private bool _restoreOnlyIfValid = false;
    #endregion
  }
}
