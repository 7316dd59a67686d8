// Stand-in for the host's common automation library: the STA invoker, the automation flag, OLE colour
// conversion and the automation enums. Written from what the XY plotter calls.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using torneTec.Common.PropertyGrid;

namespace torneTec.Common.Automation
{
    // Runs automation calls on the window thread: the thread whose first control installed the
    // WinForms synchronization context. Off that thread InvokeRequired is true and Call marshals.
    public class STAInvoker
    {
        public delegate T STACallWrapper<T>();
        public delegate TR STACallWrapper<TR, TA>(TA arg);
        public delegate void STACallWrapperVoid();
        public delegate void STACallWrapperVoid<T>(T arg);
        public delegate void STACallWrapperVoid<T1, T2, T3, T4>(T1 arg1, T2 arg2, T3 arg3, T4 arg4);

        // The window thread of the object that owns this invoker: the first thread with a WinForms
        // context that creates or uses it.
        private SynchronizationContext windowContext;
        private Thread windowThread;

        public STAInvoker()
        {
            Capture();
        }

        private void Capture()
        {
            if (windowContext == null && SynchronizationContext.Current is WindowsFormsSynchronizationContext context)
            {
                windowThread = Thread.CurrentThread;
                windowContext = context;
            }
        }

        public bool InvokeRequired
        {
            get
            {
                Capture();
                return windowContext != null && Thread.CurrentThread != windowThread;
            }
        }

        public object Call(Delegate method, params object[] args)
        {
            if (!InvokeRequired)
            {
                return Invoke(method, args);
            }
            object result = null;
            ExceptionDispatchInfo error = null;
            windowContext.Send(_ =>
            {
                try
                {
                    result = Invoke(method, args);
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            }, null);
            error?.Throw();
            return result;
        }

        private static object Invoke(Delegate method, object[] args)
        {
            try
            {
                return method.DynamicInvoke(args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        public T Call<T>(STACallWrapper<T> method) => (T)Call((Delegate)method);

        public TR Call<TR, TA>(STACallWrapper<TR, TA> method, TA arg) => (TR)Call((Delegate)method, arg);

        public void Call(STACallWrapperVoid method) => Call((Delegate)method);

        public void Call<T>(STACallWrapperVoid<T> method, T arg) => Call((Delegate)method, arg);

        public void Call<T1, T2, T3, T4>(STACallWrapperVoid<T1, T2, T3, T4> method, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
            => Call((Delegate)method, arg1, arg2, arg3, arg4);
    }

    // Marks an automation call for the lifetime of the scope; nothing in the stand-in host asks for the mark.
    public sealed class AutomationFlag : IDisposable
    {
        public AutomationFlag(bool flag)
        {
        }

        public void Dispose()
        {
        }
    }

    // OLE colours are 0x00BBGGRR.
    public static class ConversionHelper
    {
        public static int ConvertColorToOBGR(this Color color) => color.R | (color.G << 8) | (color.B << 16);

        public static Color ConvertOBGRToColor(this int color) => Color.FromArgb(color & 0xFF, (color >> 8) & 0xFF, (color >> 16) & 0xFF);
    }

    public interface IRectangle
    {
    }
}

namespace torneTec.Common.Automation.Enums
{
    public enum SelectionBorderStyle
    {
        Standard,
        None
    }

    // The host keeps no resource table for these names: each key is its own display text.
    public enum TicFormatConstants
    {
        TicFormatNone,
        [LocalizableEnumDescription("Normal", null, null)]
        vixyTicFormatNormal,
        [LocalizableEnumDescription("Exponent", null, null)]
        vixyTicFormatExponent,
        [LocalizableEnumDescription("Engineering", null, null)]
        vixyTicFormatEngineering
    }

    // As TicFormatConstants: each key is its own display text.
    public enum ScalingModeConstants
    {
        [LocalizableEnumDescription("Fixed", null, null)]
        vixyAxisScalingModeFixed,
        [LocalizableEnumDescription("Extended", null, null)]
        vixyAxisScalingModeExtended,
        [LocalizableEnumDescription("Auto", null, null)]
        vixyAxisScalingModeAuto
    }

    public enum XYPlotterCurveSymbolPosition
    {
        Chart,
        Legend
    }

    public enum XYPlotterLineStyle
    {
        None,
        Straight
    }

    public enum PointStyleConstants
    {
        PointNone,
        PointDotted,
        PointTriangleUp,
        PointDiamond,
        PointCross,
        PointStar,
        PointCircle,
        PointSquare,
        PointTriangleDown,
        PointDiagCross,
        PointOpenDiamond,
        PointOpenTriangleUp,
        PointOpenTriangleDown
    }

    public enum SourceConvertedModeConstants
    {
        slvNative,
        slvMath
    }

    public enum PictureStyleConstants
    {
        Stretch,
        Center,
        Tile
    }
}
