// Stand-in for the host's chart library: enums, small value types, interfaces and delegates. Written from what the XY plotter calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Instruments.XChart
{
    public enum AxisScalingMode { Fixed, Extended, Floating, Percentage }

    public enum LabelFormat { Normal, Exponent, Engineering, WithUnit }

    /// <summary>Mouse event kinds. Names from two vocabularies share a value when they mean the same event.</summary>
    public enum MouseClickType
    {
        ButtonDown = 0,
        Down = ButtonDown,
        ButtonUp = 1,
        Up = ButtonUp,
        Click = 2,
        DoubleClick = 3,
        DownDouble = DoubleClick,
        LeftDoubleClick = DoubleClick,
        MiddleDoubleClick = DoubleClick,
        UpDouble = 4
    }

    public enum SignalLineStyle { None, NoLine = None, Straight }

    public enum SignalPointStyle
    {
        None, Dotted, TriangleUp, Triangle = TriangleUp, TriangleDown, Diamond, Cross, DiagCross, Star, Circle, Square,
        OpenDiamond, OpenTriangleUp, OpenTriangleDown
    }

    public enum SignalUpdateMode { Reset, PointAdd }

    public enum AlignmentType
    {
        LeftToInstrument, TopToInstrument, RightToInstrument, BottomToInstrument,
        BottomToIContainerElement, RightToIContainerElement, Width, Height,
        FromLeft, FromRight, FromBottom, FromParent, FromToTopOf, Fixed,
        ToRight, ToTop, FixedHeight, FixedWidth
    }

    public enum HitResult { None, HitSoft, HitHard }

    public enum CellSizeSettings { Absolute, Adapting }

    public enum AlignmentConstants { Near, Center, Far }

    public enum AlignmentHorizontal { Left, Center, Right }

    public enum ColorProfileElementType { Default, Text, TimeCursor }

    public enum ColorProfileType { DataArea, Disabled }

    public enum DrawingModeConstants { GdiPlus, Gdi }

    public enum BufferIndexSearchConstants { Best, Nearest }

    public enum DataCursorInfoType { SignalWise, Stacked }

    public enum InitializeReason { Added }

    public enum AxisPositionElementSizeUnit { Pixel }

    public delegate void OnDataTransmissionDelegate();

    public delegate void MouseDownDelegate(Point point, MouseButtons mouseButton, MouseClickType clickType);

    public delegate void CaptureChangedDelegate(IUserInteraction capturedElement);

    public delegate Bitmap ResourceCallbackDelegate(ref string resourceIdentifier);

    public delegate void SizeChangedDelegate(ChartContainer sender, PositionChangedEventArgs e);

    public delegate void SignalDataChangedDelegate();

    public delegate void OnAxisElementPositionCheck(ref double xPos, ref double yPos, ref double xAxisValue, ref double yAxisValue, double xyaxisRatioFactor);

    public delegate void OnAxisElementChangedDelegate(double xAxisValue, double yAxisValue, int xPixel, int yPixel, PointD mouseAxisPoint, Point mousePoint);

    /// <summary>What hit testing hands back: the plug-in object behind a chart element.</summary>
    public interface IChartClient
    {
        string UniqueName { get; }

        ContextMenuStrip GetContextMenu(Point point);
    }

    public interface IUserInteraction
    {
        IChartClient ChartClient { get; }
    }

    /// <summary>A parent that chart elements register in.</summary>
    public interface IChartContainer
    {
        VisualElementCollection VisualElements { get; }

        void Lock();

        void Unlock();

        void LockParent();

        void UnlockParent();

        void Invalidate();
    }

    public interface IChartDataTransmission
    {
        event OnDataTransmissionDelegate OnChartDataTransmissionComplete;

        event OnDataTransmissionDelegate OnChartDataTransmissionStarted;
    }

    [Serializable]
    public struct PointD
    {
        public PointD(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    [Serializable]
    public struct SelectionOffsets
    {
        public SelectionOffsets(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }
    }

    public struct ConversionInfo
    {
        public ConversionInfo(double xFactor, double xOffset, double yFactor, double yOffset)
        {
            XConversionFactor = xFactor;
            XConversionOffset = xOffset;
            YConversionFactor = yFactor;
            YConversionOffset = yOffset;
        }

        public double XConversionFactor { get; }

        public double XConversionOffset { get; }

        public double YConversionFactor { get; }

        public double YConversionOffset { get; }
    }

    public struct BufferIndexSearchInfo
    {
        public BufferIndexSearchInfo(double time, BufferIndexSearchConstants searchMode)
        {
            Time = time;
            SearchMode = searchMode;
            BufferIndex = 0;
            InsideDataRange = true;
        }

        public double Time { get; set; }

        public BufferIndexSearchConstants SearchMode { get; set; }

        public long BufferIndex { get; set; }

        public bool InsideDataRange { get; set; }
    }

    public class PositionChangedEventArgs : EventArgs
    {
        public PositionChangedEventArgs(Rectangle oldPosition, Rectangle newPosition)
        {
            OldPosition = oldPosition;
            NewPosition = newPosition;
        }

        public Rectangle OldPosition { get; }

        public Rectangle NewPosition { get; }
    }

    /// <summary>Min, max and mean of the x and y values of a signal inside a range.</summary>
    public class DataCharacteristicsXY
    {
        public double XMin { get; set; }

        public double XMax { get; set; }

        public double XMean { get; set; }

        public double YMin { get; set; }

        public double YMax { get; set; }

        public double YMean { get; set; }

        public double SamplingRateMean { get; set; }

        public long NumberOfDataPoints { get; set; }
    }
}

// Only named by the aliases at the top of the plug-in's TimeCursor.cs. Namespaces, not types: a type
// XChart.XChart would be imported by `using ...XChart;` and capture the plug-in's `XChart.X` names.
namespace torneTec.Visualization.Instruments.XChart.Axis
{
    internal static class NamespaceMarker
    {
    }
}

namespace torneTec.Visualization.Instruments.XChart.XChart
{
    internal static class NamespaceMarker
    {
    }
}
