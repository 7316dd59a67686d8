// Stand-in for the host's chart library: container elements (plot area, matrix, info table) and the data cursor. Written from what the XY plotter calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>An element that holds other elements.</summary>
    [Serializable]
    public abstract class ContainerElement : BaseElement, IChartContainer
    {
        protected ContainerElement(IChartContainer parent, Rectangle position)
            : base(parent, position)
        {
        }

        public VisualElementCollection VisualElements { get; } = new VisualElementCollection();

        /// <summary>Called when a child leaves this container (it was disposed).</summary>
        protected internal virtual void OnChildRemoved(BaseElement child)
        {
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            foreach (BaseElement child in VisualElements.Cast<BaseElement>().Concat(VisualElements.Signals).ToList())
            {
                child.Dispose();
            }

            base.Dispose();
        }
    }

    /// <summary>
    /// The plot area: holds axes, grid, signals and cursors, and offers zoom and move modes.
    /// </summary>
    [Serializable]
    public class ContainerElementPostProcessing : ContainerElement
    {
        private ChartDataCursor dataCursor;
        private bool zoomModeEnabled;
        private bool moveModeEnabled;

        public ContainerElementPostProcessing(IChartContainer parent, Rectangle position)
            : base(parent, position)
        {
        }

        /// <summary>Zoom by dragging a rectangle; exclusive with MoveModeEnabled.</summary>
        public bool ZoomModeEnabled
        {
            get => zoomModeEnabled;
            set
            {
                zoomModeEnabled = value;
                if (value)
                {
                    moveModeEnabled = false;
                }
            }
        }

        /// <summary>Pan by dragging; exclusive with ZoomModeEnabled.</summary>
        public bool MoveModeEnabled
        {
            get => moveModeEnabled;
            set
            {
                moveModeEnabled = value;
                if (value)
                {
                    zoomModeEnabled = false;
                }
            }
        }

        public ChartAxis ActiveXAxis { get; set; }

        public ChartAxis ActiveYAxis { get; set; }

        public ChartDataCursor DataCursor => dataCursor ?? (dataCursor = new ChartDataCursor(this));

        /// <summary>Sets the ranges of the active axes and turns their auto-scaling off.</summary>
        public void Zoom(double xMin, double xMax, double yMin, double yMax)
        {
            Lock();
            if (ActiveXAxis != null)
            {
                ActiveXAxis.AutoScalingModeEnabled = false;
                ActiveXAxis.SetRange(xMin, xMax);
            }

            if (ActiveYAxis != null)
            {
                ActiveYAxis.AutoScalingModeEnabled = false;
                ActiveYAxis.SetRange(yMin, yMax);
            }

            Unlock();
        }

        /// <summary>The enabled signal nearest to the pixel point, and its distance in pixels; null when there is none.</summary>
        public ChartSignal FindNearestSignal(int x, int y, out double distance)
        {
            distance = double.MaxValue;
            ChartSignal nearest = null;
            foreach (ChartSignal signal in VisualElements.Signals)
            {
                if (signal.Enabled && signal.Visible)
                {
                    double d = signal.GetPixelDistance(x, y);
                    if (d < distance)
                    {
                        distance = d;
                        nearest = signal;
                    }
                }
            }

            return nearest;
        }
    }

    /// <summary>A grid of cells; each cell holds one element.</summary>
    [Serializable]
    public class MatrixContainerElement : ContainerElement
    {
        [Serializable]
        private class Cell
        {
            public BaseElement Element;
            public int Row;
            public int Column;
        }

        [Serializable]
        public struct CellSize
        {
            public CellSizeSettings Setting;
            public int Size;
            public AlignmentConstants Alignment;
        }

        private readonly List<Cell> cells = new List<Cell>();
        private readonly List<CellSize> rowSizes = new List<CellSize>();
        private readonly List<CellSize> columnSizes = new List<CellSize>();

        public MatrixContainerElement(IChartContainer parent, Rectangle position)
            : base(parent, position)
        {
        }

        public bool ChildsUIProcessing { get; set; }

        public int Margin { get; set; }

        public int RowCount
        {
            get => rowSizes.Count;
            set => Resize(rowSizes, value);
        }

        public int ColumnCount
        {
            get => columnSizes.Count;
            set => Resize(columnSizes, value);
        }

        public IReadOnlyList<CellSize> RowSizes => rowSizes;

        public IReadOnlyList<CellSize> ColumnSizes => columnSizes;

        public void SetColumnSize(int column, CellSizeSettings setting, int size, AlignmentConstants alignment)
        {
            columnSizes[column] = new CellSize { Setting = setting, Size = size, Alignment = alignment };
            Invalidate();
        }

        public void SetRowSize(int row, CellSizeSettings setting, int size)
        {
            rowSizes[row] = new CellSize { Setting = setting, Size = size, Alignment = AlignmentConstants.Center };
            Invalidate();
        }

        public void AddCell(BaseElement element, int row, int column)
        {
            cells.RemoveAll(c => c.Element == element || (c.Row == row && c.Column == column));
            cells.Add(new Cell { Element = element, Row = row, Column = column });
            Invalidate();
        }

        /// <summary>The element in a cell, or null.</summary>
        public BaseElement GetCell(int row, int column)
        {
            return cells.FirstOrDefault(c => c.Row == row && c.Column == column)?.Element;
        }

        /// <summary>The row of the element, or -1 when it is not in the matrix.</summary>
        public int GetRowIndex(BaseElement element)
        {
            return element == null ? -1 : cells.FirstOrDefault(c => c.Element == element)?.Row ?? -1;
        }

        /// <summary>Removes a row (its elements leave the matrix; the caller disposes them); later rows move up.</summary>
        public void RemoveRowAt(int row)
        {
            cells.RemoveAll(c => c.Row == row);
            cells.ForEach(c => c.Row = c.Row > row ? c.Row - 1 : c.Row);
            rowSizes.RemoveAt(row);
            Invalidate();
        }

        /// <summary>Removes a column (its elements leave the matrix; the caller disposes them); later columns move left.</summary>
        public void RemoveColumnAt(int column)
        {
            cells.RemoveAll(c => c.Column == column);
            cells.ForEach(c => c.Column = c.Column > column ? c.Column - 1 : c.Column);
            columnSizes.RemoveAt(column);
            Invalidate();
        }

        protected internal override void OnChildRemoved(BaseElement child)
        {
            cells.RemoveAll(c => c.Element == child);
        }

        private void Resize(List<CellSize> sizes, int count)
        {
            while (sizes.Count > count)
            {
                sizes.RemoveAt(sizes.Count - 1);
            }

            while (sizes.Count < count)
            {
                sizes.Add(new CellSize { Setting = CellSizeSettings.Adapting, Alignment = AlignmentConstants.Center });
            }

            Invalidate();
        }
    }

    /// <summary>The text elements of one info table row.</summary>
    public class InfoTableElements
    {
        public IconElement Icon { get; internal set; }

        public TextElement Label { get; internal set; }

        public TextElement Value { get; internal set; }

        public TextElement Unit { get; internal set; }

        public string Name { get; internal set; }
    }

    /// <summary>A table of labelled values drawn in a matrix container.</summary>
    public class InfoTable : IDisposable
    {
        private readonly List<InfoTableElements> rows = new List<InfoTableElements>();

        public InfoTable(IChartContainer parent, Rectangle position)
        {
            EmbeddedContainer = new MatrixContainerElement(parent, position) { ColumnCount = 4 };
        }

        public MatrixContainerElement EmbeddedContainer { get; }

        public IReadOnlyList<InfoTableElements> Rows => rows;

        /// <summary>Adds a row: icon, label, value and unit.</summary>
        public InfoTableElements AddRow(string name, Bitmap icon, string label, string initialValue, string unit)
        {
            MatrixContainerElement matrix = EmbeddedContainer;
            int row = matrix.RowCount;
            matrix.RowCount = row + 1;
            var elements = new InfoTableElements { Name = name };
            if (icon != null)
            {
                elements.Icon = new IconElement(matrix, Rectangle.Empty);
                matrix.AddCell(elements.Icon, row, 0);
            }

            elements.Label = new TextElement(matrix) { Text = label };
            elements.Value = new TextElement(matrix) { Text = initialValue };
            elements.Unit = new TextElement(matrix) { Text = unit ?? string.Empty };
            matrix.AddCell(elements.Label, row, 1);
            matrix.AddCell(elements.Value, row, 2);
            matrix.AddCell(elements.Unit, row, 3);
            rows.Add(elements);
            return elements;
        }

        public void Dispose()
        {
            EmbeddedContainer.Dispose();
            rows.Clear();
        }
    }

    /// <summary>The chart's data cursor; here it keeps its settings.</summary>
    [Serializable]
    public class ChartDataCursor : BaseElement
    {
        public ChartDataCursor(IChartContainer parent)
            : base(parent, Rectangle.Empty)
        {
        }

        public bool Enabled { get; set; }

        public bool DeltaMode { get; set; }

        public bool InfoElementCaptionEnabled { get; set; }

        public bool LimitToAxisRange { get; set; }

        public bool StickOnCurve { get; set; }

        public DataCursorInfoType DataCursorInfoType { get; set; }
    }
}
