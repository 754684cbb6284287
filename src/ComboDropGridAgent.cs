using System;
using System.ComponentModel;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using Sage.Windows.Forms.SyncfusionExtensions;
using Sage.AOF;
using Sage.Diagnostics;
using System.Collections.Specialized;

namespace Sage.Windows.Forms.CRE.Controls
{
	/// <summary>
	/// A dropped grid agent that derives its data via an IListDataProvider.
	/// </summary>
	[ProvideProperty("ValueMember", typeof(Control))]
	[ProvideProperty("DataProvider",     typeof(Control))]
	[ProvideProperty("DataProviderName", typeof(Control))]
	[ProvideProperty("RestoreOnlyIfValid", typeof(Control))]
	public class ComboDropGridAgent : Agent, IExtenderProvider
	{
		#region Constants

		private const int defaultDroppedHeight   = 120;
		private const int bordersWidth           = 4;
		private const int sortIndicatorWidth     = 20;

		#endregion		
		private ICollection _collectionSuperTargetControls;

		#region Data Members - Instance
		private bool _bRequeryingDataSource;
		Hashtable _comboBoxesByGridList = new Hashtable();
		ArrayList _allProviders = new ArrayList();
		Hashtable _sortColumnForGrid = new Hashtable();
		Hashtable _sortDirectionForGrid = new Hashtable();
		Hashtable _cachedSelectedValues = new Hashtable();
		ComboBoxExt1BestFitAdapter _bestFitAdapter = new ComboBoxExt1BestFitAdapter();
		Sage.Windows.Forms.AOF.STO.BestFitAgent _bestFitAgent = new Sage.Windows.Forms.AOF.STO.BestFitAgent();
        #endregion
        #region Extender Properties

        Hashtable _valueMembers = new Hashtable();
		
		Hashtable _dataProviders = new Hashtable();
		Hashtable _dataProviderNames = new Hashtable();
		Hashtable _restoreOnlyIfValid = new Hashtable();

		#endregion

		#region Constructors & Finalizer

		public ComboDropGridAgent() {}

		#endregion

		#region Agent Overrides

		protected override void OnActivate()
		{
			// Hook up all the required working set values.
			foreach ( object comboBox in _dataProviderNames.Keys )
			{
				// Data provider names are turned into provider references first, so the loop below
				// attaches combos that got their provider by name as well as those set directly.
				SetDataProvider( (ComboBoxExt1) comboBox , 
								 ((WorkingSetV1) workingSet).GetValue( (string) _dataProviderNames[comboBox] ) );
			}
			
			// Hook up all the IListDataProvider objects to the combo/grid.
			foreach ( object obj in _dataProviders.Keys )
			{
				ComboBoxExt1 comboBox = (ComboBoxExt1) obj;
				AttachComboBox(comboBox);
				// A provider can serve several combo boxes; it is listed once so that
				// AttachToProviderEvents subscribes to its requery event only once.
				if ( ! _allProviders.Contains( _dataProviders[obj] ) )
					_allProviders.Add( _dataProviders[obj] );
			}
			// Subscription happens only after every combo is attached, because a requery handler
			// looks up the grid list of each combo that uses the provider.
			AttachToProviderEvents();
			
			// Create a custom agent BestFit agent for this combo box.
			// Note: ComboBoxExt1 inherits from ComboBox which has a problem honoring the
			// IComboBoxBestFitAdapter in the BestFit agent, so we have a custom adapter for it.
			string instanceName = InstanceName + "bestFitAdapter";
			((WorkingSetV1) workingSet).SetValue( instanceName , _bestFitAdapter );
			// The adapter is stored in the working set under a name built from this agent's
			// instance name, and the BestFit agent finds it through that name, so the name must be
			// set before Activate.
			_bestFitAgent.BestFitAdapterName = instanceName;
			_bestFitAgent.Activate( workingSet );
		}

		#endregion
	
		/// <summary>
		/// Attach a combo box to a list data provider.
		/// </summary>
		/// <param name="combo"></param>
		public void AttachComboBox(ComboBoxExt1 combo)
		{
			// This must come first: it creates the grid list that SetComboDataSource and
			// AddEventHandlers read from combo.ListControl.
			SetCommonComboBoxProperties(combo);

			IListDataProvider dp = GetDataProvider(combo);
			// A combo with no provider, either set directly or resolved from a name, fails here
			// rather than later in SetComboDataSource.
			ArgumentValidator.ValidateNonNullReference( dp , "DataProvider" , combo.Name );
			SetComboDataSource(combo, dp);

			AddEventHandlers(combo);
			_bestFitAdapter.AddComboBox(combo);
			// The text after binding is saved so that a later requery can restore it through
			// RestoreSavedValue.
			combo.SavedValue = combo.Text;
		}

		/// <summary>
		/// Create the grid list control and apply common settings to the control and the combo box.
		/// </summary>
		/// <param name="comboBox"></param>
		private void SetCommonComboBoxProperties(ComboBoxExt1 comboBox)
		{
			// Create the grid list control.
			GridListControl gridList = new GridListControl();

			// Add it to the combo.
			comboBox.ListControl = gridList; 
			// The same grid serves as both list and popup, so sizing the grid sizes the dropped
			// area.
			comboBox.PopupControl = gridList;

			// Provide a way to retrive the combo from the grid.
			_comboBoxesByGridList.Add(gridList , comboBox);

			// Apply common settings.
			gridList.Parent = comboBox.Parent;
			// The starting width adds three 3D borders to the combo's drop-down width; the height
			// begins at defaultDroppedHeight and is changed on every drop-down.
			gridList.Size = new Size( comboBox.DropDownWidth + SystemInformation.Border3DSize.Width * 3 ,
                                      defaultDroppedHeight );
			gridList.Location = comboBox.Location;
			// SetComboDataSource may replace this name with the provider's metadata table name.
			gridList.Name = "grid" + comboBox.Name;

			SetCommonListControlStyle(gridList);
		}
		
