using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using System.Drawing;
using System.Windows.Forms;
using System.Security.Permissions;

using Syncfusion.Windows.Forms;
using Syncfusion.Collections;
using Syncfusion.Windows.Forms.Grid;
using Syncfusion.Windows.Forms.Tools;
using Syncfusion.Windows.Forms.Tools.Enums;
using Sage.AOF;

namespace Sage.Windows.Forms.CRE.Controls
{
	/// <summary>
	/// Grid cell renderer that hosts a ComboBoxExt1 drop-down list.
	/// </summary>
	public class ComboBoxExt1GridCellRenderer : GridStaticCellRenderer, IMessageFilter
	{
		#region Native methods
		[DllImport("user32.dll", EntryPoint = "keybd_event")]
		[SuppressMessage("NamingConventions", "CS0220:Use Pascal Casing")]
		private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
		#endregion

		private Sage.AOF.WorkingSet _workingSet;
		private Sage.Windows.Forms.SyncfusionExtensions.ComboBoxExt1 _combo ;
		private ComboDropGridAgent _comboAgent = new ComboDropGridAgent();

		private bool _bDrawing;
		private bool _bHandlingChange = false;
		private bool _bFixupDrawingProblemsAfterEditModeChange = false;
		private int _lastActiveRow = -1;
		private int _lastActiveCol = -1;
		private bool _bInMove;

		private EventHandler _comboSelectionChangeCommitted;
		private EventHandler _comboTextChanged;
		private PopupClosedEventHandler _popupContainerCloseUp;

		public ComboBoxExt1GridCellRenderer(GridControlBase grid, ComboBoxExt1GridCellModel cellModel, Sage.AOF.WorkingSet ws)
			: base(grid, cellModel)
		{
			if (cellModel == null)
				throw new System.ArgumentNullException("cellModel");
			if (grid == null)
				throw new System.ArgumentNullException("grid");

			this._workingSet = ws;

			// create and initialize combobox
			this._combo = new Sage.Windows.Forms.SyncfusionExtensions.ComboBoxExt1();
			this._combo.UseColors = false;
			this._comboAgent.InstanceName = System.Guid.NewGuid().ToString();
			IListDataProvider provider = cellModel.GetProvider();
			if (provider != null)
				this._comboAgent.SetDataProvider(this._combo, provider);

			// add combo to controls collections
			grid.Controls.Add(this._combo);

			// A failure to activate the agent is logged and not raised again, so the renderer is
			// still created.
			try
			{
				this._comboAgent.Activate(_workingSet);
			}
			catch (Exception ex)
			{
				Sage.Diagnostics.EventLogger.LogException(ex);
			}

			// wire some grid events
			GridDataBoundGrid dbg = grid as GridDataBoundGrid;
			if (dbg != null)
			{
				dbg.Binder.EditModeChanged += new System.EventHandler(Binder_EditModeChanged);
				dbg.CurrentCellMoving += new GridCurrentCellMovingEventHandler(dbg_CurrentCellMoving);
				dbg.CurrentCellMoved += new GridCurrentCellMovedEventHandler(dbg_CurrentCellMoved);
				dbg.CurrentCellMoveFailed += new GridCurrentCellMoveFailedEventHandler(dbg_CurrentCellMoveFailed);
			}

			// supply refs to base
			this.SetControl(this._combo);
			this.SupportsFocusControl = true;

			// make sure we're in the control tree
			this._combo.Show();
			this._combo.Hide();

			//
			//Send a message to get the scope's group id to pass along to the child's ControlInitialize
			//
			if (provider != null
				&& provider.MetaDataTableName != null
				&& provider.MetaDataTableName.Length > 0
				&& provider.DefaultValueMember != null
				&& provider.DefaultValueMember.Length > 0)
			{
				// Only a provider with a table name and a default value member gets the
				// ControlInitialize message, which carries the instance name, table name and
				// mapping name.
				Sage.Messaging.MessageTypeDescriptor mtd = new Sage.Messaging.MessageTypeDescriptor("ControlInitialize");
				mtd.ExtendedXml = System.String.Format(System.Globalization.CultureInfo.CurrentCulture, "<InitializeParameters InstanceName='{0}' SourceTableName='{1}' MappingName='{2}' />", cellModel.ControlInitializerName, provider.MetaDataTableName, provider.DefaultValueMember);
				ws.MessageBoard().SendMessage(mtd.Xml, this._combo);
			}

		}

		#region IDisposable Members
		
