using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using AppShellStandIn;
using Sage.AOF;
using Sage.Windows.Forms.CRE.Controls;
using Sage.Windows.Forms.SyncfusionExtensions;
using Syncfusion.Windows.Forms.Grid;

namespace Example
{
  /// <summary>
  /// A region combo bound through a ComboDropGridAgent, a grid of offices whose Region column
  /// edits through the combo cell, and a button that launches a checklist page.
  /// </summary>
  public class MainForm : Form
  {
    public readonly WorkingSetV1 WorkingSet = new WorkingSetV1();
    public readonly RegionProvider Provider = new RegionProvider();
    public readonly LocalAppShell AppShell = new LocalAppShell();
    public readonly ComboBoxExt1 Combo = new ComboBoxExt1 { Name = "regionCombo", Location = new Point(80, 12), Width = 200 };
    public readonly ComboDropGridAgent Agent = new ComboDropGridAgent { InstanceName = "regionAgent" };
    public readonly GridDataBoundGrid Grid = new GridDataBoundGrid { Location = new Point(12, 80), Size = new Size(420, 200) };
    public readonly DataTable Offices = new DataTable("Offices");
    public readonly Button LaunchButton = new Button { Text = "Checklist", Location = new Point(300, 10), Width = 80 };
    public readonly Button RequeryButton = new Button { Text = "Requery", Location = new Point(300, 40), Width = 80 };

    public MainForm()
    {
      Text = "Combo drop grid example";
      ClientSize = new Size(444, 292);
      Controls.Add(new Label { Text = "Region:", Location = new Point(12, 15), AutoSize = true });
      Controls.AddRange(new Control[] { Combo, LaunchButton, RequeryButton, Grid });

      WorkingSet.SetValue("RegionProvider", Provider);
      WorkingSet.SetValue("CheckListFileOrigin", "http://localhost/checklists");
      WorkingSet.MessageBoard().MessagePosted += (xml, sender) => Console.WriteLine("working set message: " + xml);
      AppShell.LocalMessageBoard.MessagePosted += (xml, sender) => Console.WriteLine("app shell message: " + xml);

      Agent.SetDataProviderName(Combo, "RegionProvider");
      Agent.Activate(WorkingSet);

      Offices.Columns.Add("Office", typeof(string));
      Offices.Columns.Add("Region", typeof(string));
      Offices.Rows.Add("Boston", "E");
      Offices.Rows.Add("Denver", "W");
      Offices.Rows.Add("Austin", "S");
      Offices.Rows.Add("Omaha", null);
      Offices.ColumnChanged += (s, e) => Console.WriteLine("saved: " + e.Row["Office"] + " Region = " + e.ProposedValue);
      Grid.Model.CellModels.Add("ComboBoxExt1", new ComboBoxExt1GridCellModel(Grid.Model, WorkingSet, "OfficeRegion", Provider));
      Grid.Model.Options.ActivateCurrentCellBehavior = GridCellActivateAction.SingleClickOnCell;
      GridBoundColumn region = new GridBoundColumn("Region") { Tag = new ComboBoxExt1CustomProperties(true) };
      region.StyleInfo.CellType = "ComboBoxExt1";
      Grid.GridBoundColumns.Add(new GridBoundColumn("Office"));
      Grid.GridBoundColumns.Add(region);
      Grid.SetColWidth(0, 0, 20);
      Grid.SetColWidth(2, 2, 160);
      Grid.DataSource = Offices;

      LaunchButton.Click += (s, e) =>
      {
        using (CheckListTaskLauncher launcher = new CheckListTaskLauncher(AppShell) { ObjectReference = WorkingSet })
          launcher.LaunchPage("setup.htm", "Setup checklist");
      };
      RequeryButton.Click += (s, e) => Provider.Requery();
    }

    [STAThread]
    public static void Main()
    {
      Application.ThreadException += (s, e) => Console.WriteLine(e.Exception);
      Application.Run(new MainForm());
    }
  }
}