		/// <summary>
		/// Apply common properties to a grid list control.
		/// </summary>
		/// <param name="gridControl"></param>
		private static void SetCommonListControlStyle(GridListControl gridControl )
		{
			gridControl.MultiColumn = true;
			gridControl.AutoSizeColumns = true;
			gridControl.AllowResizeColumns = true;
			gridControl.TableStyle.WrapText = false;
			// Scroll bars start disabled; Combo_DropDown switches both to automatic the first time
			// the list opens.
			gridControl.Grid.VScrollBehavior = GridScrollbarMode.Disabled;
			gridControl.Grid.HScrollBehavior = GridScrollbarMode.Disabled;	
			// Whole-column selection is removed from the allowed modes; a click on the first row
			// sorts the list instead.
			gridControl.Grid.AllowSelection = GridSelectionFlags.Any & ~GridSelectionFlags.Column;

			// Set column header behavior.
			gridControl.Grid.CellModels.Add( "ColumnHeaderCell" , new GridSortColumnHeaderCellModel(gridControl.Grid.Model) );
		}

		/// <summary>
		/// Set the required properties on the combo box to support it.
		/// </summary>
		/// <param name="combo"></param>
		/// <param name="dataProvider"></param>
		private void SetComboDataSource(ComboBoxExt1 combo , IListDataProvider dataProvider )
		{
			// Set the combo box's data source and display member.
			GridListControl gridList = (GridListControl) combo.ListControl;
			// With no metadata table name the grid name becomes empty, which replaces the name set
			// in SetCommonComboBoxProperties.
			if ( dataProvider.MetaDataTableName.Length > 0 )
				gridList.Name = dataProvider.MetaDataTableName;
			else
				gridList.Name = "";
			SetListControlDataSource(gridList, dataProvider);

			string displayMember = "";
			if ( dataProvider.GridDataSource != null && dataProvider.GridDataSource.Columns.Count > 0 )
			{
				// With no default display member, the first column that is not hidden is used.
				// Grid columns are 1-based and data columns 0-based, so grid column c maps to data
				// column c-1; if every column is hidden the first data column is kept.
				if ( dataProvider.DefaultDisplayMember == null || dataProvider.DefaultDisplayMember.Length == 0 )
				{
					displayMember = dataProvider.GridDataSource.Columns[0].ColumnName;
					for ( int c = 1; c <= gridList.Grid.ColCount; c++ )
					{
						if ( ! gridList.Grid.Cols.Hidden[c] )
						{
							displayMember = dataProvider.GridDataSource.Columns[c-1].ColumnName;
							break;
						}
					}
				}
				else
					displayMember = dataProvider.DefaultDisplayMember;
			}

			// A value member set through the extender property on the combo takes precedence over
			// the provider's default.
			string valueMember = dataProvider.DefaultValueMember;
			string hookedValueMember = GetValueMember( combo );
			if ( hookedValueMember != null && hookedValueMember.Length > 0)
				valueMember = hookedValueMember;

			// Force initial sort on the display member.
			SetDataSort( gridList , displayMember , ListSortDirection.Ascending );
			gridList.DisplayMember = displayMember;
			gridList.ValueMember = valueMember;
		}

		/// <summary>
		/// Set the list control's datasource from the provider.
		/// </summary>
		/// <param name="gridList"></param>
		/// <param name="dataProvider"></param>
		private static void SetListControlDataSource(GridListControl gridList , IListDataProvider dataProvider)
		{
			// Create a sortable data view.
			DataTable dataTable = dataProvider.GridDataSource;
			// The provider's table is wrapped in a new view on every call, so a requery rebinds to
			// a fresh, unsorted view; callers must reapply the sort afterwards.
			SortableDataView view = new SortableDataView( new DataView(dataTable) );

			// Hook up each column's comparer (if any).
			foreach ( DataColumn colData in dataTable.Columns )
			{
				IComparer comparer = dataProvider.GetComparer( colData.ColumnName );
				if ( comparer != null )
					view.SetComparer( colData.ColumnName , comparer );
			}

			// Set the list control's data source.
			gridList.DataSource = view;

			// Do this after the data source has been set.
			SetHiddenColumns( dataProvider , gridList );
		}

		/// <summary>
		/// For each column in the grid data source, apply the visibility property of its
		/// corresponding meta data.
		/// </summary>
		/// <param name="dataProvider"></param>
		/// <param name="gridList"></param>
		private static bool SetHiddenColumns(IListDataProvider dataProvider, GridListControl gridList)
		{
			// The return value reports whether any column's visibility changed; the callers shown
			// here ignore it.
			bool changed = false;
			foreach ( DataColumn col in dataProvider.GridDataSource.Columns )
			{
				// Despite its name, true means the column is hidden: it is set only for columns
				// listed in the provider's HiddenColumns.
				bool desiredVisibility = false;
				if ( dataProvider.HiddenColumns != null && dataProvider.HiddenColumns.Contains( col.ColumnName ) )
					desiredVisibility = true;

				// Avoid invoking this call if not necessary.
				if ( gridList.Grid.Cols.Hidden[col.ColumnName] != desiredVisibility )
				{
					changed = true;
					gridList.Grid.Cols.Hidden[col.ColumnName] = desiredVisibility;
				}
			}
			return changed;
		}

