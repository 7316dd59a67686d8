/*
 * Abstract XY plotter axis that wraps a ChartAxis and exposes its range, scaling mode, tick label
 * format, label text and fonts through public property-grid properties, IXYPlotterAxisInternal
 * members and COM-facing IViXYPlotterAxis members. A COM call is moved onto the STA thread if
 * needed, runs inside an AutomationFlag scope, checks IsValid and then goes to the internal
 * member. The internal member filters the value and passes it to the public property, which writes
 * chartAxis, marks the instrument modified and raises PropertyChanged. chartAxis comes from the
 * ChartAxis setter or from deserialization, and OnEndCreating must run afterwards to build the
 * font wrappers and hook mouse events. The class also builds the axis context menu, passes
 * variable drags to the plotter's connection object, and serializes as version 2.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows.Forms;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.DragDrop;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.Instruments.XYPlotter.Properties;
using torneTec.Visualization.Layouter;
using torneTec.Visualization.Navigator;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter;

[Serializable]
public abstract class Axis : MarshalByRefObject, IViXYPlotterAxis, IDropTarget, IChartClient, IVariableDropTarget, ISerializable, IXYPlotterAxisInternal, IDisposable, INotifyPropertyChanged, INavigatorInfoAccess
{
	/// <summary>
	/// Font read from serialized data; used only by OnEndCreating as the starting annotation font,
	/// with the instrument's global text font used when it is null.
	/// </summary>
	private Font annotationFont;

	private TextFontWrapper annotationFontWrapper;

	/// <summary>
	/// Holds the real axis state; nearly every member dereferences it without a check, so it must
	/// be assigned before use. Dispose clears it.
	/// </summary>
	private ChartAxis chartAxis;

	/// <summary>
	/// Target picked in OnDragEnter that later drag events are passed to; null when the drag
	/// carries no variable clipboard format.
	/// </summary>
	private IDropTarget currentDropTarget;

	/// <summary>
	/// Font read from serialized data; used only by OnEndCreating as the starting label font, with
	/// the global text font used when it is null.
	/// </summary>
	private Font labelFont;

	private TextFontWrapper labelFontWrapper;

	/// <summary>
	/// Built by the subclass through CreateNavigatorInfo in both constructors; Dispose disposes it
	/// and clears it.
	/// </summary>
	private NavigatorInfoBase navigatorInfo;

	/// <summary>
	/// Used by each IViXYPlotterAxis member to re-issue its call on the STA thread when
	/// InvokeRequired is true.
	/// </summary>
	private STAInvoker m_STAInvoker = new STAInvoker();

	/// <summary>
	/// Label text as the user typed it, with macros not yet expanded. The chart shows ReplaceMacros
	/// of this text, and UpdateMacroText expands it again.
	/// </summary>
	private string propertyGridMacroText = "{%CONNECTION%}";

	INavigatorInfo INavigatorInfoAccess.NavigatorInfo => navigatorInfo;

	IFontWrapper IXYPlotterAxisInternal.AnnotationFont => annotationFontWrapper;

	/// <summary>
	/// The setter drops null. Otherwise it keeps the raw text and sets the expanded label, the same
	/// path the Text property uses.
	/// </summary>
	string IXYPlotterAxisInternal.Label
	{
		get
		{
			return Label;
		}
		set
		{
			if (value != null)
			{
				propertyGridMacroText = value;
				Label = value;
			}
		}
	}

	IFontWrapper IXYPlotterAxisInternal.LabelFont => labelFontWrapper;

	double IXYPlotterAxisInternal.Max
	{
		get
		{
			return Max;
		}
		set
		{
			Max = value;
		}
	}

	double IXYPlotterAxisInternal.Min
	{
		get
		{
			return Min;
		}
		set
		{
			Min = value;
		}
	}

	/// <summary>
	/// Undefined enum values, such as an arbitrary integer cast by an automation client, are
	/// ignored without an error.
	/// </summary>
	ScalingModeConstants IXYPlotterAxisInternal.ScalingMode
	{
		get
		{
			return ScalingMode;
		}
		set
		{
			if (Enum.IsDefined(typeof(ScalingModeConstants), value))
			{
				ScalingMode = value;
			}
		}
	}

	/// <summary>
	/// Undefined enum values are ignored here too, so a bad value leaves the current format
	/// unchanged.
	/// </summary>
	TicFormatConstants IXYPlotterAxisInternal.TicFormat
	{
		get
		{
			return TicFormat;
		}
		set
		{
			if (Enum.IsDefined(typeof(TicFormatConstants), value))
			{
				TicFormat = value;
			}
		}
	}

	/// <summary>
	/// Assigning a different instance makes this axis its ChartClient. Assigning the same instance
	/// again does nothing.
	/// </summary>
	[Browsable(false)]
	internal ChartAxis ChartAxis
	{
		get
		{
			return chartAxis;
		}
		set
		{
			if (chartAxis != value)
			{
				chartAxis = value;
				chartAxis.ChartClient = this;
			}
		}
	}

	/// <summary>
	/// False once XYPlot is null, for example after Dispose, which makes every COM member throw
	/// COMException.
	/// </summary>
	internal bool IsValid => XYPlot?.IsValid ?? false;

	/// <summary>
	/// Maps between the chart LabelFormat and the automation enum. The setter writes and notifies
	/// only on a real change, and it raises "TicFormat" but not "TicFormatStrings"; the menu
	/// handlers raise the latter themselves.
	/// </summary>
	[Browsable(false)]
	internal TicFormatConstants TicFormat
	{
		get
		{
			return ConvertToTicFormatConstants(chartAxis.AxisStyle.LabelFormat);
		}
		set
		{
			LabelFormat labelFormat = ConvertToChartLabelFormat(value);
			if (labelFormat != chartAxis.AxisStyle.LabelFormat)
			{
				chartAxis.AxisStyle.LabelFormat = labelFormat;
				SetModified();
				OnPropertyChanged("TicFormat");
			}
		}
	}

	[Browsable(false)]
	internal XYPlot XYPlot { get; private set; }

	/// <summary>
	/// The getter returns the text after macro expansion. The setter passes the value through
	/// Limit(30000) and then compares the stored text, which is already expanded, with the
	/// unexpanded input. So a label containing macros is written again on each set, while plain
	/// text equal to the current label is a no-op. It raises "Text" because Text is the property
	/// the grid shows.
	/// </summary>
	protected string Label
	{
		get
		{
			return chartAxis.AxisStyle.AnnotationText;
		}
		set
		{
			if (value != null)
			{
				string text = value.Limit(30000);
				if (chartAxis.AxisStyle.AnnotationText != text)
				{
					chartAxis.AxisStyle.AnnotationText = ReplaceMacros(text);
					SetModified();
					OnPropertyChanged("Text");
				}
			}
		}
	}

	/// <summary>
	/// The wrapper holds the font. The setter also pushes the font into the chart style, while
	/// AnnotationFontWrapper_FontChanged covers changes that start inside the wrapper.
	/// </summary>
	[XYPlotterDisplayName("Axis_DisplayName_AnnotationFont")]
	[XYPlotterDescription("Axis_Description_AnnotationFont")]
	[UseCustomSettings("UseCustomFont")]
	[SortOrder(30)]
	[HelpID(503451655)]
	public Font AnnotationFont
	{
		get
		{
			return annotationFontWrapper.Font;
		}
		set
		{
			if (annotationFontWrapper.Font != value)
			{
				annotationFontWrapper.Font = value;
				chartAxis.AxisStyle.AnnotationFont = value;
				SetModified();
				OnPropertyChanged("AnnotationFont");
			}
		}
	}

	/// <summary>
	/// Pattern shared by all COM members. Off the STA thread, the lambda calls this same member
	/// through STAInvoker, so the second run takes the direct branch. On that branch it sets the
	/// automation flag, rejects invalid objects and delegates to the internal member.
	/// </summary>
	IFontWrapper IViXYPlotterAxis.AnnotationFont
	{
		get
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapper<IFontWrapper> method = () => ((IViXYPlotterAxis)this).AnnotationFont;
				return m_STAInvoker.Call(method);
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				return ((IXYPlotterAxisInternal)this).AnnotationFont;
			}
		}
	}

	/// <summary>
	/// A null value set from COM reaches the internal setter, which drops it.
	/// </summary>
	string IViXYPlotterAxis.Label
	{
		get
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapper<string> method = () => ((IViXYPlotterAxis)this).Label;
				return m_STAInvoker.Call(method);
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				return ((IXYPlotterAxisInternal)this).Label;
			}
		}
		set
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapperVoid<string> method = label => ((IViXYPlotterAxis)this).Label = label;
				m_STAInvoker.Call(method, value);
				return;
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				((IXYPlotterAxisInternal)this).Label = value;
			}
		}
	}

	/// <summary>
	/// Mirrors AnnotationFont for the tick labels, with LabelFontWrapper_FontChanged handling
	/// changes made inside the wrapper.
	/// </summary>
	[XYPlotterDisplayName("Axis_DisplayName_LabelFont")]
	[XYPlotterDescription("Axis_Description_LabelFont")]
	[UseCustomSettings("UseCustomFont")]
	[SortOrder(40)]
	[HelpID(503460869)]
	public Font LabelFont
	{
		get
		{
			return labelFontWrapper.Font;
		}
		set
		{
			if (labelFontWrapper.Font != value)
			{
				labelFontWrapper.Font = value;
				chartAxis.AxisStyle.LabelFont = value;
				SetModified();
				OnPropertyChanged("LabelFont");
			}
		}
	}

	IFontWrapper IViXYPlotterAxis.LabelFont
	{
		get
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapper<IFontWrapper> method = () => ((IViXYPlotterAxis)this).LabelFont;
				return m_STAInvoker.Call(method);
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				return ((IXYPlotterAxisInternal)this).LabelFont;
			}
		}
	}

	/// <summary>
	/// In Fixed mode the getter returns the stored fixed bound, not the currently shown MaxValue.
	/// The setter compares against MaxValue, turns off auto scaling and, in Fixed mode only, also
	/// updates the fixed bound. Example: Fixed mode with max 10; setting 20 sets FixedMaxValue and
	/// MaxValue to 20, and the getter then returns 20. In other modes only MaxValue is written.
	/// </summary>
	[XYPlotterDisplayName("Axis_DisplayName_MaxValue")]
	[XYPlotterDescription("Axis_Description_MaxValue")]
	[SortOrder(80)]
	[PropertyIdentifier("AA461EC8-A0B5-49cf-9B38-EFD5C9E15F87")]
	[SpinButtonIncrement("8F2B1C53-A5D3-461a-8C73-748889319BCC", "AA461EC8-A0B5-49cf-9B38-EFD5C9E15F87", -1E+300, 1E+300)]
	[HelpID(503451650)]
	public double Max
	{
		get
		{
			if (chartAxis.DataRangeManager.ScalingMode != AxisScalingMode.Fixed)
			{
				return chartAxis.MaxValue;
			}
			return chartAxis.DataRangeManager.FixedMaxValue;
		}
		set
		{
			if (chartAxis.MaxValue != value)
			{
				chartAxis.AutoScalingModeEnabled = false;
				if (chartAxis.DataRangeManager.ScalingMode == AxisScalingMode.Fixed)
				{
					chartAxis.DataRangeManager.FixedMaxValue = value;
				}
				chartAxis.MaxValue = value;
				SetModified();
				OnPropertyChanged("Max");
			}
		}
	}

	double IViXYPlotterAxis.Max
	{
		get
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapper<double> method = () => ((IViXYPlotterAxis)this).Max;
				return m_STAInvoker.Call(method);
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				return ((IXYPlotterAxisInternal)this).Max;
			}
		}
		set
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapperVoid<double> method = max => ((IViXYPlotterAxis)this).Max = max;
				m_STAInvoker.Call(method, value);
				return;
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				((IXYPlotterAxisInternal)this).Max = value;
			}
		}
	}

	/// <summary>
	/// Same rules as Max, applied to the lower bound, FixedMinValue and MinValue.
	/// </summary>
	[XYPlotterDisplayName("Axis_DisplayName_MinValue")]
	[XYPlotterDescription("Axis_Description_MinValue")]
	[SortOrder(70)]
	[PropertyIdentifier("8F2B1C53-A5D3-461a-8C73-748889319BCC")]
	[SpinButtonIncrement("8F2B1C53-A5D3-461a-8C73-748889319BCC", "AA461EC8-A0B5-49cf-9B38-EFD5C9E15F87", -1E+300, 1E+300)]
	[HelpID(503451651)]
	public double Min
	{
		get
		{
			if (chartAxis.DataRangeManager.ScalingMode != AxisScalingMode.Fixed)
			{
				return chartAxis.MinValue;
			}
			return chartAxis.DataRangeManager.FixedMinValue;
		}
		set
		{
			if (chartAxis.MinValue != value)
			{
				chartAxis.AutoScalingModeEnabled = false;
				if (chartAxis.DataRangeManager.ScalingMode == AxisScalingMode.Fixed)
				{
					chartAxis.DataRangeManager.FixedMinValue = value;
				}
				chartAxis.MinValue = value;
				SetModified();
				OnPropertyChanged("Min");
			}
		}
	}

	double IViXYPlotterAxis.Min
	{
		get
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapper<double> method = () => ((IViXYPlotterAxis)this).Min;
				return m_STAInvoker.Call(method);
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				return ((IXYPlotterAxisInternal)this).Min;
			}
		}
		set
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapperVoid<double> method = min => ((IViXYPlotterAxis)this).Min = min;
				m_STAInvoker.Call(method, value);
				return;
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				((IXYPlotterAxisInternal)this).Min = value;
			}
		}
	}

	/// <summary>
	/// Text comes from resources; subclasses can override it.
	/// </summary>
	[XYPlotterDisplayName("SelectedElement_DisplayName_Name")]
	[XYPlotterDescription("Axis_SelectedElement_Description_Name")]
	[SortOrder(100)]
	[HelpID(503451648)]
	public virtual string Name => Resources.Axis_Description_Name;

	/// <summary>
	/// Percentage mode reads as Auto, and Auto is written back as Floating. So reading the value
	/// and setting it again turns Percentage into Floating. The setter compares after conversion
	/// and acts only on a change.
	/// </summary>
	[XYPlotterDisplayName("Axis_DisplayName_ScalingMode")]
	[XYPlotterDescription("Axis_Description_ScalingMode")]
	[SortOrder(60)]
	[HelpID(503451652)]
	public ScalingModeConstants ScalingMode
	{
		get
		{
			return ConvertToScalingModeConstants(chartAxis.DataRangeManager.ScalingMode);
		}
		set
		{
			AxisScalingMode axisScalingMode = ConvertToChartAxisScalingMode(value);
			if (chartAxis.DataRangeManager.ScalingMode != axisScalingMode)
			{
				chartAxis.DataRangeManager.ScalingMode = axisScalingMode;
				SetModified();
				OnPropertyChanged("ScalingMode");
			}
		}
	}

	ScalingModeConstants IViXYPlotterAxis.ScalingMode
	{
		get
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapper<ScalingModeConstants> method = () => ((IViXYPlotterAxis)this).ScalingMode;
				return m_STAInvoker.Call(method);
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				return ((IXYPlotterAxisInternal)this).ScalingMode;
			}
		}
		set
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapperVoid<ScalingModeConstants> method = scalingMode => ((IViXYPlotterAxis)this).ScalingMode = scalingMode;
				m_STAInvoker.Call(method, value);
				return;
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				((IXYPlotterAxisInternal)this).ScalingMode = value;
			}
		}
	}

	TicFormatConstants IViXYPlotterAxis.TicFormat
	{
		get
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapper<TicFormatConstants> method = () => ((IViXYPlotterAxis)this).TicFormat;
				return m_STAInvoker.Call(method);
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				return ((IXYPlotterAxisInternal)this).TicFormat;
			}
		}
		set
		{
			if (m_STAInvoker.InvokeRequired)
			{
				STAInvoker.STACallWrapperVoid<TicFormatConstants> method = ticFormat => ((IViXYPlotterAxis)this).TicFormat = ticFormat;
				m_STAInvoker.Call(method, value);
				return;
			}
			using (new AutomationFlag(flag: true))
			{
				if (!IsValid)
				{
					throw new COMException("Object is invalid.");
				}
				((IXYPlotterAxisInternal)this).TicFormat = value;
			}
		}
	}

	/// <summary>
	/// Property-grid form of the label that supports the listed macros. The setter stores the raw
	/// value with no null check, while Label ignores null and leaves the shown text unchanged.
	/// </summary>
	[XYPlotterDisplayName("Axis_DisplayName_Label")]
	[XYPlotterDescription("Axis_Description_Label")]
	[SortOrder(90)]
	[HelpID(503451649)]
	[Macros(new string[]
	{
		"{%BLOCK%}", "{%CONBLOCK%}", "{%CONNECTION%}", "{%CONUNIT%}", "{%DATATYPE%}", "{%DESCRIPTION%}", "{%DEVICE%}", "{%DISPLAYMODE%}", "{%INDEX%}", "{%INSTRUMENT%}",
		"{%INSTRUMENTDESCRIPTION%}", "{%MAXHARDLIMIT%}", "{%MAXWEAKLIMIT%}", "{%MINHARDLIMIT%}", "{%MINWEAKLIMIT%}", "{%MODE%}", "{%ORIGINPATH%}", "{%PATH%}", "{%SIGNALNAME%}", "{%STRUCT%}",
		"{%UNIT%}", "{%URI%}", "{%VARIABLE%}"
	})]
	public string Text
	{
		get
		{
			return propertyGridMacroText;
		}
		set
		{
			propertyGridMacroText = value;
			Label = value;
		}
	}

	/// <summary>
	/// String view of TicFormat for the property grid, produced by TicFormatTypeConverter. Strings
	/// the converter does not turn into a TicFormatConstants value are ignored.
	/// </summary>
	[TypeConverter(typeof(TicFormatTypeConverter))]
	[XYPlotterDisplayName("Axis_DisplayName_TicFormat")]
	[XYPlotterDescription("Axis_Description_TicFormat")]
	[SortOrder(50)]
	[HelpID(503451653)]
	public string TicFormatStrings
	{
		get
		{
			TicFormatTypeConverter ticFormatTypeConverter = new TicFormatTypeConverter();
			return ticFormatTypeConverter.ConvertToString(TicFormat);
		}
		set
		{
			TicFormatTypeConverter ticFormatTypeConverter = new TicFormatTypeConverter();
			if (ticFormatTypeConverter.ConvertFrom(value) is TicFormatConstants ticFormat)
			{
				TicFormat = ticFormat;
			}
		}
	}

	[Browsable(false)]
	public string UniqueName => "XYPlotterAxis";

	/// <summary>
	/// Reads true when there is no instrument, and the setter does nothing then. XYPlot itself must
	/// be non-null.
	/// </summary>
	[Browsable(false)]
	public bool UseCustomFont
	{
		get
		{
			return XYPlot.Instrument == null || XYPlot.Instrument.UseCustomFonts;
		}
		set
		{
			if (XYPlot.Instrument != null)
			{
				XYPlot.Instrument.UseCustomFonts = value;
			}
		}
	}

	public event PropertyChangedEventHandler PropertyChanged;

	/// <summary>
	/// CreateNavigatorInfo is abstract and runs here. In C# the override therefore executes before
	/// the derived constructor body, so it must not rely on fields that body sets.
	/// </summary>
	protected Axis(XYPlot xyplot)
	{
		XYPlot = xyplot;
		navigatorInfo = CreateNavigatorInfo();
	}

	/// <summary>
	/// Version 1 data has no macro text, so the "{%CONNECTION%}" default stays. Any other version
	/// number leaves every field unset, including navigatorInfo. Font wrappers are not built here;
	/// OnEndCreating must run before fonts or serialization are used.
	/// </summary>
	protected Axis(SerializationInfo info, StreamingContext context)
	{
		int version = info.GetInt32("AxisVersion");
		if (version == 1)
		{
			XYPlot = info.GetValue<XYPlot>("XYPlot");
			chartAxis = info.GetValue<ChartAxis>("ChartAxis");
			labelFont = info.GetValue<Font>("LabelFont");
			annotationFont = info.GetValue<Font>("AnnotationFont");
			navigatorInfo = CreateNavigatorInfo();
		}
		else if (version == 2)
		{
			XYPlot = info.GetValue<XYPlot>("XYPlot");
			chartAxis = info.GetValue<ChartAxis>("ChartAxis");
			labelFont = info.GetValue<Font>("LabelFont");
			annotationFont = info.GetValue<Font>("AnnotationFont");
			navigatorInfo = CreateNavigatorInfo();
			propertyGridMacroText = info.GetString("PGridMacroText");
		}
	}

	protected abstract NavigatorInfoBase CreateNavigatorInfo();

	protected abstract string ReplaceMacros(string text);

	/// <summary>
	/// COM entry point for rescaling; follows the same thread, flag and validity steps as the
	/// properties.
	/// </summary>
	void IViXYPlotterAxis.Rescale()
	{
		if (m_STAInvoker.InvokeRequired)
		{
			STAInvoker.STACallWrapperVoid method = ((IViXYPlotterAxis)this).Rescale;
			m_STAInvoker.Call(method);
			return;
		}
		using (new AutomationFlag(flag: true))
		{
			if (!IsValid)
			{
				throw new COMException("Object is invalid.");
			}
			((IXYPlotterAxisInternal)this).Rescale();
		}
	}

	/// <summary>
	/// Same action as the Rescale menu item and a left double-click on the axis.
	/// </summary>
	void IXYPlotterAxisInternal.Rescale()
	{
		chartAxis.ScaleToVisibleDataRange();
	}

	/// <summary>
	/// By default accepts no dropped variables; subclasses override this to connect variables.
	/// </summary>
	public virtual DragDropEffects ConnectWithVariables(int keyState, int xCoord, int yCoord, IVaVariableInfos variables)
	{
		return DragDropEffects.None;
	}

	/// <summary>
	/// Handlers are removed before each wrapper is disposed. Nulling XYPlot makes IsValid false, so
	/// later COM calls throw. A second call finds the fields already null and only clears XYPlot
	/// and the drop target again.
	/// </summary>
	public void Dispose()
	{
		if (navigatorInfo != null)
		{
			navigatorInfo.Dispose();
			navigatorInfo = null;
		}
		if (labelFontWrapper != null)
		{
			labelFontWrapper.FontChanged -= LabelFontWrapper_FontChanged;
			labelFontWrapper.Dispose();
			labelFontWrapper = null;
		}
		if (annotationFontWrapper != null)
		{
			annotationFontWrapper.FontChanged -= AnnotationFontWrapper_FontChanged;
			annotationFontWrapper.Dispose();
			annotationFontWrapper = null;
		}
		if (chartAxis != null)
		{
			chartAxis.Dispose();
			chartAxis = null;
		}
		XYPlot = null;
		currentDropTarget = null;
	}

	/// <summary>
	/// Builds a new menu on each call. Rescale is disabled while auto scaling is on. The checked
	/// scaling item follows ScalingMode, so Percentage shows as Floating. "Fixed from current
	/// range" is never checked. The move-mode entry reads enable or disable depending on the
	/// current interactive state.
	/// </summary>
	public ContextMenuStrip GetContextMenu(Point point)
	{
		ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
		ToolStripMenuItem rescaleMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_Rescale);
		rescaleMenuItem.Click += ResetModeSubMenu_Click;
		rescaleMenuItem.AutoToolTip = true;
		rescaleMenuItem.ToolTipText = Resources.ContextMenu_Axis_Rescale_ToolTip;
		if (chartAxis.AutoScalingModeEnabled)
		{
			rescaleMenuItem.Enabled = false;
		}
		ToolStripMenuItem scalingModeMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_ScalingMode);
		ToolStripMenuItem fixedMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_ScalingMode_Fixed);
		ToolStripMenuItem extendedMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_ScalingMode_Extended);
		ToolStripMenuItem floatingMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_ScalingMode_Floating);
		ToolStripMenuItem fixedFromCurrentRangeMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_ScalingMode_FixedFromCurrentRange);
		fixedMenuItem.Click += ScalingModefixed_Click;
		extendedMenuItem.Click += ScalingModeExtended_Click;
		floatingMenuItem.Click += ScalingModeAuto_Click;
		fixedFromCurrentRangeMenuItem.Click += ScalingModeFixedCurrentRange_Click;
		scalingModeMenuItem.DropDownItems.Add(fixedMenuItem);
		scalingModeMenuItem.DropDownItems.Add(extendedMenuItem);
		scalingModeMenuItem.DropDownItems.Add(floatingMenuItem);
		scalingModeMenuItem.DropDownItems.Add(new ToolStripSeparator());
		scalingModeMenuItem.DropDownItems.Add(fixedFromCurrentRangeMenuItem);
		switch (ScalingMode)
		{
		case ScalingModeConstants.vixyAxisScalingModeExtended:
			extendedMenuItem.Checked = true;
			break;
		case ScalingModeConstants.vixyAxisScalingModeFixed:
			fixedMenuItem.Checked = true;
			break;
		case ScalingModeConstants.vixyAxisScalingModeAuto:
			floatingMenuItem.Checked = true;
			break;
		}
		ToolStripMenuItem ticFormatMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_TicFormat);
		ToolStripMenuItem standardMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_TicFormat_Standard);
		ToolStripMenuItem exponentialMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_TicFormat_Exponential);
		ToolStripMenuItem engineeringMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_TicFormat_Engineering);
		standardMenuItem.Click += LabelFormatStandard_Click;
		exponentialMenuItem.Click += LabelFormatExponential_Click;
		engineeringMenuItem.Click += LabelFormatEngineering_Click;
		ticFormatMenuItem.DropDownItems.Add(standardMenuItem);
		ticFormatMenuItem.DropDownItems.Add(exponentialMenuItem);
		ticFormatMenuItem.DropDownItems.Add(engineeringMenuItem);
		switch (TicFormat)
		{
		case TicFormatConstants.vixyTicFormatExponent:
			exponentialMenuItem.Checked = true;
			break;
		case TicFormatConstants.vixyTicFormatEngineering:
			engineeringMenuItem.Checked = true;
			break;
		case TicFormatConstants.vixyTicFormatNormal:
			standardMenuItem.Checked = true;
			break;
		}
		contextMenuStrip.Items.Add(rescaleMenuItem);
		contextMenuStrip.Items.Add(scalingModeMenuItem);
		contextMenuStrip.Items.Add(ticFormatMenuItem);
		contextMenuStrip.Items.Add(new ToolStripSeparator());
		if (chartAxis.InteractiveScalingModeEnabled)
		{
			ToolStripMenuItem disableMoveModeMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_DisableMoveMode);
			disableMoveModeMenuItem.Click += DisableMoveModeSubmenu_Click;
			disableMoveModeMenuItem.AutoToolTip = true;
			disableMoveModeMenuItem.ToolTipText = Resources.ContextMenu_Axis_MoveMode_ToolTip;
			contextMenuStrip.Items.Add(disableMoveModeMenuItem);
		}
		else
		{
			ToolStripMenuItem enableMoveModeMenuItem = new ToolStripMenuItem(Resources.ContextMenu_Axis_EnableMoveMode);
			enableMoveModeMenuItem.Click += EnableMoveModeSubmenu_Click;
			enableMoveModeMenuItem.AutoToolTip = true;
			enableMoveModeMenuItem.ToolTipText = Resources.ContextMenu_Axis_MoveMode_ToolTip;
			contextMenuStrip.Items.Add(enableMoveModeMenuItem);
		}
		return contextMenuStrip;
	}

	/// <summary>
	/// Keeps the chart style in step when the wrapper's font changes, for example when the global
	/// font changes.
	/// </summary>
	private void AnnotationFontWrapper_FontChanged(object sender, EventArgs e)
	{
		chartAxis.AxisStyle.AnnotationFont = annotationFontWrapper.Font;
	}

	/// <summary>
	/// A left double-click rescales to the visible data. A middle double-click toggles interactive
	/// scaling, the same flag the move-mode menu items set.
	/// </summary>
	private void ChartAxis_OnMouseDown(Point point, MouseButtons mouseButton, MouseClickType clickType)
	{
		if (mouseButton == MouseButtons.Left && clickType == MouseClickType.LeftDoubleClick)
		{
			chartAxis.ScaleToVisibleDataRange();
		}
		else if (mouseButton == MouseButtons.Middle && clickType == MouseClickType.MiddleDoubleClick)
		{
			chartAxis.InteractiveScalingModeEnabled = !chartAxis.InteractiveScalingModeEnabled;
		}
	}

	/// <summary>
	/// Values outside the three known constants fall back to Fixed.
	/// </summary>
	private AxisScalingMode ConvertToChartAxisScalingMode(ScalingModeConstants scalingModeConstants)
	{
		AxisScalingMode result;
		switch (scalingModeConstants)
		{
		case ScalingModeConstants.vixyAxisScalingModeExtended:
			result = AxisScalingMode.Extended;
			break;
		case ScalingModeConstants.vixyAxisScalingModeFixed:
			result = AxisScalingMode.Fixed;
			break;
		case ScalingModeConstants.vixyAxisScalingModeAuto:
			result = AxisScalingMode.Floating;
			break;
		default:
			result = AxisScalingMode.Fixed;
			break;
		}
		return result;
	}

	/// <summary>
	/// Unknown values fall back to Normal.
	/// </summary>
	private LabelFormat ConvertToChartLabelFormat(TicFormatConstants ticFormat)
	{
		LabelFormat result;
		switch (ticFormat)
		{
		case TicFormatConstants.vixyTicFormatNormal:
			result = LabelFormat.Normal;
			break;
		case TicFormatConstants.vixyTicFormatEngineering:
			result = LabelFormat.Engineering;
			break;
		case TicFormatConstants.vixyTicFormatExponent:
			result = LabelFormat.Exponent;
			break;
		default:
			result = LabelFormat.Normal;
			break;
		}
		return result;
	}

	/// <summary>
	/// Percentage has no constant of its own and maps to Auto, so this mapping does not round-trip
	/// through ConvertToChartAxisScalingMode.
	/// </summary>
	private ScalingModeConstants ConvertToScalingModeConstants(AxisScalingMode axisScalingMode)
	{
		ScalingModeConstants result;
		switch (axisScalingMode)
		{
		case AxisScalingMode.Fixed:
			result = ScalingModeConstants.vixyAxisScalingModeFixed;
			break;
		case AxisScalingMode.Extended:
			result = ScalingModeConstants.vixyAxisScalingModeExtended;
			break;
		case AxisScalingMode.Floating:
		case AxisScalingMode.Percentage:
			result = ScalingModeConstants.vixyAxisScalingModeAuto;
			break;
		default:
			result = ScalingModeConstants.vixyAxisScalingModeFixed;
			break;
		}
		return result;
	}

	/// <summary>
	/// Unknown chart formats read as Normal.
	/// </summary>
	private TicFormatConstants ConvertToTicFormatConstants(LabelFormat labelFormat)
	{
		TicFormatConstants result;
		switch (labelFormat)
		{
		case LabelFormat.Normal:
			result = TicFormatConstants.vixyTicFormatNormal;
			break;
		case LabelFormat.Exponent:
			result = TicFormatConstants.vixyTicFormatExponent;
			break;
		case LabelFormat.Engineering:
			result = TicFormatConstants.vixyTicFormatEngineering;
			break;
		default:
			result = TicFormatConstants.vixyTicFormatNormal;
			break;
		}
		return result;
	}

	private void EnableMoveModeSubmenu_Click(object sender, EventArgs e)
	{
		chartAxis.InteractiveScalingModeEnabled = true;
	}

	private void DisableMoveModeSubmenu_Click(object sender, EventArgs e)
	{
		chartAxis.InteractiveScalingModeEnabled = false;
	}

	/// <summary>
	/// Writes version 2 with the keys the serialization constructor reads back. The fonts come from
	/// the wrappers' CustomFont, so OnEndCreating must have run first.
	/// </summary>
	public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
	{
		info.AddValue("AxisVersion", 2, typeof(int));
		info.AddValue("XYPlot", XYPlot, typeof(XYPlot));
		info.AddValue("ChartAxis", chartAxis, typeof(ChartAxis));
		info.AddValue("LabelFont", labelFontWrapper.CustomFont, typeof(Font));
		info.AddValue("AnnotationFont", annotationFontWrapper.CustomFont, typeof(Font));
		info.AddValue("PGridMacroText", propertyGridMacroText, typeof(string));
	}

	/// <summary>
	/// Only a drag that carries the variable clipboard format is handled. The plotter's connection
	/// object becomes the target, and this axis is registered as its VariableDropTarget so that
	/// object knows which axis the drag is over.
	/// </summary>
	private IDropTarget GetRelevantDropTarget(DragEventArgs e)
	{
		IDropTarget result = null;
		if (Utils.IsFormatOnClipboard(e, VariableManagerPlotter.VariableClipboardFormat))
		{
			result = XYPlot.Instrument.ConnectionObjectPlotter;
			XYPlot.Instrument.ConnectionObjectPlotter.VariableDropTarget = this;
		}
		return result;
	}

	/// <summary>
	/// Passes the drop on, then clears the registration and the highlight whether or not a target
	/// existed.
	/// </summary>
	public void OnDragDrop(DragEventArgs e)
	{
		currentDropTarget?.OnDragDrop(e);
		XYPlot.Instrument.ConnectionObjectPlotter.VariableDropTarget = null;
		SetHighlightingEnabled(isEnabled: false);
	}

	/// <summary>
	/// Starts with no effect. Without the full feature set, or without a matching format, the drag
	/// is refused. The axis is highlighted only when the target accepted the drag.
	/// </summary>
	public void OnDragEnter(DragEventArgs e)
	{
		e.Effect = DragDropEffects.None;
		if (!VisualizationFeatures.Full)
		{
			return;
		}
		currentDropTarget = GetRelevantDropTarget(e);
		if (currentDropTarget != null)
		{
			currentDropTarget.OnDragEnter(e);
			if (e.Effect != DragDropEffects.None)
			{
				SetHighlightingEnabled(isEnabled: true);
			}
		}
	}

	/// <summary>
	/// The XYPlot check lets a leave that arrives after Dispose finish without touching the
	/// instrument.
	/// </summary>
	public void OnDragLeave(EventArgs e)
	{
		currentDropTarget?.OnDragLeave(e);
		if (XYPlot != null)
		{
			XYPlot.Instrument.ConnectionObjectPlotter.VariableDropTarget = null;
			currentDropTarget = null;
			SetHighlightingEnabled(isEnabled: false);
		}
	}

	/// <summary>
	/// The highlight check reads the effect before forwarding, so it reflects the result of the
	/// previous drag step.
	/// </summary>
	public void OnDragOver(DragEventArgs e)
	{
		if (currentDropTarget != null)
		{
			if (e.Effect != DragDropEffects.None)
			{
				SetHighlightingEnabled(isEnabled: true);
			}
			currentDropTarget.OnDragOver(e);
		}
	}

	/// <summary>
	/// Builds each font wrapper only once, preferring the deserialized font. It sets the chart
	/// client if none exists. Each call adds another OnMouseDown subscription, so it should run
	/// once per instance.
	/// </summary>
	internal void OnEndCreating()
	{
		if (labelFontWrapper == null)
		{
			Font font = labelFont ?? XYPlot.Instrument.GlobalProperties.TextFont;
			labelFontWrapper = new TextFontWrapper(XYPlot.Instrument, font);
			labelFontWrapper.FontChanged += LabelFontWrapper_FontChanged;
		}
		if (annotationFontWrapper == null)
		{
			Font font = annotationFont ?? XYPlot.Instrument.GlobalProperties.TextFont;
			annotationFontWrapper = new TextFontWrapper(XYPlot.Instrument, font);
			annotationFontWrapper.FontChanged += AnnotationFontWrapper_FontChanged;
		}
		if (chartAxis.ChartClient == null)
		{
			chartAxis.ChartClient = this;
		}
		chartAxis.OnMouseDown += ChartAxis_OnMouseDown;
	}

	/// <summary>
	/// Expands the stored raw text again, for example after connection details change. It does not
	/// mark the instrument modified or raise events.
	/// </summary>
	internal void UpdateMacroText()
	{
		chartAxis.AxisStyle.AnnotationText = ReplaceMacros(propertyGridMacroText);
	}

	/// <summary>
	/// Raised by the property setters and by the menu handlers so bound views refresh.
	/// </summary>
	protected internal void OnPropertyChanged(string propertyName)
	{
		this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
	}

	/// <summary>
	/// Requires XYPlot and its Instrument to be non-null.
	/// </summary>
	protected void SetModified()
	{
		XYPlot.Instrument.SetModified();
	}

	private void LabelFontWrapper_FontChanged(object sender, EventArgs e)
	{
		chartAxis.AxisStyle.LabelFont = labelFontWrapper.Font;
	}

	/// <summary>
	/// Raises "TicFormatStrings" in addition to the "TicFormat" event from the setter, so the
	/// grid's string view updates.
	/// </summary>
	private void LabelFormatEngineering_Click(object sender, EventArgs e)
	{
		TicFormat = TicFormatConstants.vixyTicFormatEngineering;
		OnPropertyChanged("TicFormatStrings");
	}

	private void LabelFormatExponential_Click(object sender, EventArgs e)
	{
		TicFormat = TicFormatConstants.vixyTicFormatExponent;
		OnPropertyChanged("TicFormatStrings");
	}

	private void LabelFormatStandard_Click(object sender, EventArgs e)
	{
		TicFormat = TicFormatConstants.vixyTicFormatNormal;
		OnPropertyChanged("TicFormatStrings");
	}

	private void ResetModeSubMenu_Click(object sender, EventArgs e)
	{
		chartAxis.ScaleToVisibleDataRange();
	}

	/// <summary>
	/// Writes the chart mode directly, so unlike the ScalingMode setter this does not mark the
	/// instrument modified and fires only the event.
	/// </summary>
	private void ScalingModeAuto_Click(object sender, EventArgs e)
	{
		chartAxis.DataRangeManager.ScalingMode = AxisScalingMode.Floating;
		OnPropertyChanged("ScalingMode");
	}

	private void ScalingModeExtended_Click(object sender, EventArgs e)
	{
		chartAxis.DataRangeManager.ScalingMode = AxisScalingMode.Extended;
		OnPropertyChanged("ScalingMode");
	}

	private void ScalingModefixed_Click(object sender, EventArgs e)
	{
		chartAxis.DataRangeManager.ScalingMode = AxisScalingMode.Fixed;
		OnPropertyChanged("ScalingMode");
	}

	/// <summary>
	/// Max and Min are read before the mode changes. When the mode is not yet Fixed they return the
	/// shown range, so Floating 0..50 becomes Fixed 0..50. In Fixed mode they return the existing
	/// fixed bounds, so nothing changes. Both bounds are set between Lock and Unlock. This path
	/// raises no property-changed event.
	/// </summary>
	private void ScalingModeFixedCurrentRange_Click(object sender, EventArgs e)
	{
		chartAxis.Lock();
		chartAxis.DataRangeManager.FixedMaxValue = Max;
		chartAxis.DataRangeManager.FixedMinValue = Min;
		chartAxis.Unlock();
		chartAxis.DataRangeManager.ScalingMode = AxisScalingMode.Fixed;
	}

	/// <summary>
	/// Used by the drag handlers to show whether the axis will accept a drop.
	/// </summary>
	private void SetHighlightingEnabled(bool isEnabled)
	{
		chartAxis.BaseStyle.HighlightingEnabled = isEnabled;
	}
}
