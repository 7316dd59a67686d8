// The start: does the visualization host's part for one XY plotter instrument and nothing more.
// Usage: XYPlotterExample DATA.csv [X Y]...   (CSV: header line, first column "time" in seconds)
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;
using torneTec.Common.Visualization;
using torneTec.Visualization;
using torneTec.Visualization.Instruments.XYPlotter;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.PropertyGrid;

static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: XYPlotterExample DATA.csv [X Y]...");
            return 1;
        }
        string[] lines = File.ReadAllLines(args[0]).Where(l => l.Trim().Length > 0).ToArray();
        string[] header = lines[0].Split(',').Select(s => s.Trim()).ToArray();
        var pairs = new List<string[]>();
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            pairs.Add(new[] { args[i], args[i + 1] });
        }
        if (pairs.Count == 0 && header.Length >= 3)
        {
            pairs.Add(new[] { header[1], header[2] });
        }

        Application.EnableVisualStyles();
        var form = new Form { Text = "XY Plotter - " + Path.GetFileName(args[0]), ClientSize = new Size(1000, 600) };
        var container = new InstrumentContainer { Dock = DockStyle.Fill };
        // Beside the layout: the navigator tree above the variable browser and the property grid, as in the host's window.
        var accessManager = (VariableAccessManager)ServiceProvider.Instance.GetService<IVaVariableAccessManager>();
        var side = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        var lower = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
        var navigator = new NavigatorTree { Dock = DockStyle.Fill };
        var browser = new VariableBrowser(accessManager) { Dock = DockStyle.Fill };
        var properties = new PropertyPanel { Dock = DockStyle.Fill };
        side.Panel1.Controls.Add(navigator);
        side.Panel2.Controls.Add(lower);
        lower.Panel1.Controls.Add(browser);
        lower.Panel2.Controls.Add(properties);
        var split = new SplitContainer { Dock = DockStyle.Fill };
        split.Panel1.Controls.Add(container);
        split.Panel2.Controls.Add(side);
        form.Controls.Add(split);
        form.Load += (s, e) =>
        {
            split.SplitterDistance = 640;
            side.SplitterDistance = side.Height * 2 / 5;
            lower.SplitterDistance = lower.Height / 3;
        };

        // The CSV's columns become the variables of the measurement, listed in the variable browser,
        // whose selection is the access manager's.
        VariableInfo[] variables = header.Skip(1).Select(name => accessManager.AddVariable(name)).ToArray();
        browser.Fill();
        accessManager.VariableSelection = browser;

        var instrument = new XYPlotterInstrument();
        container.AddInstrument(instrument, new Rectangle(0, 0, 600, 480));
        instrument.Select();
        // The one instrument of this layout fills the window, and follows it when it is resized.
        container.Resize += (s, e) => container.SetInstrumentExtent(instrument, container.ClientRectangle);
        navigator.AddRoot(instrument.NavigatorInfo);
        properties.Instrument = instrument;

        // Each X/Y pair is connected through the instrument's own connection object, as the host does.
        var infos = (IVaVariableInfos)accessManager.CreateInstance(typeof(IVaVariableInfos).GUID);
        foreach (string[] pair in pairs)
        {
            VariableInfo[] found = pair.Select(name => variables.FirstOrDefault(v => v.Name == name)).ToArray();
            string missing = string.Join(", ", pair.Where((name, i) => found[i] == null));
            if (missing.Length > 0)
            {
                Console.Error.WriteLine($"{args[0]} has no column {missing}: curve {pair[0]}/{pair[1]} left out");
                continue;
            }
            infos.Add(found[0]);
            infos.Add(found[1]);
        }
        instrument.ConnectionObjectInternal.ConnectWithVariables(infos);
        instrument.UpdateRedBorderState();

        // One measurement: every CSV row goes into the value stores in one data transmission.
        var toolState = (InstrumentToolState)ServiceProvider.Instance.GetService<IInstrumentToolState>();
        Action measure = () =>
        {
            accessManager.ClearValues();
            toolState.StartMeasurement();
            accessManager.BeginTransmission();
            foreach (string line in lines.Skip(1))
            {
                double[] cells = line.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                accessManager.WriteRow(cells[0], cells.Skip(1).ToArray());
            }
            accessManager.EndTransmission();
            toolState.StopMeasurement();
        };
        measure();

        // The host's time cursor tool is on, and its command bar sends the XY plotter's commands.
        toolState.SyncCursorEnabled = true;
        var commandBar = new MenuStrip();
        var plotterCommands = new ToolStripMenuItem("XY Plotter");
        foreach (string command in new[] { "RemoveCurve", "EnableCurve", "ActivateNextCurve", "PreviousCurve", "EnableGrid", "EnableCursor", "Rescale" })
        {
            plotterCommands.DropDownItems.Add(command, null, (s, e) => container.ExecuteCommand("Visualization.XyPlotter." + command));
        }
        commandBar.Items.Add(plotterCommands);
        // The host's measurement control runs the file's measurement again.
        commandBar.Items.Add(new ToolStripMenuItem("Measurement", null, new ToolStripMenuItem("Start", null, (s, e) => measure())));
        form.Controls.Add(commandBar);
        form.MainMenuStrip = commandBar;

        Application.Run(form);
        return 0;
    }
}