		/// <summary>
		/// Provides column sizing and widths according to the calculated length of the max
		/// required width (at the moment).
		/// </summary>
		/// <param name="combo"></param>
		private void SetColumnAndDroppedWidths( ComboBoxExt1 combo )
		{
			GridListControl gridList = (GridListControl) combo.ListControl;
			ArrayList newColWidths = new ArrayList( gridList.Grid.ColCount );
			// Starts at the borders' width, which the total includes beyond the sum of the visible
			// column widths.
			int neededColWidth = bordersWidth;
			int defaultColWidth = 0;

			IListDataProvider provider = GetDataProvider(combo);
			Graphics g = gridList.CreateGraphics();
			for ( int c = 1; c <= gridList.Grid.ColCount; c++ )
			{
				int neededWidth = 0;
				if ( ! gridList.Grid.Model.Cols.Hidden[c] )
				{
					// defaultColWidth keeps the value from the last visible column, and that value
					// becomes the minimum for the last column in AdjustLastColumnWidth.
					defaultColWidth = GetDefaultColumnWidth( gridList , provider , c, g);
					// A given maximum is never below the default width; a maximum of 0 stays 0,
					// which means no limit.
					int maxWidth = GetMaxRequiredColumnWidth( gridList , provider , c, g);
					if ( maxWidth > 0 )
						maxWidth = Math.Max( maxWidth , defaultColWidth );
					// The grid's current, auto-sized width is the starting point, then it is held
					// between the default width and the maximum width.
					neededWidth = gridList.Grid.GetColWidth(c);

					// If we have a max specified, we're only using the max for the
					// size of the column.  Otherwise, we'll let the combo adjust the
					// grid size appropriately (but we'll still take the widest for the
					// entire combo control).
					if ( neededWidth > maxWidth && maxWidth > 0 )
						neededWidth = maxWidth;
					else if ( neededWidth < defaultColWidth )
						neededWidth = defaultColWidth;

					// Measure the header separately to make sure it isn't COMPLETELY
					// crammed together when trying to hit the max we want.
					int headerColWidth = GetHeaderColumnWidth( gridList , c, g);
					// The header width always wins, even over the provider's maximum, so a header
					// is never narrower than its text plus the sort arrow.
					if ( neededWidth < headerColWidth )
						neededWidth = headerColWidth;

					neededColWidth += neededWidth;
				}
				// Hidden columns are recorded as width 0, which keeps newColWidths in step with
				// grid column numbering.
				newColWidths.Add( neededWidth );
			}

			g.Dispose();

			// A list narrower than the combo is widened to the combo's width. For example, columns
			// totalling 150 under a 200-pixel combo give 50 extra pixels to the last visible
			// column.
			if ( neededColWidth < combo.Width )
			{
				// Allocate all the additional width to the last visible column.
				AdjustLastColumnWidth( newColWidths , combo.Width - neededColWidth , defaultColWidth );
				neededColWidth = combo.Width;
			}

			// Add spacing for:
			//   - drop down borders
			//   - vertical scroll bar
			int iVerticalScrollBarWidth = SystemInformation.VerticalScrollBarWidth;
			// The scroll-bar width is added when the rows will not fit between the combo and the
			// bottom of the work area.
			if ( NeedVerticalScrollBar(combo, gridList))
				neededColWidth += iVerticalScrollBarWidth;
			else if (neededColWidth > gridList.Width)
			{
				// This assignment is overwritten by the one on the next statement, so only the
				// later width remains.
				combo.DropDownWidth = gridList.Width = neededColWidth + iVerticalScrollBarWidth;
			}
			combo.DropDownWidth = gridList.Width = neededColWidth;

			// Apply the columns to the grid control.
			for ( int c=0; c < newColWidths.Count; c++ )
				gridList.Grid.SetColWidth( c+1 , c+1 , (int) newColWidths[c] );
		}

		/// <summary>
		/// Determine a maximum column width based upon the string of 'W's and the provider.
		/// </summary>
		/// <param name="gridList"></param>
		/// <param name="provider"></param>
		/// <param name="nCol"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		private static int GetMaxRequiredColumnWidth(GridListControl gridList , IListDataProvider provider , int nCol, Graphics g)
		{
			// The provider's maximum character count is looked up by the header text of row 0 and
			// converted to pixels as a run of 'W' characters, a wide glyph.
			return GetColumnWidthForChar( 'W' , gridList , provider.GetMaxColumnWidth(gridList.Grid.Model[0,nCol].Text) , g);
		}

		/// <summary>
		/// Determine a default column width based upon the string of '0's and the provider.
		/// </summary>
		/// <param name="gridList"></param>
		/// <param name="provider"></param>
		/// <param name="nCol"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		private static int GetDefaultColumnWidth(GridListControl gridList , IListDataProvider provider , int nCol, Graphics g)
		{
			// The provider's default character count is looked up by the header text and converted
			// to pixels as a run of '0' characters.
			return GetColumnWidthForChar( '0' , gridList , provider.GetDefaultColumnWidth(gridList.Grid.Model[0,nCol].Text) , g);
		}

		/// <summary>
		/// Determine a column width based upon the string of the character 'c' for a specific length.
		/// </summary>
		/// <param name="c"></param>
		/// <param name="gridList"></param>
		/// <param name="strLen"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		private static int GetColumnWidthForChar( char c , GridListControl gridList , int strLen , Graphics g)
		{
			int neededColWidth = 0;

			// A length of zero or less gives a width of 0, which the caller treats as having no
			// limit.
			if (strLen > 0)
			{
				string neededColStr = new string(c , strLen);
				neededColWidth = Convert.ToInt32(g.MeasureString(neededColStr , gridList.Font).Width);
			}
			return neededColWidth;
		}