		/// <summary>
		/// Releases all resources used by this instance.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (this._combo != null)
						this._combo.Dispose();
					if (this._comboAgent != null)
						this._comboAgent.Dispose();
					GridDataBoundGrid dbg = this.Grid as GridDataBoundGrid;
					if (dbg != null)
					{
						dbg.Binder.EditModeChanged -= new System.EventHandler(Binder_EditModeChanged);
						dbg.CurrentCellMoving -= new GridCurrentCellMovingEventHandler(dbg_CurrentCellMoving);
						dbg.CurrentCellMoved -= new GridCurrentCellMovedEventHandler(dbg_CurrentCellMoved);
						dbg.CurrentCellMoveFailed -= new GridCurrentCellMoveFailedEventHandler(dbg_CurrentCellMoveFailed);
					}
					// The message filter is removed here too, in case the renderer is disposed
					// while it is still registered.
					MessageFilterEntryHelper.RemoveMessageFilter(this);
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion

		#region GridStaticCellRenderer overrides

		protected override void OnDraw(Graphics g, Rectangle clientRectangle, int rowIndex, int colIndex, GridStyleInfo style)
		{
			if (this.Grid.CurrentCell.HasCurrentCellAt(rowIndex, colIndex)
				&& this.CurrentCell.IsEditing 
				&& !this.CurrentCell.IsInDeactivate)
			{
				try 
				{
					this._bDrawing = true;
					this.InitializeCombo(style, clientRectangle, colIndex);

					// focus if we have to
					if (!_combo.ContainsFocus)
						this._combo.Focus();
				}
				finally 
				{
					this._bDrawing = false;
				}
			}
			else
			{
				// account for button size
				Rectangle newRect = new Rectangle(clientRectangle.Location, clientRectangle.Size);
				// When the cell is not being edited, the text is drawn narrower by the button
				// width and a flat combo button is painted on top, so the cell looks like a combo
				// without the real control.
				newRect.Width -= this.Model.ButtonBarSize.Width;

				style.TextMargins.Left = 3;

				// call base
				base.OnDraw(g, newRect, rowIndex, colIndex, style);

				// draw combo button
				ControlPaint.DrawComboButton(g, GetButtonRectangle(rowIndex, colIndex), ButtonState.Flat);
			}
		}

		private void PerformLayout()
		{
			// create a Graphics object
			if (this._combo.NeedLayout)
			{
				Graphics g = _combo.CreateGraphics();
				using (g)
				{
					this._combo.Layout(g);
				}
			}
		}

		private void InitializeCombo(GridStyleInfo style, Rectangle clientRectangle, int colIndex)
		{
			this._combo.Size = clientRectangle.Size;
			this._combo.Font = style.GdipFont;
			this._combo.Location = clientRectangle.Location;
			this._combo.Show();
			this._combo.BringToFront();
			// An exclusive choice list forces DropDownList, and ValidateString then rejects text
			// that is not in the list.
			this._combo.DropDownStyle = style.ExclusiveChoiceList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
			// By default the cell is not nullable and restore is not limited to valid values. A
			// ComboBoxExt1CustomProperties tag on the bound column overrides both.
			this._combo.AllowNull = false;
			this._comboAgent.SetRestoreOnlyIfValid(_combo, false);

			this.PerformLayout();
			if (Grid is GridDataBoundGrid)
			{
				GridDataBoundGrid dataBinding = (GridDataBoundGrid)Grid;
				// we are only uses if the grid is bound
				if (dataBinding.GridBoundColumns.Count >= colIndex) 
				{
					// get the field from the column index of the absolute grid
					GridBoundColumn column = dataBinding.GridBoundColumns[colIndex-1];
					if (column.Tag is ComboBoxExt1CustomProperties)
					{
						this._combo.AllowNull = ((ComboBoxExt1CustomProperties)column.Tag).AllowNull;
						_comboAgent.SetRestoreOnlyIfValid(_combo, ((ComboBoxExt1CustomProperties)column.Tag).RestoreOnlyIfValid);
					}
				}
			}
		}

		private Rectangle GetButtonRectangle(int rowIndex, int colIndex)
		{
				GridStyleInfo style = this.Grid.Model[rowIndex, colIndex];
				GridCellLayout layout = this.GetCellLayout(rowIndex, colIndex, style);
				Rectangle rect = GridMargins.RemoveMargins(layout.ClientRectangle,
					this.Grid.Model.StyleInfoBordersToMargins(style));
				// The button sits at the right edge of the client rectangle. It is inset by one
				// pixel at the top and is one pixel narrower and shorter than the button bar, so
				// the cell border stays visible.
				return new Rectangle(
					layout.ClientRectangle.Right - this.Model.ButtonBarSize.Width,
					rect.Top + 1, 
					this.Model.ButtonBarSize.Width - 1, 
					rect.Height - 1); 
		}

