/*
 * Holds the background and foreground colors of an XY plot and pushes them into the plot's chart
 * container, curve color provider and cursors. UpdateColors chooses what to apply from the
 * instrument's active state and the global UseCustomColors flag. It runs on setter changes, on
 * active-state changes and on global color events, which OnEndCreating subscribes to and Dispose
 * removes. COM callers reach the IViBackground members, which move the call onto the STA thread
 * when needed and check IsValid. Those members then delegate to IBackgroundInternal, which
 * converts between OLE color integers and Color. GetObjectData saves the plot, the picture and
 * both colors, and the serialization constructor reads them back.
 */
using torneTec.Visualization.Automation.Internal;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using torneTec.Common.Automation;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Wrapper;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.PropertyGrid;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IViBackground))]
    [ComVisible(true)]
    [Serializable]
    public class PlotterColorManager : MarshalByRefObject, IViBackground, IBackground, IDrawAndExtentBase, IDrawAndExtentCore, IBackgroundInternal, ISerializable, IDisposable, INotifyPropertyChanged
    {

        #region Members

        /// <summary>
        /// Created lazily by Picture or IBackgroundInternal.Picture, both of which share this
        /// field, and disposed and cleared in Dispose.
        /// </summary>
        private PlotterPicture plotterPicture;

        #endregion

        #region Constructor

        /// <summary>
        /// Only stores the plot; no global events are handled and no colors are applied until
        /// OnEndCreating runs.
        /// </summary>
        public PlotterColorManager(XYPlot xyplot)
        {
            this.XyPlot = xyplot;
        }

        #endregion

        #region Constructor with serialize support

        /// <summary>
        /// Reads back the entries written by GetObjectData under the same keys; the version entry
        /// is not read here, and the field initializers for the colors are overwritten by the
        /// stored values.
        /// </summary>
        protected PlotterColorManager(SerializationInfo info, StreamingContext context)
        {
            XyPlot = info.GetValue<XYPlot>("XYPlot");
            this.plotterPicture = info.GetValue<PlotterPicture>("PlotterPicture");
            this.foregroundColor = info.GetValue<Color>("ForegroundColor");
            this.backgroundColor = info.GetValue<Color>("BackgroundColor");
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Used by the IViBackground members to run a call on the STA thread when the caller is on
        /// another thread.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();
        public event PropertyChangedEventHandler PropertyChanged;

        [Browsable(false)]
        public Color BackgroundColor
        {
            get
            {
                return this.backgroundColor;
            }
            set
            {
                // Assigning the current value does nothing: no recoloring and no PropertyChanged.
                if (this.backgroundColor != value)
                {
                    this.backgroundColor = value;
                    this.UpdateColors();
                    // The event is raised for Color, not BackgroundColor, because Color is the
                    // property shown in the property grid.
                    this.OnPropertyChanged(nameof(this.Color));
                }
            }
        }

        [HelpID(503320614)]
        [InstrumentFundamentalsDisplayName("INSTRFUNDAMENTALS_DISPLAYNAME_BACKGROUND_COLOR")]
        [InstrumentFundamentalsDescription("INSTRFUNDAMENTALS_DESCRIPTION_BACKGROUND_COLOR")]
        [SortOrder(200)]
        [UseCustomSettingsAttribute("UseGlobalColor")]
        public Color Color
        {
            get
            {
                // With UseCustomColors true this returns the plot's own background; otherwise it
                // returns the global plotter background, so a value set through the setter stays
                // hidden until custom colors are switched on.
                return this.XyPlot.Instrument.GlobalProperties.UseCustomColors ? this.BackgroundColor : this.XyPlot.Instrument.GlobalProperties.PlotterBackgroundColor;
            }
            set
            {
                // Always writes the plot's own color and marks the instrument modified, even while
                // the global color is being shown.
                this.BackgroundColor = value;
                this.SetModified();
            }
        }

        [Browsable(false)]
        public Color ForegroundColor
        {
            get
            {
                return this.foregroundColor;
            }
            set
            {
                // No PropertyChanged is raised directly here; UpdateColors raises one for Color at
                // its end.
                if (this.foregroundColor != value)
                {
                    this.foregroundColor = value;
                    this.UpdateColors();
                }
            }
        }

        [HelpID(503320615)]
        [InstrumentFundamentalsDisplayName("INSTRFUNDAMENTALS_DISPLAYNAME_BACKGROUND_PICTURE")]
        [InstrumentFundamentalsDescription("INSTRFUNDAMENTALS_DESCRIPTION_BACKGROUND_PICTURE")]
        [SortOrder(100)]
        public IPicture Picture
        {
            get
            {
                // The first read creates the picture and keeps it, so later reads return the same
                // instance.
                return this.plotterPicture ?? (this.plotterPicture = new PlotterPicture(this));
            }

        }


        [Browsable(false)]
        public bool UseGlobalColor
        {
            get
            {
                // Reads the instrument's own UseCustomColors flag and reports false when the plot
                // or instrument is missing; the setter does nothing in that case.
                return this.XyPlot?.Instrument?.UseCustomColors ?? false;
            }
            set
            {
                if (this.XyPlot?.Instrument != null)
                    this.XyPlot.Instrument.UseCustomColors = value;
            }
        }

        #endregion

        #region Private Properties

        private Color backgroundColor = Color.Black;
        private Color foregroundColor = Color.White;

        #endregion

        #region Internal properties

        [Browsable(false)]
        internal Boolean IsValid => this.XyPlot?.IsValid ?? false;

        [Browsable(false)]
        internal XYPlot XyPlot { get; private set; }

        /// <summary>
        /// Assumes XyPlot and its Instrument are set; reading it after Dispose throws.
        /// </summary>
        private GlobalProperties GlobalProperties => this.XyPlot.Instrument.GlobalProperties;

        #endregion

        #region IViBackground Members

        int IViBackground.Color
        {
            get
            {
                // On a foreign thread, the same property read is wrapped in a delegate and run
                // through the invoker, which reenters this getter on the STA thread where
                // InvokeRequired is false.
                if (m_STAInvoker.InvokeRequired)
                {
                    var call = new STAInvoker.STACallWrapper<int>(() => (this as IViBackground).Color);
                    return m_STAInvoker.Call(call);
                }
                // The flag stays in effect only for this block and is disposed when the block
                // ends, including when the COMException is thrown.
                using (new AutomationFlag(true))
                {
                    if (this.IsValid)
                        return (this as IBackgroundInternal).Color;
                    else
                        throw new COMException("Object is invalid.");

                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // Same marshaling as the getter: the assignment is replayed on the STA thread
                    // with the passed value, and the early return skips the local path.
                    var call = new STAInvoker.STACallWrapperVoid<int>(newValue => (this as IViBackground).Color = newValue);
                    m_STAInvoker.Call(call, value);
                    return;
                }
                using (new AutomationFlag(true))
                {
                    if (this.IsValid)
                        (this as IBackgroundInternal).Color = value;
                    else
                        throw new COMException("Object is invalid.");
                }
            }
        }

        IViPicture IViBackground.Picture
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // Marshaled like Color; the picture is created on first access by
                    // IBackgroundInternal.Picture.
                    var call = new STAInvoker.STACallWrapper<IViPicture>(() => (this as IViBackground).Picture);
                    return m_STAInvoker.Call(call);
                }
                using (new AutomationFlag(true))
                {
                    if (this.IsValid)
                        return (this as IBackgroundInternal).Picture;
                    else
                        throw new COMException("Object is invalid.");
                }
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Everything is guarded by XyPlot and ends by clearing it, so a second call finds
            // XyPlot null and does nothing.
            if (this.XyPlot != null)
            {
                this.GlobalProperties.GlobalPlotterBackgroundColorChanged -= this.GlobalPlotterBackgroundColorChanged;
                this.GlobalProperties.GlobalPlotterForegroundColorChanged -= this.GlobalPlotterForegroundColorChanged;
                this.GlobalProperties.UseCustomColorsChanged -= this.UseCustomColorsChanged;
                this.GlobalProperties.GlobalTextFontChanged -= this.GlobalProperties_GlobalTextFontChanged;
                this.GlobalProperties.UseCustomFontsChanged -= this.GlobalProperties_UseCustomFontsChanged;
                if (this.plotterPicture != null)
                {
                    this.plotterPicture.Dispose();
                    this.plotterPicture = null;
                }
                this.XyPlot = null;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Recolors for the new state first, then forwards the state to the picture only if one has
        /// been created.
        /// </summary>
        internal void OnActiveStateChanged(object sender, ActiveStateChangedEventArgs e)
        {
            this.UpdateColors();
            this.plotterPicture?.SetActiveState(e.IsActive);
        }

        /// <summary>
        /// Needs XyPlot and its Instrument to be set. Reading Picture here creates the picture if
        /// it does not exist yet, so after this call the field is always populated.
        /// </summary>
        internal void OnEndCreating()
        {
            this.GlobalProperties.GlobalPlotterBackgroundColorChanged += this.GlobalPlotterBackgroundColorChanged;
            this.GlobalProperties.GlobalPlotterForegroundColorChanged += this.GlobalPlotterForegroundColorChanged;
            this.GlobalProperties.UseCustomColorsChanged += this.UseCustomColorsChanged;
            this.GlobalProperties.GlobalTextFontChanged += this.GlobalProperties_GlobalTextFontChanged;
            this.GlobalProperties.UseCustomFontsChanged += this.GlobalProperties_UseCustomFontsChanged;
            this.UpdateColors();
            this.UpdateFonts();
            if (this.Picture is PlotterPicture plotterPicture)
                plotterPicture.OnEndCreating();
        }

        internal void SetModified()
        {
            this.XyPlot?.Instrument?.SetModified();
        }

        protected internal void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion


        #region private Methods

        private void GlobalPlotterBackgroundColorChanged(Color newColor)
        {
            // Global color changes matter only while the plot shows the global colors; with custom
            // colors the plot's own values stay in effect.
            if (!this.GlobalProperties.UseCustomColors)
            {
                this.UpdateColors();
            }
        }

        private void GlobalPlotterForegroundColorChanged(Color newColor)
        {
            if (!this.GlobalProperties.UseCustomColors)
            {
                this.UpdateColors();
            }
        }

        private void GlobalProperties_GlobalTextFontChanged()
        {
            this.UpdateFonts();
        }

        private void GlobalProperties_UseCustomFontsChanged(bool newValue)
        {
            this.UpdateFonts();
        }

        /// <summary>
        /// Sets the use-profile flag on every curve and on both cursors; Curves may be null, but
        /// DataCursor and TimeCursor are used without a check.
        /// </summary>
        private void UpdateColorProfileState(bool useProfileColor)
        {
            if (this.XyPlot != null)
            {
                if (this.XyPlot.Curves != null)
                {
                    foreach (var item in this.XyPlot.Curves)
                    {
                        item.SetUseProfileColor(useProfileColor);
                    }
                }
                this.XyPlot.DataCursor.SetUseProfileColor(useProfileColor);
                this.XyPlot.TimeCursor.SetUseProfileColor(useProfileColor);
            }
        }

        private void UpdateColors()
        {
            // An inactive instrument turns profile colors on for curves and cursors, and an active
            // one turns them off.
            this.UpdateColorProfileState(!this.XyPlot.Instrument.IsActive);
            // The forbidden list is rebuilt each time so that only the background now in use is
            // excluded from curve colors.
            this.XyPlot.Curves.ColorProvider.ClearForbiddenColors();

            if (this.XyPlot.Instrument.IsActive)
            {
                if (this.GlobalProperties.UseCustomColors)
                {
                    this.XyPlot.Curves.ColorProvider.AddForbiddenColor(this.backgroundColor);
                    this.XyPlot.ChartContainer.ColorProfileManager.ColorProfileType = ColorProfileType.DataArea;
                    this.XyPlot.ChartContainer.ColorProfileManager.SetColor(this.backgroundColor, this.foregroundColor);
                    // Alpha is forced to 255, so for example a background with alpha 0 is still
                    // painted fully opaque.
                    this.XyPlot.ChartContainer.BackColor = Color.FromArgb(255, this.backgroundColor);
                }
                else
                {
                    this.XyPlot.Curves.ColorProvider.AddForbiddenColor(this.GlobalProperties.PlotterBackgroundColor);
                    this.XyPlot.ChartContainer.ColorProfileManager.ColorProfileType = ColorProfileType.DataArea;
                    this.XyPlot.ChartContainer.ColorProfileManager.SetColor(this.GlobalProperties.PlotterBackgroundColor, this.GlobalProperties.PlotterForegroundColor);
                    this.XyPlot.ChartContainer.BackColor = Color.FromArgb(255, this.GlobalProperties.PlotterBackgroundColor);
                }
            }
            else
            {
                // Inactive instruments use the disabled palette from the instrument's provider; if
                // there is none, the forbidden list stays empty and the chart container keeps its
                // previous colors.
                var provider = this.XyPlot.Instrument.ColorProvider;
                if (provider != null)
                {
                    this.XyPlot.Curves.ColorProvider.AddForbiddenColor(provider.BackgroundDisabledUnsel);
                    this.XyPlot.ChartContainer.ColorProfileManager.ColorProfileType = ColorProfileType.Disabled;
                    this.XyPlot.ChartContainer.ColorProfileManager.SetColor(provider.BackgroundDisabledUnsel, provider.ForegroundReadonly);
                    this.XyPlot.ChartContainer.BackColor = Color.FromArgb(255, provider.BackgroundDisabledUnsel);
                }
            }
            this.OnPropertyChanged(nameof(this.Color));
        }

        private void UpdateFonts()
        {
        }

        private void UseCustomColorsChanged(bool newValue)
        {
            this.UpdateColors();
        }

        #endregion

        #region IDrawAndExtentCore Members

        public void Draw(PaintEventArgs e)
        {
        }

        public void Invalidate()
        {
        }

        /// <summary>
        /// Every point is reported as the data region.
        /// </summary>
        public torneTec.Visualization.Layouter.InstrRegionType QueryHitPointEx(Point point)
        {
            return torneTec.Visualization.Layouter.InstrRegionType.DataRegion;
        }

        #endregion

        #region IDrawAndExtentBase Members

        public void SetExtent(Rectangle rectangle)
        {
        }

        #endregion

        #region ISerializable Members

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys must match those read by the serialization constructor; the version is written
            // first as an int.
            info.AddValue("PlotterColorManagerVersion", 1, typeof(int));
            info.AddValue("XYPlot", this.XyPlot, typeof(XYPlot));
            info.AddValue("PlotterPicture", this.plotterPicture, typeof(PlotterPicture));
            info.AddValue("ForegroundColor", this.foregroundColor, typeof(Color));
            info.AddValue("BackgroundColor", this.backgroundColor, typeof(Color));
        }

        #endregion

        #region IBackgroundInternal members

        int IBackgroundInternal.Color
        {
            get
            {
                // ColorTranslator.ToOle converts the displayed color, global or custom, to the OLE
                // integer COM callers expect.
                return ColorTranslator.ToOle(this.Color);
            }

            set
            {
                // Input is clamped to 0..0xFFFFFF before conversion, so -5 becomes 0 (black) and
                // 0x1000000 becomes 0xFFFFFF (white). Assigning through Color also marks the
                // instrument modified.
                this.Color = ColorTranslator.FromOle(Math.Min(Math.Max(0, value), 0xFFFFFF));
            }
        }

        IViPicture IBackgroundInternal.Picture
        {
            get
            {
                return this.plotterPicture ?? (this.plotterPicture = new PlotterPicture(this));
            }
        }


        #endregion
    }
}