		/// <summary>
		/// Determine a column width based upon the its header column string.
		/// </summary>
		/// <param name="gridList"></param>
		/// <param name="colIndex"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		private static int GetHeaderColumnWidth(GridListControl gridList , int colIndex, Graphics g)
		{
			GridStyleInfo style = gridList.Grid.GetViewStyleInfo(0, colIndex);

			int headerWidth = Convert.ToInt32(g.MeasureString(style.Text, style.GdipFont).Width);
			// Space is added for the sort arrow drawn by the column header cell model.
			return headerWidth + sortIndicatorWidth;
		}

		/// <summary>
		/// Adjusts the last column width by the given adjustment amount.
		/// </summary>
		/// <param name="columnWidths"></param>
		/// <param name="adjustment"></param>
		/// <param name="minimumLastColumnWidth"></param>
		/// <returns></returns>
		private static int AdjustLastColumnWidth( ArrayList columnWidths , int adjustment , int minimumLastColumnWidth )
		{
			// If no entry is above 0, the last column is used.
			int referenceColumn = columnWidths.Count - 1;
			// Searches backwards for the last visible column, meaning the last one with a width
			// above 0.
			for (int iColWidth = columnWidths.Count - 1; iColWidth >= 0; iColWidth--)
			{
				if ((int)columnWidths[iColWidth] > 0)
				{
					referenceColumn = iColWidth;
					break;
				}
			}
			int newWidth = (int) columnWidths[referenceColumn];
			newWidth += adjustment;
			// Only a reduction is limited by the minimum; a positive adjustment is always applied
			// in full.
			if ( adjustment < 0 )
				newWidth = Math.Max(newWidth, minimumLastColumnWidth);
			// Returns the amount actually applied, which differs from the request when the minimum
			// stopped a reduction.
			int remainAdjusted = newWidth - (int) columnWidths[referenceColumn];

			columnWidths[referenceColumn] = newWidth;
			return remainAdjusted;
		}

		/// <summary>
		/// Add event handlers to the combo box and it's grid.
		/// </summary>
		/// <param name="combo"></param>
		private void AddEventHandlers(ComboBoxExt1 combo)
		{
			// Hook up combo event handlers.
			combo.DropDown += new EventHandler(Combo_DropDown);
			// Lets a click on a row that holds no data keep the list open.
			combo.DropDownCloseOnClick += new MouseClickCancelEventHandler(Combo_DropDownCloseOnClick);

			// Validation is passed to the provider unless focus is on one of the
			// SuperTargetControls.
			combo.Validating += new CancelEventHandler(Combo_Validating);

			// This is a special event just for when the data member of the grid updates the combo's display.
			combo.ListControl.DisplayMemberChanged += new EventHandler(ListControl_DisplayMemberChanged);
			// Pasted text is run through the provider's Format before it reaches the combo.
			combo.Pasting += new PasteHandler(combo_Pasting);

			// Hook up grid event handlers.
			GridListControl gridList = (GridListControl) combo.ListControl;
			gridList.Grid.CellClick += new GridCellClickEventHandler(Grid_CellClick);
			gridList.Grid.PrepareViewStyleInfo += new GridPrepareViewStyleInfoEventHandler(Grid_PrepareViewStyleInfo);
			gridList.Grid.MouseUp += new MouseEventHandler(Grid_MouseUp);
		}

		/// <summary>
		/// This event provides a way to act upon a click of the column 'header', but really
		/// it is a responsive event to a click in the grid's first row.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_CellClick(object sender, GridCellClickEventArgs e)
		{
			// Since our grid is displayed 'headerless', we treat the first row
			// as a header for sorting purposes.
			GridControl grid = (GridControl) sender;
			// The grid's parent is expected to be the GridListControl that holds it; this cast
			// depends on that layout.
			GridListControl gridList = (GridListControl) grid.Parent;
			if ( e.MouseEventArgs.Button == MouseButtons.Left &&
						e.RowIndex == 0 && e.ColIndex > 0 )
			{
				// Sorting direction will alternate with the effects of the user :
				// clicking to sort, for the first time, and also every time as they
				// click to sort the same column over and over.
				if ( GetSortColumn(grid) == e.ColIndex )
				{
					// Clicking the current sort column again toggles between ascending and
					// descending; clicking a different column always starts ascending.
					switch ( GetSortDirection(grid) )
					{
						case ListSortDirection.Ascending :
							SetSortDirection(grid , ListSortDirection.Descending);
							break;
						case ListSortDirection.Descending :
							SetSortDirection(grid , ListSortDirection.Ascending);
							break;
					}
				}
				else SetSortDirection(grid , ListSortDirection.Ascending);

				// The sort key is the text in the header cell, which must match a column name in
				// the data view.
				SetDataSort( gridList , grid[0,e.ColIndex].Text , GetSortDirection(grid) );
				// The column is stored after sorting. GetSortColumn is read earlier in this
				// handler, before the new column is recorded.
				SetSortColumn(grid , e.ColIndex);

				// Fire off a repaint of only the header row with sorting header styling.
				// Only the header row is repainted, to redraw the sort arrows; the data rows are
				// redrawn by the view's own change.
				Rectangle rct = grid.ViewLayout.RangeInfoToRectangle( GridRangeInfo.Cells( 0 ,
					0 , 0 , grid.ColCount ) , GridCellSizeKind.ActualSize);
				grid.Invalidate( rct );
				grid.Update();
			}
		}

