// Stand-in for the host's core: the small parts of an instrument (global properties, colours, borders, background, fonts, hit regions). Written from what the XY plotter calls.
using System;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Layouter;

namespace torneTec.Visualization.Layouter
{
    /// <summary>Region of an instrument under a point.</summary>
    public enum InstrRegionType
    {
        Unknown,
        Border,
        DataRegion,
        NonResizeableTool,
        UserValue1,
        UserValue6,
        UserValue7
    }
}

namespace torneTec.Visualization
{
    public delegate void GlobalColorChangedEventHandler(Color newColor);

    public delegate void UseCustomSettingChangedEventHandler(bool newValue);

    public delegate void GlobalFontChangedEventHandler();

    /// <summary>
    /// The layout-wide colours and text font an instrument shows unless it uses its own, plus the
    /// instrument's two "use custom" flags (the same flags as the instrument's UseCustomColors/UseCustomFonts).
    /// </summary>
    public class GlobalProperties
    {
        private bool useCustomColors;
        private bool useCustomFonts;
        private Color plotterBackgroundColor = Color.White;
        private Color plotterForegroundColor = Color.Black;
        private Font textFont = SystemFonts.DefaultFont;

        public event GlobalColorChangedEventHandler GlobalPlotterBackgroundColorChanged;

        public event GlobalColorChangedEventHandler GlobalPlotterForegroundColorChanged;

        public event UseCustomSettingChangedEventHandler UseCustomColorsChanged;

        public event UseCustomSettingChangedEventHandler UseCustomFontsChanged;

        public event GlobalFontChangedEventHandler GlobalTextFontChanged;

        public bool UseCustomColors
        {
            get => this.useCustomColors;
            set
            {
                if (this.useCustomColors != value)
                {
                    this.useCustomColors = value;
                    this.UseCustomColorsChanged?.Invoke(value);
                }
            }
        }

        public bool UseCustomFonts
        {
            get => this.useCustomFonts;
            set
            {
                if (this.useCustomFonts != value)
                {
                    this.useCustomFonts = value;
                    this.UseCustomFontsChanged?.Invoke(value);
                }
            }
        }

        public Color PlotterBackgroundColor
        {
            get => this.plotterBackgroundColor;
            set
            {
                if (this.plotterBackgroundColor != value)
                {
                    this.plotterBackgroundColor = value;
                    this.GlobalPlotterBackgroundColorChanged?.Invoke(value);
                }
            }
        }

        public Color PlotterForegroundColor
        {
            get => this.plotterForegroundColor;
            set
            {
                if (this.plotterForegroundColor != value)
                {
                    this.plotterForegroundColor = value;
                    this.GlobalPlotterForegroundColorChanged?.Invoke(value);
                }
            }
        }

        public Font TextFont
        {
            get => this.textFont;
            set
            {
                if (!Equals(this.textFont, value))
                {
                    this.textFont = value;
                    this.GlobalTextFontChanged?.Invoke();
                }
            }
        }
    }

    /// <summary>The UI colours the host gives an instrument (InstrumentRoot.ColorProvider).</summary>
    public class InstrumentColorProvider
    {
        public Color BackgroundDisabledUnsel { get; set; } = Color.FromArgb(224, 224, 224);

        public Color ForegroundDisabledLeftUpUnSelected { get; set; } = Color.FromArgb(160, 160, 160);

        public Color ForegroundDisabledRightDown { get; set; } = Color.White;

        public Color ForegroundReadonly { get; set; } = Color.FromArgb(96, 96, 96);
    }

    /// <summary>Border and bevel around an instrument's inner extent.</summary>
    [Serializable]
    public class InstrumentBorder : IViBorder
    {
        public int Width { get; set; } = 1;

        public int BevelWidth { get; set; } = 1;
    }

    /// <summary>The red frame a connectable instrument shows while it is not sufficiently connected.</summary>
    public class ConnectionStateBorder
    {
        private readonly ConnectableInstrument instrument;

        public ConnectionStateBorder(ConnectableInstrument instrument)
        {
            this.instrument = instrument;
        }

        public bool Visible { get; private set; }