		protected override void OnInitialize(int rowIndex, int colIndex)
		{
			try 
			{
				this.InitializeControl(rowIndex, colIndex, true);
				this.ConnectControlEvents();
			}
			finally 
			{
				base.OnInitialize(rowIndex, colIndex);
			}
		}

		private void InitializeControl(int rowIndex, int colIndex)
		{
			InitializeControl(rowIndex, colIndex, false);
		}
		private void InitializeControl(int rowIndex, int colIndex, bool bForceInitialize)
		{
			// simple caching
			if ((rowIndex != this._lastActiveRow
				|| colIndex != this._lastActiveCol) || bForceInitialize)
			{
				GridStyleInfo style = this.Grid.Model[rowIndex, colIndex];
				// transfer cell value and style to control
				this._combo.SelectedValue = style.CellValue;
				// SavedValue holds the formatted text of the stored value. This is the text the
				// combo can fall back to.
				this._combo.SavedValue = style.GetFormattedText(style.CellValue);
				this.ControlValue = this._combo.SelectedValue;
				this._combo.ReadOnly = style.ReadOnly;

				this._lastActiveRow = rowIndex;
				this._lastActiveCol = colIndex;
			}
		}

		private void Binder_EditModeChanged(object sender, System.EventArgs e)
		{
			// just make sure we don't initialize before being activated
			this._lastActiveRow = -1;
			this._lastActiveCol = -1;

			// ensure re-load if the list changed but the current cell row/col is the same (such as when
			//      an empty list is substitude for another list
			if (this._bHandlingChange)
			{
				GridModelDataBinder binder = sender as Syncfusion.Windows.Forms.Grid.GridModelDataBinder;
				if (binder != null)
				{
					if (binder.IsAddNew)
					{
						this._bFixupDrawingProblemsAfterEditModeChange = true;
					}
				}
			}
		}

		private void ConnectControlEvents()
		{
			// add event handlers
			if (_comboSelectionChangeCommitted == null)
			{
				this._comboSelectionChangeCommitted = new System.EventHandler(Combo_SelectionChangeCommitted);
				this._combo.SelectionChangeCommitted += this._comboSelectionChangeCommitted;
			}

			if (_comboTextChanged == null)
			{
				this._comboTextChanged = new System.EventHandler(Combo_TextChanged);
				this._combo.TextChanged += this._comboTextChanged;
			}
			
			if (_popupContainerCloseUp == null)
			{
				this._popupContainerCloseUp = new PopupClosedEventHandler(PopupContainer_CloseUp);
				this._combo.PopupContainer.CloseUp += this._popupContainerCloseUp;
			}
		}

		private void DisconnectControlEvents()
		{
			if (this._comboSelectionChangeCommitted != null)
			{
				this._combo.SelectionChangeCommitted -= this._comboSelectionChangeCommitted;
				this._comboSelectionChangeCommitted = null;
			}

			if (this._comboTextChanged != null)
			{
				this._combo.TextChanged -= this._comboTextChanged;
				this._comboTextChanged = null;
			}
			
			if (this._popupContainerCloseUp != null)
			{
				this._combo.PopupContainer.CloseUp -= this._popupContainerCloseUp;
				this._popupContainerCloseUp = null;
			}
		}

		protected override bool OnSaveChanges()
		{
			if (this.CurrentCell.IsModified)
			{
				// The value is written back only if the grid takes focus. Otherwise the combo
				// stays visible and focused, and false is returned, so the edit is not committed.
				if (this.Grid.Focus())
				{
					GridStyleInfo info = this.Grid.Model[this.RowIndex, this.ColIndex];
					info.CellValue = this._combo.SelectedValue;
					return true;
				}
				else
				{
					// bring control to the front is required for grid focus,
					// or control loses visibility
					this._combo.Focus();
					this._combo.Show();
					this._combo.BringToFront();

					// if the control is empty, populate it from the combo
					//		so that mouse handler won't discard it because
					//		this SaveChanges() is being called from
					//		the MouseHandler because focus was not set to
					//		the grid
					//		note: This is a work-a-round for a weird
					//			grid error
					if (this._combo.TextBox.Text == string.Empty)
					{
						GridStyleInfo info = this.Grid.Model[this.RowIndex, this.ColIndex];
						this._combo.SelectedValue = info.CellValue;
						this._combo.Text = info.GetFormattedText(info.CellValue);
					}

					// Don't validate if Grid can't get focus because of non grid control
					if (this._bInMove)
						this._combo.CausesValidation = false;
				}
			}

			return false;
		}