		/// <summary>
		/// Sort the grid's and the combo's data sources.
		/// </summary>
		/// <param name="strColumn"></param>
		private static void SetDataSort(GridListControl gridList , string strColumn , ListSortDirection sortDirection)
		{
			// The grid's SelectedItem may get lost during the resorting, so we need to
			// restore this state after resorting.
			// NOTE: GridListControl's SelectedItem is best to avoid.  If the Table
			// contains no rows, it throws an exception.  If the Table contains rows
			// and you don't set the SelectedItem property prior, it will return null.
			object selItem = null;
			// SelectedItem is read only when the grid is visible, which avoids the exceptions and
			// null results described above while the list is closed.
			if ( gridList.Visible )
				selItem = gridList.SelectedItem;

			SortableDataView view = (SortableDataView) gridList.DataSource;
			view.Sort( strColumn , sortDirection );

			// Be sure to reinitialize the grid's SelectedItem
			if ( selItem != null )
			{
				gridList.SelectedItem = selItem;
				// The column argument is the first column after the row headers, so the selected
				// row is brought into view.
				gridList.Grid.ScrollCellInView( gridList.SelectedIndex , gridList.Grid.Cols.HeaderCount + 1);
			}
		}

		/// <summary>
		/// Provides for the column headers to have 'different' visual appearance than
		/// the standard cells are displayed with.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_PrepareViewStyleInfo(object sender, GridPrepareViewStyleInfoEventArgs e)
		{
			GridControl grid = (GridControl) sender;
			GridListControl gridList = (GridListControl) grid.Parent;
			// Guards against a grid that is not parented to a GridListControl.
			if ( gridList != null )
			{
				// The combo is found through the reverse map filled when the grid list was
				// created.
				IListDataProvider provider = GetDataProvider((Control) _comboBoxesByGridList[gridList]);
				StringCollection headers = provider.ColumnHeadings;

				// All we're doing is funcitonal column sort response.
				// It's first row that we're touching.
				if ( e.RowIndex == 0 && e.ColIndex > 0 )
				{
					// The provider's headings replace the header text only for columns they cover;
					// columns beyond the list keep their own text.
					if ( headers != null && e.ColIndex <= headers.Count )
						e.Style.Text = headers[e.ColIndex - 1];

					// Apply a CellModel and Tag to get the arrow indicator.
					if ( e.ColIndex == GetSortColumn(grid) )
					{
						// The custom cell model reads the ListSortDirection stored in Tag to draw
						// the arrow. GetHeaderCellHeight also uses that Tag to reserve space for
						// it.
						e.Style.CellType = "ColumnHeaderCell";
						e.Style.Tag = GetSortDirection(grid);
					}
					else
					{
						e.Style.CellType = "Header";
						e.Style.Tag = null;
					}
				}
			}
		}

		/// <summary>
		/// If the user attempts to close the drop-down list on non-selectable line
		/// (e.g. a line not containing data), cancels the default behavior.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void Combo_DropDownCloseOnClick(object sender, MouseClickCancelEventArgs args)
		{
			ComboBoxExt1 combo = (ComboBoxExt1) sender;
			Point pt = combo.ListControl.PointToClient(args.MouseClickPoint);
			int nRow = ((GridListControl) combo.ListControl).IndexFromPoint( pt );
			// IndexFromPoint returns -1 when the click is not on a data row, such as the header or
			// empty space below the rows.
			if (nRow == -1)
				args.Cancel = true;
		}

		/// <summary>
		/// Notification bubbled up from the grid that the combo box needs to reset it's display
		/// because of some outside influence (e.g. the drop down grid was opened by the mouse).
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ListControl_DisplayMemberChanged(object sender , EventArgs e)
		{
			GridListControl gridList = (GridListControl) sender;
			ComboBoxExt1 combo = (ComboBoxExt1) _comboBoxesByGridList[gridList];
			// Runs only when the combo shows text. The value cached when the list opened is
			// restored so that opening the list with the mouse does not change the selection.
			if (combo.Text.Length > 0)
			{
				if (_cachedSelectedValues[combo] != null)
					gridList.SelectedValue = _cachedSelectedValues[combo];
				combo.UpdateText(false);
			}
		}
		#region UtilityMethods - Sort Direction & Column

		/// <summary>
		/// Gets the sort direction of the grid, a default of ascending.
		/// </summary>
		/// <param name="grid"></param>
		/// <returns></returns>
		private ListSortDirection GetSortDirection(GridControl grid)
		{
			if (_sortDirectionForGrid.Contains(grid))
				return (ListSortDirection) _sortDirectionForGrid[grid];
			return ListSortDirection.Ascending;
		}
		/// <summary>
		/// Sets the grid sort direction.
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="sortDirection"></param>
		private void SetSortDirection(GridControl grid , ListSortDirection sortDirection)
		{
			_sortDirectionForGrid[grid] = sortDirection;
		}
		/// <summary>
		/// Gets the sort column of the grid, a default of first column.
		/// </summary>
		/// <param name="grid"></param>
		/// <returns></returns>
		private int GetSortColumn(GridControl grid)
		{
			if (_sortColumnForGrid.Contains(grid))
				return (int) _sortColumnForGrid[grid];
			// With no click yet, the first column is treated as the sort column, which matches the
			// default ascending sort. That sort is on the display member, which need not be column
			// 1.
			return 1;
		}
		/// <summary>
		/// Sets the grid sort column.
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="sortColumn"></param>
		private void SetSortColumn(GridControl grid , int sortColumn)
		{
			_sortColumnForGrid[grid] = sortColumn;
		}
		#endregion

