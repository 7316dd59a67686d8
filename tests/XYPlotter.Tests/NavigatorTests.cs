/*
 * Puts the instrument into the host's navigator tree and property panel and checks the tree, the
 * grid, the search criteria, variable drops and connection export/import. Drops are built from
 * screen-based DragEventArgs and sent to whatever target the instrument picks for a point. If no
 * element claims the point, they go to the connection object. PointOver finds a point over a given
 * element by probing the instrument itself, and Painted renders a tree image element into a small
 * bitmap. OtherVariable supplies variables the access manager does not know, to check refusal
 * paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.DataTypes;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization;
using torneTec.Visualization.Instruments.XYPlotter;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.PropertyGrid;
using torneTec.Visualization.PropertyGrid.Dialogs;
using torneTec.Visualization.Searching;
using Xunit;

/// <summary>The host's navigator tree, property grid, search, variable drops and connection export/import.</summary>
public class NavigatorTests
{
    /// <summary>A platform variable the test makes up: not registered, or (same name as a registered one) a 2-D device array.</summary>
    sealed class OtherVariable : IVaDeviceVariableInfo
    {
        /// <summary>
        /// With no dimensions, Dimensions stays null and the variable reports itself as
        /// auto-refreshed. Any dimension makes it a device variable.
        /// </summary>
        public OtherVariable(string name, params int[] dimensions) { this.Name = name; this.Dimensions = dimensions.Length > 0 ? dimensions : null; }
        public string Name { get; }
        public string Unit => "";
        public BaseType DataType => BaseType.Float64;
        /// <summary>
        /// The characteristic is chosen by whether dimensions were given.
        /// </summary>
        public VaVariableCharacteristicsConstants VariableCharacteristics => this.Dimensions != null ? VaVariableCharacteristicsConstants.Vaoo_Device : VaVariableCharacteristicsConstants.VA_AUTOREFRESHED_VALUE;
        public IList<int> Dimensions { get; }
        public string Path => "Other/" + this.Name;
        public string DeviceName => "Other";
        public string RasterName => null;
        public string DefaultRaster => null;
        public double SamplingPeriod => 0;
    }

    /// <summary>
    /// The display names of the X and Y variables. The tests expect an unconnected side to read as
    /// an empty string.
    /// </summary>
    static string[] Names(Curve c) => new[] { c.XVariable.VariableManager.DisplayName, c.YVariable.VariableManager.DisplayName };

    static DragEventArgs DragArgs(Control over, Point client, int keyState, params IVaVariableInfo[] variables) =>
        DragArgs(over, client, keyState, VariableAccessManager.CreateDataObject(variables));

    static DragEventArgs DragArgs(Control over, Point client, int keyState, IDataObject data)
    {
        // The client point is turned into screen coordinates, and both Link and Copy are offered
        // as allowed effects.
        Point screen = over.PointToScreen(client);
        return new DragEventArgs(data, keyState, screen.X, screen.Y, DragDropEffects.Link | DragDropEffects.Copy, DragDropEffects.None);
    }

    /// <summary>Drops as the container does: on the element under the point, else on the connection object.</summary>
    static void Drop(TestHost host, Point client, int keyState, params IVaVariableInfo[] variables)
    {
        DragEventArgs e = DragArgs(host.Instrument.ChildWindow, client, keyState, variables);
        // Without a target element under the point, the drop goes to the instrument's connection
        // object.
        System.Windows.Forms.IDropTarget target = host.Instrument.GetRelevantDropTarget(e) ?? host.Instrument.ConnectionObjectInternal;
        target.OnDragEnter(e);
        target.OnDragDrop(e);
    }

    /// <summary>A point of the render window whose drop target is the element asked for (the user moves there).</summary>
    static Point PointOver(TestHost host, object element)
    {
        Size size = host.Instrument.ChildWindow.ClientSize;
        // Scans the client area on a 4-pixel grid starting at (2, 2) and returns the first point
        // whose drop target is the element. A probe variable with key state 1 (left button) is
        // used for the test.
        for (int y = 2; y < size.Height; y += 4)
        {
            for (int x = 2; x < size.Width; x += 4)
            {
                if (host.Instrument.GetRelevantDropTarget(DragArgs(host.Instrument.ChildWindow, new Point(x, y), 1, host.Variable("NavProbe"))) == element)
                {
                    return new Point(x, y);
                }
            }
        }
        // If no grid point maps to the element, the test fails here.
        throw new Exception("no point over " + element);
    }

    /// <summary>The colour an image element paints in its middle when selected.</summary>
    static Color Painted(NavigatorItemElement element)
    {
        using (var bitmap = new Bitmap(16, 16))
        using (Graphics g = Graphics.FromImage(bitmap))
        {
            // The element is drawn into a 16×16 bitmap, so the centre pixel (8, 8) is inside its
            // image.
            element.Bounds = new Rectangle(0, 0, 16, 16);
            element.Draw(g, NavigatorItemState.Selected);
            return bitmap.GetPixel(8, 8);
        }
    }

    [Fact]
    public void NavigatorTreeShowsAxesAndCurvesAndRunsNodeSelectionCommandsAndAlerts()
    {
        using (var host = new TestHost())
        using (var tree = new NavigatorTree())
        {
            // The tree must sit on the host form for its nodes to be built and selected.
            host.Form.Controls.Add(tree);
            host.Connect("NavTreeX0", "NavTreeY0", "NavTreeX1", "NavTreeY1");
            // Root children come in this order: X axis, Y axis, then a curves node with one child
            // per curve. Each curve child has an X node and a Y node.
            TreeNode root = tree.AddRoot(host.Instrument.NavigatorInfo);
            Assert.IsType<XYPlotterNavigatorInfo>(NavigatorTree.InfoOf(root));
            Assert.IsType<XAxisNavigatorInfo>(NavigatorTree.InfoOf(root.Nodes[0]));
            Assert.IsType<YAxisNavigatorInfo>(NavigatorTree.InfoOf(root.Nodes[1]));
            TreeNode curves = root.Nodes[2];
            Assert.Equal(2, curves.Nodes.Count);
            Curve first = host.Plot.Curves.First();
            // Variable nodes carry the variable name in their text: the first curve's X node and
            // the second curve's Y node.
            Assert.Contains("NavTreeX0", curves.Nodes[0].Nodes[0].Text);
            Assert.Contains("NavTreeY1", curves.Nodes[1].Nodes[1].Text);
            first.Color = Color.FromArgb(10, 200, 30);
            // The curve's image element paints the curve colour at its centre when drawn as
            // selected.
            Assert.Equal(first.Color.ToArgb(), Painted(NavigatorTree.InfoOf(curves.Nodes[0]).Elements.OfType<CurveImageElement>().Single()).ToArgb());

            // Selecting a curve node in the tree makes that curve active and selects the
            // instrument.
            tree.SelectedNode = curves.Nodes[0];
            Assert.Same(first, host.Plot.Curves.ActiveCurve);
            Assert.True(host.Instrument.IsSelected());

            // Cut on the first curve's Y node, paste on the second curve's X node, then the first curve's delete command.
            void Command(TreeNode node, string text) => tree.GetContextMenu(node).Items.Cast<ToolStripItem>().Single(i => i.Text == text).PerformClick();
            // Cut disconnects the first curve's Y variable. Paste then puts that variable on the
            // second curve's X side.
            Command(curves.Nodes[0].Nodes[1], "Cut");
            Assert.False(first.YVariable.VariableManager.IsConnected);
            Command(curves.Nodes[1].Nodes[0], "Paste");
            // The second curve now has NavTreeY0 as X and keeps NavTreeY1 as Y.
            Assert.Equal(new[] { "NavTreeY0", "NavTreeY1" }, Names(host.Plot.Curves.Last()));
            // Deleting the first curve leaves one curve node, whose X node shows the pasted
            // variable.
            Command(curves.Nodes[0], "Delete");
            Curve last = host.Plot.Curves.Single();
            Assert.Single(curves.Nodes);
            Assert.Contains("NavTreeY0", curves.Nodes[0].Nodes[0].Text);

            // A disabled variable puts its node and the curve node in alert once the manager reports a change.
            Assert.False(NavigatorTree.InfoOf(curves.Nodes[0]).IsAlert);
            // Disabling alone does not raise an alert. The reconnection that follows makes the
            // manager report a change, and the alert then shows on the variable node and on the
            // curve node.
            last.XVariable.VariableManager.Enabled = false;
            last.XVariable.Connect(host.Variable("NavTreeX2"));
            Assert.True(NavigatorTree.InfoOf(curves.Nodes[0].Nodes[0]).IsAlert);
            Assert.True(NavigatorTree.InfoOf(curves.Nodes[0]).IsAlert);
            Assert.Contains("NavTreeX2", curves.Nodes[0].Nodes[0].Text);
        }
    }

    /// <summary>
    /// Reads a string by key from the instrument assembly's resources, so expected labels follow
    /// the resource file.
    /// </summary>
    static string Text(string key) => new System.Resources.ResourceManager("torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", typeof(XYPlotterInstrument).Assembly).GetString(key);

    [Fact]
    public void PropertyGridShowsResourceTextsFollowsTheSelectedElementAndEditsThePlot()
    {
        using (var host = new TestHost())
        using (var grid = new PropertyPanel())
        {
            host.Form.Controls.Add(grid);
            host.Connect("NavGridX0", "NavGridY0", "NavGridX1", "NavGridY1");
            // Setting the instrument fills the grid with its properties.
            grid.Instrument = host.Instrument;
            // Label, description and category of the GridEnabled property all come from resource
            // texts.
            GridItem gridEnabled = grid.FindItem("GridEnabled");
            Assert.Equal(Text("XYPlotter_DisplayName_GridEnabled"), gridEnabled.Label);
            Assert.Equal(Text("XYPlotter_Description_GridEnabled"), gridEnabled.PropertyDescriptor.Description);
            Assert.Equal(Text("XYPlotterInstrumentCategory"), gridEnabled.Parent.Label);
            // Writing through the property descriptor reaches the plot's grid.
            gridEnabled.PropertyDescriptor.SetValue(host.Instrument, false);
            Assert.False(host.Plot.Grid.Enabled);

            // Deleting a curve selects the other one: the grid shows it as the selected element.
            host.Plot.Curves.Last().Delete();
            // The SelectedElement item follows the selection change caused by the deletion.
            GridItem selected = grid.FindItem("SelectedElement");
            Assert.Same(host.Plot.Curves.Single(), selected.Value);
            Assert.Equal(Text("XYPlotterInstrument_DisplayName_SelectedElement"), selected.Label);
            Assert.Equal(Text("XYPlotterInstrument_Selected_Curve_Category"), selected.Parent.Label);
            // The selected element's item is shown expanded.
            Assert.True(selected.Expanded);
            // The descriptor is applied to the item's value, which is the curve itself.
            grid.FindItem("SelectedElement", "Name").PropertyDescriptor.SetValue(selected.Value, "NavGridCurve");
            Assert.Equal("NavGridCurve", host.Plot.Curves.Single().Name);

            // The collection editors the grid opens: the curves editor adds and deletes curves, the axes editor lists the axes.
            GridItem curvesItem = grid.FindItem("Curves");
            Assert.IsType<CollectionEditor>(curvesItem.PropertyDescriptor.GetEditor(typeof(System.Drawing.Design.UITypeEditor)));
            // The descriptor wraps the live curves collection, so Add and Delete change the plot
            // directly.
            ConfigurationCollectionDescriptor curves = CollectionEditor.CreateDescriptor(curvesItem.PropertyDescriptor, (System.Collections.IEnumerable)curvesItem.Value);
            curves.Add(new ConfigurationCollectionAddElementInfo());
            // The added curve gets the default name "Curve 1" next to the renamed one.
            Assert.Equal(new[] { "NavGridCurve", "Curve 1" }, curves.Items.Select(d => d.Text));
            curves.Delete(curves.Items.First());
            // Deleting the first item removes the renamed curve and leaves the added one.
            Assert.Equal("Curve 1", host.Plot.Curves.Single().Name);
            GridItem axesItem = grid.FindItem("Axes");
            ConfigurationCollectionDescriptor axes = CollectionEditor.CreateDescriptor(axesItem.PropertyDescriptor, (System.Collections.IEnumerable)axesItem.Value);
            // The axes collection lists the X axis first, then the Y axis.
            Assert.Equal(new object[] { host.Plot.XAxis, host.Plot.YAxis }, axes.Items.Select(d => d.Instance));
        }
    }

    [Fact]
    public void PropertyGridShowsAndTakesTheEnumTexts()
    {
        using (var host = new TestHost())
        using (var grid = new PropertyPanel())
        {
            host.Form.Controls.Add(grid);
            grid.Instrument = host.Instrument;
            // With the Y axis selected, SelectedElement exposes its ScalingMode.
            host.Instrument.SetSelectedElement(host.Plot.YAxis);
            // Each entry holds a grid item, the display texts its enum should offer, in order, and
            // the index of the text to choose.
            foreach ((GridItem item, string[] texts, int pick) in new[]
            {
                (grid.FindItem("SelectedElement", "ScalingMode"), new[] { "Fixed", "Extended", "Auto" }, 0),
                (grid.FindItem("LayoutSettings", "CurveSymbolMode"), new[] { Text("Enum_CurveSymbolMode_IconsOnly"), Text("Enum_CurveSymbolMode_Legend") }, 1),
            })
            {
                TypeConverter converter = item.PropertyDescriptor.Converter;
                // The standard values, turned to strings, must give exactly these texts in this
                // order. Scaling modes use fixed texts, symbol modes use resource texts.
                Assert.Equal(texts, converter.GetStandardValues().Cast<object>().Select(converter.ConvertToString));
                Assert.Contains(converter.ConvertToString(item.Value), texts);
                // The chosen text is converted back to a value and set on the owning object, which
                // is the parent item's value.
                item.PropertyDescriptor.SetValue(item.Parent.Value, converter.ConvertFromString(texts[pick]));
            }
            // Index 0 chose Fixed for the axis, and index 1 chose Legend for the layout.
            Assert.Equal(torneTec.Common.Automation.Enums.ScalingModeConstants.vixyAxisScalingModeFixed, host.Plot.YAxis.ScalingMode);
            Assert.Equal(CurveSymbolMode.Legend, host.Instrument.LayoutSettings.CurveSymbolMode);
        }
    }

    [Fact]
    public void SearchFindsCurvesAndVariablesByEachCriterion()
    {
        using (var host = new TestHost())
        {
            // Runs a search over the instrument with one criterion type, an optional pattern and a
            // regex switch.
            List<INavigatorInfo> Find(Type criterion, string pattern = null, bool regex = false) => NavigatorSearch.Search(host.Instrument, criterion, pattern, regex);
            // With no curves, only the instrument's own node counts as unconnected.
            Assert.Equal(new[] { host.Instrument.NavigatorInfo }, Find(typeof(SearchCriterionUnconnected)));
            host.Connect("NavFindSpeed", "NavFindTorque", "NavFindRpm");
            Curve[] curves = host.Plot.Curves.ToArray();
            // The navigator node of a curve variable, used to compare search results.
            INavigatorInfo Node(CurveVariable v) => ((INavigatorInfoAccess)v).NavigatorInfo;

            // Three names make two curves, and the second curve's Y stays empty. The lowercase
            // pattern matches all three variable nodes, in tree order.
            Assert.Equal(new[] { Node(curves[0].XVariable), Node(curves[0].YVariable), Node(curves[1].XVariable) }, Find(typeof(SearchCriterionFullText), "navfind"));
            // As a regex, the pattern matches only the second curve, named "Curve 1".
            Assert.Equal(new[] { ((INavigatorInfoAccess)curves[1]).NavigatorInfo }, Find(typeof(SearchCriterionFullText), "^curve 1$", true));
            Assert.Equal(new[] { Node(curves[0].YVariable) }, Find(typeof(SearchCriterionVariableName), "Torque"));
            // The empty Y side of the second curve is the only unconnected node.
            Assert.Equal(new[] { Node(curves[1].YVariable) }, Find(typeof(SearchCriterionUnconnected)));
            Assert.Empty(Find(typeof(SearchCriterionInvalidConnection)));
            curves[0].XVariable.VariableManager.Enabled = false;
            // A disabled variable manager counts as an invalid connection.
            Assert.Equal(new[] { Node(curves[0].XVariable) }, Find(typeof(SearchCriterionInvalidConnection)));
            // A mapping to a name with no variable behind it, connected into the second curve's
            // empty Y side.
            host.AccessManager.AddMapping("NavFindMapped", "NavFindNoSuchTarget");
            host.Connect("NavFindMapped");
            // The mapped variable is found as an unresolved mapping.
            Assert.Equal(new[] { Node(curves[1].YVariable) }, Find(typeof(SearchCriterionUnresolvedMapping)));
            Assert.Empty(Find(typeof(SearchCriterionVariableName), "NavFindNoSuchVariable"));
            Assert.Empty(Find(typeof(SearchCriterionFullText), "NavFindNoSuchVariable"));
        }
    }

    [Fact]
    public void DroppedVariablesMakeCurvesConnectAxesReplaceNodeVariablesAndRightDropAsks()
    {
        using (var host = new TestHost())
        using (var tree = new NavigatorTree())
        {
            host.Form.Controls.Add(tree);
            host.Instrument.Select();
            // A point over the plot area, found by probing drop targets.
            Point plot = PointOver(host, host.Plot);
            // Key state 1 is a left-button drop. The first variable starts a curve on its X side.
            Drop(host, plot, 1, host.Variable("NavDropX"));
            Curve curve = host.Plot.Curves.Single();
            Assert.Equal(new[] { "NavDropX", "" }, Names(curve));
            // The next drop fills the same curve's Y side instead of starting a new curve.
            Drop(host, plot, 1, host.Variable("NavDropY"));
            Assert.Equal(new[] { "NavDropX", "NavDropY" }, Names(host.Plot.Curves.Single()));

            // The axis connects its side; the variable node replaces its variable.
            Drop(host, plot, 1, host.Variable("NavDropX2"));
            // The new curve got NavDropX2 as X from the plot drop, and the drop on the Y axis
            // fills its Y side.
            Drop(host, PointOver(host, host.Plot.YAxis), 1, host.Variable("NavDropY2"));
            Assert.Equal(new[] { "NavDropX2", "NavDropY2" }, Names(host.Plot.Curves.Last()));
            tree.AddRoot(host.Instrument.NavigatorInfo);
            // Dragged from the last curve's X node onto the first curve's Y node.
            DataObject dragged = tree.CreateDragData(tree.FindNode(((INavigatorInfoAccess)host.Plot.Curves.Last().XVariable).NavigatorInfo));
            // The first curve's Y node receives the drag data of the last curve's X node.
            INavigatorInfo node = ((INavigatorInfoAccess)curve.YVariable).NavigatorInfo;
            // The point does not matter here, because the node is called directly.
            DragEventArgs e = DragArgs(tree, Point.Empty, 1, dragged);
            node.OnDragEnter(e);
            node.OnDragDrop(e);
            // The first curve's Y is replaced by NavDropX2 and its X stays.
            Assert.Equal(new[] { "NavDropX", "NavDropX2" }, Names(curve));

            // A right-button drop connects only when the menu item is clicked.
            Drop(host, plot, 2, host.Variable("NavDropX4"));
            // Key state 2 is a right-button drop. It only opens a menu, so the curve count is
            // still 2.
            Assert.Equal(2, host.Plot.Curves.Count());
            // Clicking the first menu item connects the variable into a new curve's X side, and
            // the menu is then closed.
            host.Instrument.ConnectionObjectInternal.DropMenu.Items[0].PerformClick();
            host.Instrument.ConnectionObjectInternal.DropMenu.Close();
            Assert.Equal(new[] { "NavDropX4", "" }, Names(host.Plot.Curves.Last()));

            // A two-dimensional device array is refused.
            host.Variable("NavDropArray");
            // The array uses a name known to the host but has dimensions 2×3. The drop is refused,
            // so neither the count nor the last curve changes.
            Drop(host, plot, 1, new OtherVariable("NavDropArray", 2, 3));
            Assert.Equal(3, host.Plot.Curves.Count());
            Assert.Equal(new[] { "NavDropX4", "" }, Names(host.Plot.Curves.Last()));
        }
    }

    [Fact]
    public void ExportedConnectionsImportIntoAnotherInstrument()
    {
        using (var source = new TestHost())
        using (var target = new TestHost())
        {
            source.Connect("NavIoX0", "NavIoY0", "NavIoX1", "NavIoY1");
            // Exports the source's connections, one entry for each connected variable.
            List<ConnectionInfo> exported = source.Instrument.ConnectionObjectInternal.ExportConnections(false);
            ConnectionObject importer = target.Instrument.ConnectionObjectInternal;
            // A dynamic import rebuilds the target's curves from the pairs, so both instruments
            // end up with the same names.
            importer.ImportConnections(exported, ConnectionImportType.Dynamic, false);
            Assert.Equal(source.Plot.Curves.Select(Names), target.Plot.Curves.Select(Names));

            // Fewer variables than curves: the surplus curve goes.
            importer.ImportConnections(exported.Take(2).ToList(), ConnectionImportType.Dynamic, false);
            Assert.Equal(new[] { new[] { "NavIoX0", "NavIoY0" } }, target.Plot.Curves.Select(Names));

            // A Y variable the curve rejects leaves its X alone and the next pair on the next curve.
            List<ConnectionInfo> withRejected = exported.ToList();
            // The second entry keeps its key but carries a variable the access manager does not
            // know.
            withRejected[1] = new ConnectionInfo(new OtherVariable("NavIoUnknown"), exported[1].Key);
            importer.ImportConnections(withRejected, ConnectionImportType.Dynamic, true);
            // The first curve keeps X0 with an empty Y. The X1/Y1 pair goes to a second curve.
            Assert.Equal(new[] { new[] { "NavIoX0", "" }, new[] { "NavIoX1", "NavIoY1" } }, target.Plot.Curves.Select(Names));
        }
    }
}
