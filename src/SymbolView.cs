/*
 * Shows a grid of colored icons, one row per curve, inside a matrix container that
 * InitializeChartElements creates on a chart container. AddCurve, RemoveCurve and the ShowText
 * setter all use that container, so InitializeChartElements must run first. Each curve keeps its
 * icon and optional text element, so the text column can be built later by walking the plot's
 * curves and finding each curve's row through its icon. Switching ShowText also changes which
 * alignment rules place the container. The plot, the container and the text flag are saved when
 * the object is serialized.
 */
using torneTec.Visualization.Instruments.XChart;
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    [Serializable]
    public class SymbolView : IChartClient, ISerializable, IDisposable
    {
        /// <summary>
        /// Used as the absolute height of every row and the width of the icon column, so each icon
        /// cell is iconSize by iconSize.
        /// </summary>
        private int iconSize = 14;

        private bool visible = true;

        private bool showText;

        /// <summary>
        /// Null until InitializeChartElements or the serialization constructor sets it, and null
        /// again after Dispose.
        /// </summary>
        MatrixContainerElement matrixContainer;

        XYPlot xyplot;


        public SymbolView(XYPlot xyplot)
        {
            this.xyplot = xyplot;
        }

        /// <summary>
        /// Reads the keys that GetObjectData writes; visible and iconSize are not stored and come
        /// back as their field initializer values.
        /// </summary>
        protected SymbolView(SerializationInfo info, StreamingContext context)
        {
            xyplot = info.GetValue<XYPlot>("XYPlot");
            matrixContainer = info.GetValue<MatrixContainerElement>("MatrixContainer");
            showText = info.GetBoolean("ShowText");
        }

        public bool ShowText
        {
            get
            {
                return showText;
            }

            set
            {
                // Acting only on a real change keeps repeated assignments from redoing the column
                // and layout work.
                if (showText != value)
                {
                    showText = value;
                    if (showText)
                    {
                        // Needs the container from InitializeChartElements; changing the column
                        // and the alignment together inside one parent lock applies both as a
                        // single change.
                        matrixContainer.LockParent();
                        AddTextColumn();
                        SetIconTextStandardAlignment();
                        matrixContainer.UnlockParent();
                    }
                    else
                    {
                        matrixContainer.LockParent();
                        RemoveTextColumn();
                        SetIconStandardAlignment();
                        matrixContainer.UnlockParent();
                    }
                }
            }
        }

        public string UniqueName
        {
            get { return "SymbolView"; }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                if (value != visible)
                {
                    visible = value;
                    // The flag is kept even before the container exists.
                    if (matrixContainer != null)
                        matrixContainer.Visible = value;
                }
            }
        }

        /// <summary>
        /// Appends one row at the end: with RowCount 3, the new row gets index 3 and the count
        /// becomes 4. The icon goes in column 0, and the name goes in column 1 only while ShowText
        /// is on. The curve keeps both elements so that RemoveCurve and AddTextColumn can find its
        /// row again.
        /// </summary>
        public void AddCurve(Curve curve, Color color)
        {
            this.matrixContainer.LockParent();

            int rowIndex = this.matrixContainer.RowCount;
            this.matrixContainer.RowCount = rowIndex + 1;
            matrixContainer.SetRowSize(rowIndex, CellSizeSettings.Absolute, this.iconSize);

            IconElement iconElement = this.InitializeIcon(this.matrixContainer);
            iconElement.BaseStyle.Image.ImageColor = color;
            this.matrixContainer.AddCell(iconElement, rowIndex, 0);
            curve.IconElement = iconElement;


            // Every new icon starts with a tooltip saying that neither axis is connected.
            iconElement.ToolTip.Text = "x: Not connected.\ny: Not connected.";

            if (this.showText)
            {
                TextElement textElement = this.InitializeTextElement(this.matrixContainer);
                textElement.Text = curve.Name;
                curve.TextElement = textElement;
                this.matrixContainer.AddCell(textElement, rowIndex, 1);
            }

            this.matrixContainer.UnlockParent();
        }

        /// <summary>
        /// A second call leaves the container alone because the field is already null.
        /// </summary>
        public void Dispose()
        {
            if (matrixContainer != null)
            {
                this.matrixContainer.Dispose();
                matrixContainer = null;
            }

            xyplot = null;
        }

        /// <summary>
        /// Builds a new menu on each call, with a "Symbol View" submenu that holds a "Show Text"
        /// item.
        /// </summary>
        public ContextMenuStrip GetContextMenu(Point point)
        {
            ContextMenuStrip iconViewContextMenu = new ContextMenuStrip();
            ToolStripMenuItem plotterMenuItem = new ToolStripMenuItem();

            plotterMenuItem.Text = "Symbol View";

            ToolStripMenuItem showTextItem = new ToolStripMenuItem("Show Text");
            showTextItem.Click += this.ContextMenuClick_ShowText;
            plotterMenuItem.DropDownItems.Add(showTextItem);

            iconViewContextMenu.Items.Add(plotterMenuItem);

            return iconViewContextMenu;
        }

        /// <summary>
        /// These key names must match the ones the serialization constructor reads.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("SymbolViewVersion", 1);
            info.AddValue("XYPlot", this.xyplot);
            info.AddValue("MatrixContainer", this.matrixContainer);
            info.AddValue("ShowText", this.showText);
        }

        public void InitializeChartElements(IChartContainer plotContainer)
        {
            // Two columns when text is shown: icons in column 0 and names in column 1.
            int columns = this.showText ? 2 : 1;

            this.matrixContainer = new MatrixContainerElement(plotContainer, new Rectangle(20, 20, 200, 500));
            this.matrixContainer.Moveable = true;
            this.matrixContainer.Resizeable = true;

            // Setup runs with child UI processing off, and it is turned back on once the grid is
            // configured.
            this.matrixContainer.ChildsUIProcessing = false;

            this.matrixContainer.ColumnCount = columns;
            // Rows start at zero and AddCurve adds them one at a time.
            matrixContainer.RowCount = 0;

            // Just add first column as icon column
            matrixContainer.SetColumnSize(0, CellSizeSettings.Absolute, this.iconSize, AlignmentConstants.Center);

            matrixContainer.Margin = 2;

            this.matrixContainer.ChildsUIProcessing = true;

            this.matrixContainer.BaseStyle.BorderDrawingEnabled = false;
            // Once the grid is configured, the container is no longer resizable or movable, and
            // the alignment rules below give its position.
            this.matrixContainer.Resizeable = false;
            this.matrixContainer.Moveable = false;

            if (this.showText)
            {
                this.SetIconTextStandardAlignment();
            }
            else
            {
                this.SetIconStandardAlignment();
            }

            // OnEndCreating sets this link too, but only when the client is still unset. That can
            // happen for a container restored by the serialization constructor, which does not
            // call this method.
            this.matrixContainer.ChartClient = this;
        }

        public void OnEndCreating()
        {
            if (this.matrixContainer.ChartClient == null)
                this.matrixContainer.ChartClient = this;
        }

        public void RemoveCurve(Curve curve)
        {
            // The curve's row is found through its icon. A negative index means the icon is not in
            // the grid, and then nothing is removed. Removing the row also removes the curve's
            // text cell.
            int index = this.matrixContainer.GetRowIndex(curve.IconElement);
            if (index >= 0)
                this.matrixContainer.RemoveRowAt(index);
        }

        /// <summary>
        /// Runs only while there is exactly one column, so calling it twice does not add a second
        /// text column. It gives each plot curve a new text element holding its name and places it
        /// in the same row as that curve's icon.
        /// </summary>
        private void AddTextColumn()
        {
            matrixContainer.Lock();

            if (matrixContainer.ColumnCount == 1)
            {
                this.matrixContainer.ColumnCount++;
                this.matrixContainer.SetColumnSize(1, CellSizeSettings.Adapting, this.iconSize, AlignmentConstants.Center);

                foreach (var item in this.xyplot.Curves.Curves)
                {
                    int row = this.matrixContainer.GetRowIndex(item.IconElement);

                    TextElement textElement = this.InitializeTextElement(this.matrixContainer);
                    textElement.Text = item.Name;
                    item.TextElement = textElement;
                    this.matrixContainer.AddCell(textElement, row, 1);
                }
            }
            matrixContainer.Unlock();
        }

        private void ContextMenuClick_ShowText(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// UseImageColor makes the icon draw in the color that AddCurve later assigns.
        /// </summary>
        private IconElement InitializeIcon(IChartContainer iconTextListContainer)
        {
            IconElement iconElement = new IconElement(iconTextListContainer, new Rectangle(100, 100, 100, 100));
            iconElement.BaseStyle.Image.UseImageColor = true;
            iconElement.BaseStyle.HighlightColor = Color.FromArgb(180, Color.Tomato);
            iconElement.BaseStyle.BorderDrawingEnabled = true;
            iconElement.BaseStyle.BorderColor = Color.Gray;

            iconElement.BaseStyle.Image.ImageDrawingEnabled = true;

            iconElement.ToolTip.Duration = 5000;

            // Lower 
            PointF[] sensitiveRegionPoints = new PointF[4]
            {
                new PointF(0, 0),
                new PointF(1, 0),
                new PointF(0, 1),
                new PointF(0, 0)
            };

            IconRegion yAxisRegion = new IconRegion { RelativeSensitiveRegionPoints = sensitiveRegionPoints, UniqueName = "YAxisRegion" };
            iconElement.IconRegions.Add(yAxisRegion);

            // Upper
            PointF[] sensitiveRegionPointsUpper = new PointF[4]
            {
                new PointF(1, 0),
                new PointF(1, 1),
                new PointF(0, 1),
                new PointF(1, 0)
            };

            IconRegion xAxisRegion = new IconRegion { RelativeSensitiveRegionPoints = sensitiveRegionPointsUpper, UniqueName = "XAxisRegion" };
            iconElement.IconRegions.Add(xAxisRegion);

            return iconElement;
        }

        private TextElement InitializeTextElement(IChartContainer iconTextListContainer)
        {
            // Text elements are left-aligned and size themselves to fit the curve name.
            TextElement textElement = new TextElement(iconTextListContainer);
            textElement.TextColor = Color.White;
            textElement.Font = new Font("Arial", 8);
            textElement.UserInputVisible = true;
            textElement.AutoSizeEnabled = true;
            textElement.TextAlignmentHorizontal = AlignmentHorizontal.Left;
            textElement.Margin = 0;
            textElement.ColorProfileElementType = ColorProfileElementType.Text;
            textElement.UseProfileColor = true;

            return textElement;
        }

        /// <summary>
        /// Runs only while there are two columns. It removes column 1 and disposes the text element
        /// of every curve in the plot.
        /// </summary>
        private void RemoveTextColumn()
        {
            this.matrixContainer.Lock();
            if (this.matrixContainer.ColumnCount == 2)
            {
                this.matrixContainer.RemoveColumnAt(1);

                foreach (var item in this.xyplot.Curves.Curves)
                {
                    item.TextElement.Dispose();
                }
            }

            this.matrixContainer.Unlock();
        }

        /// <summary>
        /// Icon-only layout: 6 from the left, with the bottom tied to the top of the plot's Y axis.
        /// Top and Right are cleared so that anchors left over from the text layout do not compete
        /// with Left and Bottom.
        /// </summary>
        private void SetIconStandardAlignment()
        {
            xyplot.Instrument.ChartContainer.Lock();

            this.matrixContainer.Margin = 2;
            this.matrixContainer.OwnPositionHandling = false;
            this.matrixContainer.Alignment.Left = new AlignmentDataElement(AlignmentType.FromLeft, 6);
            this.matrixContainer.Alignment.Width = new AlignmentDataElement(AlignmentType.FromParent);
            this.matrixContainer.Alignment.Bottom = new AlignmentDataElement(AlignmentType.FromToTopOf, xyplot.YAxis.ChartAxis);
            this.matrixContainer.Alignment.Height = new AlignmentDataElement(AlignmentType.Fixed);
            this.matrixContainer.Alignment.Top = null;
            this.matrixContainer.Alignment.Right = null;
            this.matrixContainer.BaseStyle.BackColor = Color.Transparent;

            xyplot.Instrument.ChartContainer.Unlock();
        }

        /// <summary>
        /// Text layout anchors the container by Right and Top and clears Bottom and Left. The
        /// background is not set here, so it keeps whatever color it had before.
        /// </summary>
        private void SetIconTextStandardAlignment()
        {
            this.xyplot.Instrument.ChartContainer.Lock();
            this.matrixContainer.Margin = 2;
            this.matrixContainer.OwnPositionHandling = false;
            this.matrixContainer.Alignment.Right = new AlignmentDataElement(AlignmentType.FromRight, -5);
            this.matrixContainer.Alignment.Width = new AlignmentDataElement(AlignmentType.FromParent);
            this.matrixContainer.Alignment.Top = new AlignmentDataElement(AlignmentType.FromBottom, 5);
            this.matrixContainer.Alignment.Height = new AlignmentDataElement(AlignmentType.Fixed);
            this.matrixContainer.Alignment.Bottom = null;
            this.matrixContainer.Alignment.Left = null;

            this.xyplot.Instrument.ChartContainer.Unlock();
        }
    }
}