		private void dbg_CurrentCellMoveFailed(object sender, GridCurrentCellMoveFailedEventArgs e)
		{
			// Rescind temporary event causes validation
			this._bInMove = false;
			this._combo.CausesValidation = true;
		}

		private void dbg_CurrentCellMoved(object sender, GridCurrentCellMovedEventArgs e)
		{
			// Rescind temporary event causes validation
			this._bInMove = false;
			this._combo.CausesValidation = true;
		}

		private void dbg_CurrentCellMoving(object sender, GridCurrentCellMovingEventArgs e)
		{
			// Temporarily clear the The Forms control CauseValidation event if we are exiting
			//   the grid with a tabstop move, so OnValidating will not be called on the
			//   combobox.  This allows focus to move back to the grid without hitting the
			//   error condition in the base.OnSaveContents.  Without this, base.OnSaveContents tries to
			//   focus the grid but is unable to because there is no current cell anymore.
			this._bInMove = true;
		}

		protected override void OnRejectChanges()
		{
			base.OnRejectChanges();
			GridStyleInfo info = this.Grid.Model[this.RowIndex, this.ColIndex];
			this._combo.SelectedValue = info.CellValue;
			this._combo.Text = info.GetFormattedText(info.CellValue);
		}

		protected override void OnDeactived(int rowIndex, int colIndex)
		{
			if (this._combo.Visible)
			{
				this._combo.Hide();
				this.Grid.Focus();
			}
			this.DisconnectControlEvents();
			MessageFilterEntryHelper.RemoveMessageFilter(this);
		}

		protected override void OnActivated()
		{
			base.OnActivated();
			this.InitializeControl(this.CurrentCell.RowIndex, this.CurrentCell.ColIndex);
			this.ConnectControlEvents();
			// The filter is added on activation and on begin-edit, and removed on deactivation, so
			// clicks outside the cell end the edit only while the cell is active.
			MessageFilterEntryHelper.AddMessageFilter(this, false);
		}

		protected override void OnBeginEdit()
		{
			if (!this.Initalized)
			{
				// call this in case OnBeginEdit happens to be called before OnActivated!  
				// Supports FocusControl style renderers.
				// For more details, see the comment for the Intialize() method.
				this.Initialize(this.CurrentCell.RowIndex, this.CurrentCell.ColIndex);
			}
			else
			{
				this.InitializeControl(this.CurrentCell.RowIndex, this.CurrentCell.ColIndex);
				this.ConnectControlEvents();
			}
			MessageFilterEntryHelper.AddMessageFilter(this, false);
			base.OnBeginEdit();
		}

		protected override bool IsDroppedDown
		{
			get
			{
				return this._combo.DroppedDown;
			}
		}

		protected override void NotifyCurrentCellChanged()
		{
			base.NotifyCurrentCellChanged();
		}

		protected override bool OnValidate()
		{
			// Validation applies only to modified cells, so an unchanged value that is not in the
			// list still passes.
			if (this.CurrentCell.IsModified && !this.ValidateString(this.ControlText))
			{
				return false;
			}
			
			return true;
		}

		public override bool ValidateString(string text)
		{
			// Null or empty text is always valid. Any other text must match a list item when the
			// style is DropDownList; in DropDown style the base rules decide.
			if (text == null || text.Length == 0)
				return true;
			int index = this._combo.FindItem(text);

			if (index == -1 && this._combo.DropDownStyle == ComboBoxStyle.DropDownList)
				return false;
			else 
				return base.ValidateString(text);
		}

		protected override void OnCloseDropDown(PopupCloseType reason)
		{
			//
			//Don't do a this._popupContainerCloseUp() like the base class because we need to take action differently based on
			//    what the closing reason was.  If the user clicked on List Item or hit Enter or Escape, the
			//    List container (Popup container) fires a _popupContainerCloseUp event.  If the user clicked
			//    anywhere else on the form, the List container (PopupContainer) handles the event by
			//    itself on the child controls and fires a SelectionChangeCommitted event on the combobox
			//
		}

		public string DisplayMember 
		{
			get { return (this._combo.ListControl as ListControl).DisplayMember;}
		}

		public string ValueMember 
		{
			get { return (this._combo.ListControl as ListControl).ValueMember;}
		}

		#endregion

		#region ComboBox methods

		private void Combo_SelectionChangeCommitted(object sender, System.EventArgs e)
		{
			if (!this._bDrawing && !this._comboAgent.IsRequeryingDataSource)
			{
				if (!this.CurrentCell.IsEditing)
					this.CurrentCell.BeginEdit();

				// mark the style controlvalue as modified
				this.CurrentCell.IsModified = true;

				// notify base of changes
				this.NotifyCurrentCellChanged();
				
				// consume selected value
				this.ControlValue = this._combo.SelectedValue;
			}
		}
		