		private void Combo_DropDown(object sender, EventArgs e)
		{
			ComboBoxExt1 combo = (ComboBoxExt1) sender;
			GridListControl gridList = (GridListControl) combo.ListControl;
			// Visibility is rechecked on every open because the provider's HiddenColumns can
			// change between drop-downs.
			SetHiddenColumns( GetDataProvider(combo) , gridList );
			// The order matters: widths first, because the header height depends on wrapping at
			// the final widths, and the drop-down height depends on the header height.
			SetColumnAndDroppedWidths(combo);
			SetHeaderRowHeight(gridList);
			SetDropDownHeight(combo, gridList);

			// Scroll bars were disabled at creation and are enabled on the first drop-down.
			if ( gridList.Grid.VScrollBehavior == GridScrollbarMode.Disabled )
			{
				gridList.Grid.VScrollBehavior = GridScrollbarMode.Automatic;
				gridList.Grid.HScrollBehavior = GridScrollbarMode.Automatic;
			}
			// Caches the selection at open time; ListControl_DisplayMemberChanged restores it.
			_cachedSelectedValues[combo] = gridList.SelectedValue;

		}

		/// <summary>
		/// Resizes the hieght of the column header cells (this is a custom solution, because the syncfusion
		/// grid does not have this ability builtin.
		/// </summary>
		/// <param name="gridList"></param>
		private static void SetHeaderRowHeight(GridListControl gridList)
		{
			// Measures with the grid model's own graphics so the results match how the grid draws.
			Graphics g = gridList.Grid.Model.GetGraphicsProvider().Graphics;

			// Calculate the maximum height of the header row
			// based upon the current column widths and thier content.
			int iHeaderHeight = gridList.Grid.DefaultRowHeight + bordersWidth;
			for (int currColumn = 1; currColumn <= gridList.Grid.ColCount; currColumn++)
			{
				GridStyleInfo style = gridList.Grid.GetViewStyleInfo( 0 , currColumn );
				iHeaderHeight = Math.Max( iHeaderHeight , GetHeaderCellHeight(gridList.Grid , currColumn , style , g ) );
			}
			
			// Apply the row height.
			gridList.Grid.RowHeights[0] = iHeaderHeight;
		}

		/// <summary>
		/// Calculate the needed height for the cell's content.
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="colIndex"></param>
		/// <param name="style"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		private static int GetHeaderCellHeight( GridControl grid , int colIndex , GridStyleInfo style , Graphics g )
		{
			// Text that fits on one line keeps the default row height; the borders are added on
			// return.
			int iNeededHeight = grid.DefaultRowHeight;

			// The size of the text.
			SizeF size = g.MeasureString( style.Text , style.GdipFont );

			// The size of the cell content area.
			Size clientSize = style.CellModel.GetCellClientSize(0 , colIndex , style);
			Size actualClientSize = GridMargins.RemoveMargins( clientSize , style.ReadOnlyTextMargins.ToMargins() );
			// An empty client area, such as a zero-width column, leaves the default height.
			if ( ! actualClientSize.IsEmpty )
			{
				// Account for the sort direction arrow indicator.
				if (style.Tag is ListSortDirection)
				{
					// Reserves 12 pixels of width for the sort arrow on the sorted column.
					int sortArrowWidth = 12;
					actualClientSize.Width -= sortArrowWidth;
				}

				// Is the width of the text > or < the width of the cell?
				if ( size.Width > actualClientSize.Width )
				{
					int headerLineMargin = 2;
					// Default to no restraint for wrapping the text b/c we want the MeasureString call
					// to simulate the text's wrapping is as close as possible to our display's wrapping.
					// Some sub-optimal Syncfusion code results in the initial returned size.Width being
					// wider than our column allows, and therefore it doesn't wrap correctly (small margin issue).
					int iTotalCellLength = grid.DefaultRowHeight * style.Text.Length + (style.Text.Length - 1) * headerLineMargin;
					// A width reduced to zero or below by the arrow reserve skips the wrapped
					// measurement and keeps the default height.
					if ( actualClientSize.Width > 0 )
						iNeededHeight = Convert.ToInt32(g.MeasureString( style.Text , style.GdipFont , actualClientSize.Width ).Height);

					// Since we are wrapping the text vertically, we would need a height of at least the
					// default height for each character in the string.  However, it may be possible that
					// it fits within a string less than the maximum length.
					iNeededHeight = Math.Min(iNeededHeight , iTotalCellLength );
				}
			}
			return iNeededHeight + bordersWidth;
		}

		/// <summary>
		/// Set the appropriate height required by the drop-down list control &
		/// its style properties.
		/// </summary>
		/// <param name="comboBox"></param>
		/// <param name="gridList"></param>
		private static void SetDropDownHeight(ComboBoxExt1 comboBox , GridListControl gridList)
		{
			// An empty grid always gets the default dropped height.
			if ( gridList.Grid.RowCount > 0)
			{
				int maximumDroppedHeight = GetMaximumHeight( comboBox );
				int overheadHeight = GetOverheadHeight( gridList );
				int totalRowHeight = GetTotalRowHeight( gridList );

				// Set to the required height for unscrolled.
				if ( totalRowHeight > gridList.Height )
				{
					if ( maximumDroppedHeight >= totalRowHeight )
					{
						// Only the second assignment takes effect; the height ends at
						// totalRowHeight.
						gridList.Height = totalRowHeight + SystemInformation.HorizontalScrollBarHeight;
						gridList.Height = totalRowHeight;
					}
					// Recalc for lesser height available than minimum.
					else if (maximumDroppedHeight > gridList.Height )
					{
						// The height is rounded down to whole data rows below the header, using
						// row 1's height for every row. For example, 300 available, 25 overhead
						// and 17-pixel rows give 16 rows and a height of 297.
						int visibleRows = (maximumDroppedHeight - overheadHeight) / gridList.Grid.RowHeights[1];

						gridList.Height = overheadHeight + (visibleRows * gridList.Grid.RowHeights[1]);
					}
					else
						gridList.Height = Math.Max( maximumDroppedHeight , defaultDroppedHeight );
				}
				else if (totalRowHeight > maximumDroppedHeight)
					gridList.Height = Math.Max(maximumDroppedHeight, Math.Min(defaultDroppedHeight , totalRowHeight ));
				else
					gridList.Height = totalRowHeight;
			}
			else
				gridList.Height = defaultDroppedHeight;
		}