        public void UpdateVisibility()
        {
            bool visible = !this.instrument.ConnectionObjectInternal.IsSufficientConnected();
            if (visible != this.Visible)
            {
                this.Visible = visible;
                this.instrument.RaiseValidStateChanged(!visible);
                this.instrument.Invalidate();
            }
        }

        internal void Draw(Graphics graphics, Rectangle bounds)
        {
            if (this.Visible)
            {
                using (var pen = new Pen(Color.Red, 2f))
                {
                    graphics.DrawRectangle(pen, bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
                }
            }
        }
    }

    public class ActiveStateChangedEventArgs : EventArgs
    {
        public ActiveStateChangedEventArgs(bool isActive)
        {
            this.IsActive = isActive;
        }

        public bool IsActive { get; }
    }

    public enum CommandIDSupportedType
    {
        Support,
        NotSupported,
        NotSupportedDisabled
    }

    /// <summary>Captions of an instrument (the plotter has none).</summary>
    public class CaptionCollection
    {
    }

    /// <summary>Operating elements of an instrument (the plotter has none).</summary>
    public class OpEltCollection
    {
    }

    /// <summary>Background of an instrument: colour and picture.</summary>
    public interface IBackground
    {
        Color Color { get; set; }
        IPicture Picture { get; }
    }

    public interface IPicture
    {
        bool Embedded { get; }
        string PicturePath { get; }
        PictureStyleConstants Style { get; }
        bool Visible { get; }
    }

    public interface IDrawAndExtentBase
    {
        void SetExtent(Rectangle rectangle);
    }

    public interface IDrawAndExtentCore
    {
        void Draw(PaintEventArgs e);
        void Invalidate();
        InstrRegionType QueryHitPointEx(Point point);
    }

    /// <summary>An element a variable can be connected to, as the host shows it.</summary>
    public interface IConnectableElement
    {
        Bitmap Icon { get; }
        string Path { get; }
    }

    /// <summary>Automation view of a rectangle.</summary>
    internal class InstrumentRectangle : IRectangle
    {
        public InstrumentRectangle(Rectangle rectangle)
        {
            this.Left = rectangle.Left;
            this.Top = rectangle.Top;
            this.Width = rectangle.Width;
            this.Height = rectangle.Height;
        }

        public int Left { get; }
        public int Top { get; }
        public int Width { get; }
        public int Height { get; }
    }

    /// <summary>The COM font object of automation.</summary>
    public interface IFontWrapper
    {
    }

    /// <summary>
    /// A font setting of an instrument: the custom font while the instrument uses custom fonts, the
    /// layout's text font otherwise. FontChanged is raised when the effective font changes.
    /// </summary>
    public class VisualizationFontWrapper : IFontWrapper, IDisposable
    {
        private InstrumentCore instrument;
        private Font customFont;

        public VisualizationFontWrapper(InstrumentCore instrument, Font customFont)
        {
            this.instrument = instrument;
            this.customFont = customFont;
            if (instrument != null)
            {
                instrument.GlobalProperties.GlobalTextFontChanged += this.OnGlobalTextFontChanged;
                instrument.GlobalProperties.UseCustomFontsChanged += this.OnUseCustomFontsChanged;
            }
        }

        public event EventHandler FontChanged;

        public Font CustomFont => this.customFont;

        public Font Font
        {
            get => (this.instrument == null || this.instrument.UseCustomFonts) ? this.customFont : this.instrument.GlobalProperties.TextFont;
            set
            {
                Font before = this.Font;
                this.customFont = value;
                if (!Equals(before, this.Font))
                {
                    this.FontChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void Dispose()
        {
            if (this.instrument != null)
            {
                this.instrument.GlobalProperties.GlobalTextFontChanged -= this.OnGlobalTextFontChanged;
                this.instrument.GlobalProperties.UseCustomFontsChanged -= this.OnUseCustomFontsChanged;
                this.instrument = null;
            }
        }

        private void OnGlobalTextFontChanged()
        {
            if (!this.instrument.UseCustomFonts)
            {
                this.FontChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnUseCustomFontsChanged(bool newValue) => this.FontChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A text font setting (label, annotation) of an instrument.</summary>
    public class TextFontWrapper : VisualizationFontWrapper
    {
        public TextFontWrapper(InstrumentCore instrument, Font customFont)
            : base(instrument, customFont)
        {
        }
    }
}