		private void PopupContainer_CloseUp(object sender, PopupClosedEventArgs e)
		{
			if (e.PopupCloseType == PopupCloseType.Done)
			{
				// mark the style controlvalue as modified
				this.CurrentCell.IsModified = true;

				// notify base of changes
				this.NotifyCurrentCellChanged();
				
				// consume selected value
				this.ControlValue = this._combo.SelectedValue;
			}		
		}

		private void Combo_TextChanged(object sender, System.EventArgs e)
		{
			// we don't want to do this when the value is set from within OnDraw
			if (!this._bDrawing 
				&& !this._comboAgent.IsRequeryingDataSource
				&& this._combo.Focused)
			{
				try
				{
					// indicate we're handling a change so that we can take
					//		action if the edit mode of the grid changes (reload, etc)
					this._bHandlingChange = true;
					this._bFixupDrawingProblemsAfterEditModeChange = false;

					if (!this.CurrentCell.IsEditing)
						this.CurrentCell.BeginEdit();

					// legacy code eat all events - don't want _bDrawing to be true
					if (!this.NotifyCurrentCellChanging())
					{
						this.CurrentCell.SuspendEvents();

						// restore value
						this.InitializeControlText(base.StyleInfo.CellValue);
						this.CurrentCell.IsModified = false;
						this._combo.ReadOnly = true;
						this.CurrentCell.ResumeEvents();
						return;
					}

					// notify base of changes
					this.NotifyCurrentCellChanged();

					// consume selected value
					this.ControlValue = this._combo.SelectedValue;
					this.Model.SetActiveText(this.RowIndex, this.ColIndex, this._combo.Text);
					this.CurrentCell.IsModified = true;

					// A tweak that we need only if the grid control's EditMode changed during 
					// NoitifyCurrentCellChaning(or any event handler invoked) since the "SetActiveText"
					//  line above so that the grid is informed via InvalidateRange() of the change
					// --------  Begin tweak ------------------
					if (this._bFixupDrawingProblemsAfterEditModeChange)
					{
						// This runs only when the edit mode changed while a row was being added
						// during this change. The column is invalidated, and the text box is
						// resized by one pixel and back, so the grid repaints the cell with the
						// new text.
						this.Grid.InvalidateRange(GridRangeInfo.Col(this.CurrentCell.ColIndex));

						// The size is changed and then restored on purpose. The net size stays the
						// same, but the combo is made to lay itself out again.
						Size size = this._combo.TextBox.Size; this._combo.TextBox.Size = new Size(this._combo.TextBox.Width + 1,
							this._combo.TextBox.Height);this._combo.TextBox.Size = size;
					}
					// --------  End tweak ------------------
				}
				finally 
				{
					this._bHandlingChange = false;
				}
			}
		}

		#endregion

		#region GridCellRenderer events

		protected override void OnClick(
			int rowIndex, int colIndex, MouseEventArgs e)
		{
			// we only respond to left button if we have the focus
			if(e.Button == MouseButtons.Left && 
				( this.Grid.CurrentCell.HasCurrentCellAt(
				rowIndex, colIndex) ))
			{
				GridCellLayout layout = this.GetCellLayout(rowIndex, colIndex, this.Grid.Model[rowIndex, colIndex]);
				Point point = new Point(e.X, e.Y);
				bool bInClientArea = layout.ClientRectangle.Contains(point);

				bool bBeginEdit = false;
				// ClickOnCell starts editing on a click anywhere. SingleClickOnCell starts it only
				// for clicks inside the client area.
				if ((bInClientArea && (this.Grid.Model.Options.ActivateCurrentCellBehavior & GridCellActivateAction.SingleClickOnCell) != 0)
					|| (this.Grid.Model.Options.ActivateCurrentCellBehavior & GridCellActivateAction.ClickOnCell) != 0)
				{
					bBeginEdit = true;
				}
				if (bBeginEdit)
				{
					bool bDroppedDown = false;
					// A click on the button area opens the list straight after editing begins. The
					// combo is positioned first so the list drops from the cell.
					if (this.GetButtonRectangle(rowIndex, colIndex).Contains(point))
					{
						bDroppedDown = true;
					}
					this.CurrentCell.BeginEdit();
					if (bDroppedDown) 
					{
						this.InitializeCombo(this.Grid.Model[rowIndex, colIndex], layout.ClientRectangle, colIndex);
						this._combo.DroppedDown = true;
					}
				}
				// else help will be shown ...
			}
	
			// Always call base to fire Click() event
			base.OnClick (rowIndex, colIndex, e);
		}
			