		/// <summary>
		/// Is there a need for vertical scrolling?
		/// </summary>
		/// <param name="comboBox"></param>
		/// <param name="gridList"></param>
		/// <returns></returns>
		private bool NeedVerticalScrollBar(ComboBoxExt1 comboBox, GridListControl gridList)
		{
			bool fNeedScrollBar = false;
			// An empty grid never needs a scroll bar.
			if (gridList.Grid.RowCount > 0)
			{
				int maximumDroppedHeight = GetMaximumHeight(comboBox);
				int totalRowHeight = GetTotalRowHeight(gridList);

				// Set to the required height for unscrolled.
				if (totalRowHeight > maximumDroppedHeight)
					fNeedScrollBar = true;
			}
			return fNeedScrollBar;
		}

		/// <summary>
		/// The height required by the rows in the grid control.
		/// </summary>
		/// <param name="gridList"></param>
		/// <returns></returns>
		private static int GetTotalRowHeight(GridListControl gridList)
		{
			if (gridList.Grid.RowCount > 0)
				return (gridList.Grid.RowHeights[1] * gridList.Grid.RowCount) + GetOverheadHeight(gridList);
			return 0;
		}

		/// <summary>
		/// The height required for the border and header row.
		/// </summary>
		/// <param name="gridList"></param>
		/// <returns></returns>
		private static int GetOverheadHeight(GridListControl gridList)
		{
			// The overhead is the header plus some margins.
			return gridList.Grid.RowHeights[0] + 5;
		}

		/// <summary>
		/// The maximum allowable height b/w the combo control's location & the work area's
		/// bottom.  Currently we don't provide for the need of allowing more space
		/// through a SizingGrip's action after the dropped grid's initial layout.
		/// </summary>
		/// <param name="comboBox"></param>
		/// <returns></returns>
		private static int GetMaximumHeight(ComboBoxExt1 comboBox)
		{
			// The limit runs from the bottom of the combo to the bottom of the work area of the
			// screen that holds it; a combo near the bottom edge can give a small or negative
			// value.
			Point pt = comboBox.Parent.PointToScreen(comboBox.Location);
			Screen scrScreenArea = Screen.FromPoint(pt);
			return scrScreenArea.WorkingArea.Bottom - pt.Y - comboBox.Height;
		}

		/// <summary>
		/// Disables quick select functionality for the combo-box's dropdownlist control.
		/// </summary>
		/// <param name="gridList"></param>
		private void DisableQuickSelect(GridListControl gridList)
		{
			// Now disable quick select.
			ComboDropDown comboDropDown = _comboBoxesByGridList[gridList] as ComboDropDown;
			if (comboDropDown != null)
			{
				// QuickSelectOn is non-public and is set through reflection. If the property
				// cannot be found, the step is silently skipped.
				PropertyInfo p = typeof(ComboDropDown).GetProperty("QuickSelectOn" , BindingFlags.Instance | BindingFlags.NonPublic);
				if (p != null)
				p.SetValue(comboDropDown , false , null);
			}
		}

		/// <summary>
		/// Events the end user's action upon the grid control with the mouse.
		/// Currently we need to:
		///    1) Adjust the height of the column headers to accomodate the column's
		///       header text wrapping.  This is not taken care of automatically, since
		///       we force header text wrapping on uniquely with the combo box control.
		///    2) Disable quick select in the combo box control's ability to navigate
		///       the dropdown list.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Grid_MouseUp(object sender, MouseEventArgs e)
		{
			GridControl grid = (GridControl) sender;
			GridListControl gridList = (GridListControl) grid.Parent;
			if ( gridList != null )
			{
				// Header height is recalculated after every mouse-up, because column resizing with
				// the mouse changes how the header text wraps.
				SetHeaderRowHeight(gridList);
				DisableQuickSelect(gridList);
			}
		}

		#region IExtenderProvider Members

		public bool CanExtend(object extendee)
		{
			return extendee is ComboBoxExt1;
		}
		#endregion

		#region Extended Properties
		[Category("Combo Box Extensions")]
		[Description("The grid data source column to become the combo's 'SelectedValue'.  Overrides the default value member from the combo data provider if one is provided.")]
		public string GetValueMember( Control extendee )
		{
			// Returns null when no value member was set; SetComboDataSource then uses the
			// provider's default.
			return (string) _valueMembers[extendee];
		}

		[Category("Combo Box Extensions")]
		[Description("The grid data source column to become the combo's 'SelectedValue'")]
		public void SetValueMember( Control extendee , object value )
		{
			// Assigning null removes the entry, so a cleared property falls back to the provider
			// default.
			if (value == null)
				_valueMembers.Remove(extendee);
			else
				_valueMembers[extendee] = (string) value;
		}

		[Category("Combo Box Extensions")]
		[Description("The IListDataProvider for the combo box.  Alternatively use the DataProviderName, but not both.")]
		public IListDataProvider GetDataProvider(Control extendee)
		{
			return (IListDataProvider) _dataProviders[extendee];
		}

		[Category("Combo Box Extensions")]
		[Description("The IListDataProvider for the combo box.  Alternatively use the DataProviderName, but not both.")]
		public void SetDataProvider(Control extendee, object value)
		{
			if (value == null)
				_dataProviders.Remove(extendee);
			else
				_dataProviders[extendee] = (IListDataProvider) value;
		}

		[Category("Combo Box Extensions")]
		[Description("The name of a working set value containing an IListDataProvider for this combo box.")]
		public string GetDataProviderName(Control extendee)
		{
			return (string) _dataProviderNames[extendee];
		}

		[Category("Combo Box Extensions")]
		[Description("The name of a working set value containing an IListDataProvider for this combo box.")]
		public void SetDataProviderName(Control extendee, object value)
		{
			// A null or empty name removes the entry, so OnActivate does not look it up in the
			// working set.
			string dpName = (value == null ? "" : value.ToString());
			if (dpName.Length == 0)
				_dataProviderNames.Remove(extendee);
			else
				_dataProviderNames[extendee] = dpName;
		}

		[Category("Combo Box Extensions")]
		[Description("The name of a working set value that determins if the combo will restore the selected value only if it is valid.")]
		public bool? GetRestoreOnlyIfValid(Control extendee)
		{
			// Returns null when not set; the requery handler treats null as false.
			return (bool?) _restoreOnlyIfValid[extendee];
		}

		[Category("Combo Box Extensions")]
		[Description("The name of a working set value that determins if the combo will restore the selected value only if it is valid.")]
		public void SetRestoreOnlyIfValid(Control extendee, object value)
		{
			if (value == null)
				_restoreOnlyIfValid.Remove(extendee);
			else
				_restoreOnlyIfValid[extendee] = (bool) value;
		}
		#endregion

		#region Event Handling

		/// <summary>
		/// Subscribes to the requery notification of every attached data provider.
		/// </summary>
		private void AttachToProviderEvents()
		{
			foreach ( IListDataProvider provider in _allProviders )
				provider.DataSourceRequeried += new EventHandler(Provider_DataSourceRequeried);
		}
		/// <summary>
		/// Rebinds the grid of every combo box served by the requeried provider, reapplies
		/// its sort and restores the combo's saved value.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Provider_DataSourceRequeried(object sender, EventArgs e)
		{
			try
			{
				// The flag stays true for the whole rebind and is cleared in finally even if
				// rebinding throws, so IsRequeryingDataSource lets other code tell a requery apart
				// from a user edit.
				_bRequeryingDataSource = true;
				foreach (object ctl in _dataProviders.Keys)
				{
					// Only combos bound to the provider that raised the event are rebound.
					if ( _dataProviders[ctl] == sender )
					{
						ComboBoxExt1 combo = (ComboBoxExt1) ctl;
						IListDataProvider provider = (IListDataProvider) sender;
						if ( combo != null )
						{
							GridListControl gridList = (GridListControl) combo.ListControl;
							if ( gridList != null )
							{
								// The sort column is read before rebinding, because the new view
								// comes back unsorted.
								int sortColumn = GetSortColumn( gridList.Grid );

								SetListControlDataSource(gridList, provider);
								// Reapplies the sort from before the requery, using the header
								// text of that column as the sort key.
								SetDataSort( gridList , gridList.Grid[0,sortColumn].Text , GetSortDirection(gridList.Grid) );
								bool? bRestoreOnlyIfValid = GetRestoreOnlyIfValid(combo);
								if ( ! bRestoreOnlyIfValid.HasValue )
									bRestoreOnlyIfValid = false;
								// Restores the value saved when the combo was attached.
								combo.RestoreSavedValue(bRestoreOnlyIfValid.Value);
							}
						}
					}
				}
			}
			finally
			{
				_bRequeryingDataSource = false;
			}
		}

		public ICollection SuperTargetControls
		{
			get { return _collectionSuperTargetControls; }
			set { _collectionSuperTargetControls = value; }
		}
		public bool IsRequeryingDataSource
		{
			get { return _bRequeryingDataSource; }
		}

		private void Combo_Validating(object sender, CancelEventArgs e)
		{
			// Skip validation when focus is on one of the super target controls.
			IListDataProvider dp = (IListDataProvider)_dataProviders[sender];
			// Combos that have no provider skip validation.
			if (dp != null)
			{
				if (SuperTargetControls != null)
				{
					foreach (object o in SuperTargetControls)
					{
						Control targetCtl = o as Control;
						if (targetCtl != null)
						{
							// When any super target control has focus, the provider's validation
							// is skipped and the event is not cancelled.
							if (targetCtl.Focused)
								return;
						}
					}
				}
				dp.Validate(sender, e);
			}
		}

		private void combo_Pasting(object sender, PasteEventArgs args)
		{
			// Because of the `as` cast, a sender that is not a ComboBoxExt1 gives a null key and
			// no provider.
			IListDataProvider provider = GetDataProvider(sender as ComboBoxExt1);
			if ( provider != null )
			{
				string strFormatResult = provider.Format(args.Text);
				// An empty format result keeps the pasted text unchanged.
				if ( strFormatResult.Length > 0 )
					args.Text = strFormatResult;
			}
		}
		#endregion
	}
}