		protected override void OnDoubleClick(
			int rowIndex, int colIndex, MouseEventArgs e)
		{
			GridCellLayout layout = this.GetCellLayout(rowIndex, colIndex, this.Grid.Model[rowIndex, colIndex]);
			bool bInClientArea = layout.ClientRectangle.Contains(new Point(e.X, e.Y));

			bool bBeginEdit = false;
			if ((bInClientArea && (this.Grid.Model.Options.ActivateCurrentCellBehavior & GridCellActivateAction.DblClickOnCell) != 0)
				|| (this.Grid.Model.Options.ActivateCurrentCellBehavior & GridCellActivateAction.ClickOnCell) != 0)
			{
				bBeginEdit = true;
			}
			if (bBeginEdit)
			{
				this.CurrentCell.BeginEdit();
			}
			// else help will be shown ...
			
			base.OnDoubleClick (rowIndex, colIndex, e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// get state of control keys
			bool bControlPressed = ((Control.ModifierKeys & Keys.Control) != 0);
			bool bAltPressed = ((Control.ModifierKeys & Keys.Alt) != 0);

			// only respond if we don't have any modifier keys pressed
			if (!e.Handled && !bControlPressed && !bAltPressed)
			{
				// if its not  a character, we must want to change active state
				if (!char.IsControl(e.KeyChar)
					&& !this.IsReadOnly()
					&& this.SupportsFocusControl)
				{
					// transfer keystroke to control, but only if we're activated;
					// don't signal event - if control can't handle it, cell won't be activated
					if (!this.CurrentCell.HasControlFocus)
					{
						// When the cell is already editing but the combo lacks focus, the form,
						// grid and combo are brought forward and focused before the key is sent
						// again, so the combo receives the keystroke.
						if (this.CurrentCell.IsEditing)
						{
							Form f = this._combo.FindForm();
							if (f != null)
								f.Focus();
							this.Grid.BringToFront();
							this._combo.BringToFront();
							this._combo.Focus();
							Trace.WriteLine("Re-pressing key");
							PressKey(e.KeyChar, false);
						}
						else if (this.CurrentCell.BeginEdit())
						{
							this._combo.Visible = true;
							this._combo.Focus();
							// In DropDown style, all existing text is selected, so the first typed
							// character replaces the old value instead of being added to it.
							if (this._combo.DropDownStyle == ComboBoxStyle.DropDown)
							{
								this._combo.TextBox.SelectionStart = 0;
								this._combo.TextBox.SelectionLength = this._combo.TextBox.Text.Length;
							}

							PressKey(e.KeyChar, false);
						}

						// mark as handled
						e.Handled = true;
					}
				}
				// check for other keys such as escape or backspace to cancel changes
				else if (e.KeyChar == Convert.ToChar(System.Windows.Forms.Keys.Escape, CultureInfo.CurrentCulture))
				{
					// let the cell handle it
					if (this.CurrentCell.IsModified)
					{
						this.CurrentCell.RejectChanges();
						this.CurrentCell.CancelEdit();
						this.CurrentCell.Refresh();
						this.CurrentCell.ScrollInView();
						e.Handled = true;
					}
					else
					{
						this.CurrentCell.CancelEdit();
					}

					// convert OnEditing behaviors to cell activation
					if ((this.Grid.Model.Options.ActivateCurrentCellBehavior & GridCellActivateAction.ClickOnCell) != 0)
						this.CurrentCell.BeginEdit();
				}
			}

			base.OnKeyPress (e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown (e);

			// only respond if we don't have any modifier keys pressed
			if (!e.Handled && Control.ModifierKeys == Keys.None)
			{
				// if its not  a character, we must want to change active state
				if (!char.IsControl(Convert.ToChar(e.KeyValue)) || e.KeyCode == Keys.Back)
				{
					// F1 to F9, apart from F2, start editing and send the key on to the combo; F4
					// opens the list. F2 switches between beginning and ending the edit.
					if (e.KeyCode >= Keys.F1 && e.KeyCode <= Keys.F9)
					{
						if (e.KeyCode == Keys.F2)
						{
							e.Handled = true;
							if (this.CurrentCell.IsEditing)
							{
								this.CurrentCell.EndEdit();
							}
							else if (this.CurrentCell.BeginEdit())
							{
								this._combo.Focus();
							}
						}
						else if (this.CurrentCell.BeginEdit())
						{
							GridCellLayout layout = this.GetCellLayout(this.RowIndex, this.ColIndex, this.Grid.Model[this.RowIndex, this.ColIndex]);
							this.InitializeCombo(this.Grid.Model[this.RowIndex, this.ColIndex], layout.ClientRectangle, this.ColIndex);
							this._combo.Focus();
							PressKey(Convert.ToChar(e.KeyValue), true);
						}
					}
				    else switch (e.KeyCode)
				    {
				        case Keys.Back:
				        case Keys.Delete:
				        {
				            if (Control.ModifierKeys != Keys.Alt)
				            {
				                // if Backspace key AND nothing is selected and combo List is not dropped down
				                // treat in the same way as in OnDeleting
				                GridRangeInfoList ranges = this.Grid.Model.Selections.Ranges;
				                // Backspace or Delete clears the value only when no range is
				                // selected, or only the current cell is. It also needs the combo
				                // to allow null, the list to be closed, and the deleting events to
				                // agree.
				                bool bBack = (Control.ModifierKeys == Keys.None) && ((ranges.Count == 0) || (ranges.Count == 1 && ranges[0] == GridRangeInfo.Cell(this.RowIndex, this.ColIndex)));

				                if (bBack)
				                {
				                    if (!this.IsReadOnly() && this._combo.AllowNull && !this.IsDroppedDown && this.OnDeleting() && this.Grid.RaiseCurrentCellDeleting())
				                    {
				                        if (!this.CurrentCell.IsEditing)
				                            this.CurrentCell.BeginEdit();

				                        _combo.Text = string.Empty;
				                        this.CurrentCell.ScrollInView();
				                    }

				                    // The key is marked handled even when clearing is refused, so
				                    // the grid does not delete the cell contents.
				                    e.Handled = true;
				                }
				            }
				        }
				            break;
				        case Keys.End:
				        {
				            // Selected cell only - cell remains the same, this._combo.TextBox cursor moves to the end
				            // Call begin edit
                            if ((Control.ModifierKeys == Keys.None) && !this.CurrentCell.HasControlFocus && this._combo.Enabled)
                            {
                                if (this.CurrentCell.BeginEdit() && this._combo.DropDownStyle == ComboBoxStyle.DropDown)
                                {
                                    // End and Home put focus in the text box, with the caret at
                                    // the end or the start and no selection. This only happens in
                                    // DropDown style.
                                    this.CurrentCell.HasControlFocus = true;
                                    this._combo.TextBox.SelectionStart = this._combo.TextBox.Text.Length;
                                    this._combo.TextBox.SelectionLength = 0;
                                    this.CurrentCell.ScrollInView();
                                    e.Handled = true;
                                }
                            }
				        }
				            break;
				        case Keys.Home:
				        {
				            // Selected cell only - cell remains the same, cursor moves to the beginning
                            if (Control.ModifierKeys == Keys.None && !this.CurrentCell.HasControlFocus && this._combo.Enabled)
                            {
                                if (this.CurrentCell.BeginEdit() && this._combo.DropDownStyle == ComboBoxStyle.DropDown)
                                {
                                    this.CurrentCell.HasControlFocus = true;
                                    this._combo.TextBox.SelectionStart = 0;
                                    this._combo.TextBox.SelectionLength = 0;
                                    this.CurrentCell.ScrollInView();
                                    e.Handled = true;
                                }
                            }
				        }
				            break;
				    }
				}
			}
			else if (!e.Handled && Control.ModifierKeys == Keys.Alt && e.KeyCode == Keys.Down)	// F4 and ALT-DownArrow both open the combobox
			{
				if (this.CurrentCell.BeginEdit())
				{
					e.Handled = true;
					GridCellLayout layout = this.GetCellLayout(this.RowIndex, this.ColIndex, this.Grid.Model[this.RowIndex, this.ColIndex]);
					this.InitializeCombo(this.Grid.Model[this.RowIndex, this.ColIndex], layout.ClientRectangle, this.ColIndex);
					this._combo.Focus();
					PressKey(Convert.ToChar((int) e.KeyCode), true);
				}
			}
			else if (!e.Handled && Control.ModifierKeys == Keys.Control && e.KeyCode == Keys.V
					&& this.CurrentCell.HasControlFocus && this._combo.DropDownStyle == ComboBoxStyle.DropDown)
			{
				// Ctrl+V is consumed here while the editable text box has focus, so the paste is
				// left to the text box rather than handled by the grid.
				e.Handled = true;		// handle both key-up and key-down
			}
		}

		private static void PressKey(char keyCode, bool bIsRawKeyboardKey)
		{
			// Typed letters are upper-cased because virtual-key codes for letters are the
			// upper-case characters. Raw keys from OnKeyDown already carry their key value and are
			// passed as they are.
			if (!bIsRawKeyboardKey && char.IsLetter(keyCode))
			{
				string s = new string(keyCode, 1);
				string s2 = s.ToUpper(CultureInfo.CurrentCulture);
				keyCode = s2[0];
			}
			
			// A character beyond the byte range has no virtual key, so it cannot be pressed again.
			if (keyCode > byte.MaxValue)
				return;

			// Scan code - courtesy of MSDN:
			//	Specifies a hardware scan code for the key. 
			//	If dwFlags specifies KEYEVENTF_UNICODE, wScan specifies a Unicode character which is to be sent to the foreground application. 
			keybd_event(Convert.ToByte(keyCode), 0x45, 
				/* KEYEVENTF_EXTENDEDKEY */ 1, 
				new UIntPtr(0));
			keybd_event(Convert.ToByte(keyCode), 0x45, 
				/* KEYEVENTF_EXTENDEDKEY */ 1 | /* KEYEVENTF_KEYUP */ 2, 
				new UIntPtr(0));
		}

		#endregion
		
		#region Cut Copy Paste IGridCellRenderer Support

		public override bool CanCopy()
		{
			return true;
		}

		public override bool CanCut()
		{
			return this._combo.IsCutEnabled();
		}

		public override bool Cut()
		{
			if (CanCut())
			{
				this._combo.Cut();
				return true;
			}
			else
				return false;
		}

		public override bool CanPaste()
		{
			return this._combo.IsPasteEnabled();
		}

		public override bool Paste()
		{
			if (CanPaste())
			{
				this._combo.Paste();
				return true;
			}
			else
				return false;
		}

		#endregion

		#region IMessageFilter methods
		[SecurityPermission(SecurityAction.LinkDemand, UnmanagedCode=true)]
		public bool PreFilterMessage(ref Message m)
		{
			// The filter acts only while the combo is shown and the cell is editing and not
			// deactivating. At any other time every message goes through unchanged.
			if (!this._combo.Visible || !this.CurrentCell.IsEditing || this.CurrentCell.IsInDeactivate)
				return false;

			// Only mouse-down, mouse-activate and wheel messages, in client or non-client areas,
			// can end the edit here; other messages pass through untouched because the method
			// returns false.
			if (m.Msg == 33/*WinApi.WM_MOUSEACTIVATE*/ ||
				m.Msg == 513/*WinApi.WM_LBUTTONDOWN*/ ||
				m.Msg == 516/*WinApi.WM_RBUTTONDOWN*/ ||
				m.Msg == 519/*WinApi.WM_MBUTTONDOWN*/ ||
				m.Msg == 522/*WinApi.WM_MOUSEWHEEL*/ ||
				m.Msg == 161/*WinApi.WM_NCLBUTTONDOWN*/ ||
				m.Msg == 164/*WinApi.WM_NCRBUTTONDOWN*/ ||
				m.Msg == 167 /*WinApi.WM_NCMBUTTONDOWN */)
			{
				Control mouseOverControl = Control.FromHandle(m.HWnd);

				//
				// Feature, not a bug:  This is just a special case of the next "if" stmt to avoid curiius _bInEndEdit == true
				//    case that causes combobox.Focus() to clip the first two chars of its editable text if one clicks on the
				//    DropDownButton of the combo.
				//
				if (this._combo.Equals(mouseOverControl))
					return false;

				// A click on any control outside the combo, its popup or its parent ends the edit.
				// The IsInEndEdit check keeps EndEdit from being entered again while one is
				// already running.
				if (!this.IsRelatedControl(mouseOverControl, true) && !this.CurrentCell.IsInEndEdit)
				{
					try 
					{
						this.CurrentCell.EndEdit();
					}
					catch (Exception)
					{
						// When EndEdit throws, returning true swallows the click, so the pointer
						// cannot move focus away from a cell whose edit could not finish.
						return true;
					}
				}
			}
			
			return false;
		}

		public override bool IsRelatedControl(Control control, bool askPopupParent)
		{
			if (!this._combo.Visible || !this.CurrentCell.IsEditing)
				return false;

			// The popup control and the combo's parent count as related, so clicking the drop-down
			// button or the list does not end the edit. With askPopupParent set, any control
			// inside the parent counts as well.
			return (control == this._combo
				|| this._combo.Contains(control)
				|| control == this._combo.Parent
				//
				// Feature, not a bug : Control can not contain itself (as shown above) yet easy digging reveals that
				// combobox.Contains(combobox.PopupControl) == true so clicking the drop down button
				// keeps the focus on the cell.
				//
				|| control == this._combo.PopupControl
				|| (this._combo.PopupControl.Contains(control))
				|| (askPopupParent 
					&& control != null && this._combo.Parent != null
					&& (((control == this._combo.Parent)
						|| this._combo.Parent.Contains(control)))
					));
		}

		#endregion
	}
}
