/*
 * Shows a picture file as the background of an XY plot and lets COM automation read and change its
 * path, embedding, style and visibility. The explicit IViPicture accessors re-dispatch through
 * m_STAInvoker when it reports InvokeRequired, otherwise hold an AutomationFlag, check IsValid and
 * forward through IPictureInternal to the public properties. The Embedded, PicturePath and Visible
 * setters call UpdatePictureState, which creates, refreshes or disposes a
 * ContainerElementPostProcessing at the bottom of the chart container. They then raise
 * PropertyChanged and mark the color manager modified. Version-1 data only sets a migration flag,
 * and OnEndCreating must run after loading to take over the old image or rehook resize handling.
 */
using torneTec.Common.Attributes;
using torneTec.Common.Automation;
using torneTec.Common.Automation.Enums;
using torneTec.Visualization;
using torneTec.Visualization.Automation;
using torneTec.Visualization.Automation.Internal;
using torneTec.Visualization.Helpers;
using torneTec.Visualization.Instruments.XChart;
using torneTec.Visualization.PropertyGrid;
using InstrumentFundamentals;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace torneTec.Visualization.Instruments.XYPlotter
{
  /// <summary>
  /// PlotterPicture class that represents the background picture of an XY plotter instrument
  /// and enables the automation of this picture.
  /// </summary>
  [Serializable]
  [ComVisible(true)]
  [ComDefaultInterface(typeof(IViPicture))]
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class PlotterPicture : MarshalByRefObject, IViPicture, IPicture, IPictureInternal, ISerializable, IDisposable, INotifyPropertyChanged
  {
    /// <summary>
    /// Element that draws the picture inside the chart container; null whenever no picture is
    /// shown, recreated by UpdatePictureState after DisposePicture clears it.
    /// </summary>
    ContainerElementPostProcessing backgroundElement;
    /// <summary>
    /// Supplies the XyPlot, its chart container, validity and modification marking; Dispose sets it
    /// to null, after which IsValid is false.
    /// </summary>
    PlotterColorManager plotterColorManager;
    PictureStyleConstants style;
    /// <summary>
    /// Set only by the deserialization constructor for version-1 data and cleared by OnEndCreating
    /// once the old image settings have been taken over.
    /// </summary>
    bool migratingOldPlotter;
    bool visible;
    /// <summary>
    /// Starts as null; File.Exists returns false for null or empty, so no picture is shown until a
    /// real file path is set.
    /// </summary>
    string picturePath;

    STAInvoker m_STAInvoker = new STAInvoker();

    bool IViPicture.Embedded
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          // The method name string must match the metadata name of this explicit accessor;
          // renaming the interface or namespace makes CreateDelegate throw at run time. The other
          // explicit accessors bind their own names the same way.
          STAInvoker.STACallWrapper<bool> call = (STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(
            typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViPicture.get_Embedded");
          return m_STAInvoker.Call(call);
        }

        // The flag is disposed when the block ends, including when the COMException below is
        // thrown.
        using (var flag = new AutomationFlag(true))
        {
          // Once the color manager is detached or reports invalid, automation callers get a
          // COMException instead of reaching the plot.
          if (this.IsValid)
          {
            // Going through IPictureInternal reaches the public property, so a set runs the same
            // refresh, notification and SetModified steps as a set from the property grid.
            IPictureInternal instance = this;
            return instance.Embedded;
          }
          else
          {
            throw new COMException("Object is invalid.");
          }
        }
      }

      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapperVoid<bool> call = (STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(
            typeof(STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViPicture.set_Embedded");
          m_STAInvoker.Call(call, value);
          return;
        }

        using (var flag = new AutomationFlag(true))
        {
          if (this.IsValid)
          {
            IPictureInternal instance = this;
            instance.Embedded = value;
          }
          else
          {
            throw new COMException("Object is invalid.");
          }
        }
      }
    }

    /// <summary>
    /// Same dispatch, validity check and forwarding as Embedded; a set through here also raises a
    /// Visible notification, added by IPictureInternal.Path.
    /// </summary>
    string IViPicture.Path
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<string> call = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(
            typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.Visualization.Automation.IViPicture.get_Path");
          return m_STAInvoker.Call(call);
        }

        using (var flag = new AutomationFlag(true))
        {
          if (this.IsValid)
          {
            IPictureInternal instance = this;
            return instance.Path;
          }
          else
          {
            throw new COMException("Object is invalid.");
          }
        }
      }

      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapperVoid<string> call = (STAInvoker.STACallWrapperVoid<string>)Delegate.CreateDelegate(
            typeof(STAInvoker.STACallWrapperVoid<string>), this, "torneTec.Visualization.Automation.IViPicture.set_Path");
          m_STAInvoker.Call(call, value);
          return;
        }

        using (var flag = new AutomationFlag(true))
        {
          if (this.IsValid)
          {
            IPictureInternal instance = this;
            instance.Path = value;
          }
          else
          {
            throw new COMException("Object is invalid.");
          }
        }
      }
    }

    /// <summary>
    /// Same pattern as Embedded; a set reaches Style, which ignores values outside
    /// PictureStyleConstants.
    /// </summary>
    PictureStyleConstants IViPicture.Style
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<PictureStyleConstants> call = (STAInvoker.STACallWrapper<PictureStyleConstants>)Delegate.CreateDelegate(
            typeof(STAInvoker.STACallWrapper<PictureStyleConstants>), this, "torneTec.Visualization.Automation.IViPicture.get_Style");
          return m_STAInvoker.Call(call);
        }

        using (var flag = new AutomationFlag(true))
        {
          if (this.IsValid)
          {
            IPictureInternal instance = this;
            return instance.Style;
          }
          else
          {
            throw new COMException("Object is invalid.");
          }
        }
      }

      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapperVoid<PictureStyleConstants> call = (STAInvoker.STACallWrapperVoid<PictureStyleConstants>)Delegate.CreateDelegate(
            typeof(STAInvoker.STACallWrapperVoid<PictureStyleConstants>), this, "torneTec.Visualization.Automation.IViPicture.set_Style");
          m_STAInvoker.Call(call, value);
          return;
        }

        using (var flag = new AutomationFlag(true))
        {
          if (this.IsValid)
          {
            IPictureInternal instance = this;
            instance.Style = value;
          }
          else
          {
            throw new COMException("Object is invalid.");
          }
        }
      }
    }

    /// <summary>
    /// Same pattern as Embedded; a set shows or removes the picture through the Visible setter.
    /// </summary>
    bool IViPicture.Visible
    {
      get
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapper<bool> call = (STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(
            typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.Visualization.Automation.IViPicture.get_Visible");
          return m_STAInvoker.Call(call);
        }

        using (var flag = new AutomationFlag(true))
        {
          if (this.IsValid)
          {
            IPictureInternal instance = this;
            return instance.Visible;
          }
          else
          {
            throw new COMException("Object is invalid.");
          }
        }
      }

      set
      {
        if (m_STAInvoker.InvokeRequired)
        {
          STAInvoker.STACallWrapperVoid<bool> call = (STAInvoker.STACallWrapperVoid<bool>)Delegate.CreateDelegate(
            typeof(STAInvoker.STACallWrapperVoid<bool>), this, "torneTec.Visualization.Automation.IViPicture.set_Visible");
          m_STAInvoker.Call(call, value);
          return;
        }

        using (var flag = new AutomationFlag(true))
        {
          if (this.IsValid)
          {
            IPictureInternal instance = this;
            instance.Visible = value;
          }
          else
          {
            throw new COMException("Object is invalid.");
          }
        }
      }
    }

    #region IPictureInternal implementation
    /// <summary>
    /// Defaults to true, and version-1 data keeps this default until OnEndCreating reads the old
    /// image's IsResourceBitmap.
    /// </summary>
    bool embedded = true;
    bool IPictureInternal.Embedded
    {
      get { return Embedded; }
      set { Embedded = value; }
    }

    string IPictureInternal.Path
    {
      get { return PicturePath; }
      set
      {
        PicturePath = value;
        // Raised on every set through this interface, even when the path is unchanged and
        // PicturePath itself raised nothing.
        OnPropertyChanged("Visible");
      }
    }

    PictureStyleConstants IPictureInternal.Style
    {
      get { return Style; }
      set { Style = value; }
    }

    bool IPictureInternal.Visible
    {
      get { return Visible; }
      set { Visible = value; }
    }
    #endregion

    /// <summary>
    /// Initialize a new instance of the PlotterPicture class.
    /// </summary>
    /// <param name="background">The plotter color manager.</param>
    public PlotterPicture(PlotterColorManager background)
    {
      // Creates no element; visible starts false, so no picture is drawn until Visible is set true
      // with an existing file.
      plotterColorManager = background;
    }

    /// <summary>
    /// Constructor for deserialization.
    /// Deserializes the specified data as a PlotterPicture.
    /// </summary>
    /// <param name="info">The serialization info.</param>
    /// <param name="context">The streaming context.</param>
    protected PlotterPicture(SerializationInfo info, StreamingContext context)
    {
      // GetInt32 throws when the key is absent. Version 1 stores only the color manager, and any
      // other number is read with the version-2 keys that GetObjectData writes.
      if (info.GetInt32("PlotterPictureVersion") == 1)
      {
        plotterColorManager = info.GetValue<PlotterColorManager>("PlotterColorManager");
        migratingOldPlotter = true;
      }
      else
      {
        plotterColorManager = info.GetValue<PlotterColorManager>("PlotterColorManager");
        embedded = info.GetBoolean("Embedded");
        // The restored element is not hooked to SizeChanged here; OnEndCreating subscribes it
        // after loading.
        backgroundElement = info.GetValue<ContainerElementPostProcessing>("BackgroundElement");
        visible = info.GetBoolean("Visible");
        picturePath = info.GetString("PicturePath");
      }
    }

    #region Private Methods
    /// <summary>
    /// Keeps the picture covering the chart area: each resize copies the new position onto the
    /// element. Subscribed in InitBackgroundElement and OnEndCreating.
    /// </summary>
    void ChartContainer_SizeChanged(ChartContainer sender, PositionChangedEventArgs e)
    {
      if (backgroundElement != null)
      {
        backgroundElement.Position = e.NewPosition;
      }
    }

    /// <summary>
    /// Does nothing without an element; otherwise unhooks the resize handler, releases the image
    /// and element, and nulls the field so the next UpdatePictureState builds a fresh one.
    /// </summary>
    void DisposePicture()
    {
      if (backgroundElement != null)
      {
        // Requires plotterColorManager and its XyPlot to be set whenever an element exists.
        var chartContainer = plotterColorManager.XyPlot.ChartContainer;
        if (chartContainer != null)
        {
          chartContainer.SizeChanged -= ChartContainer_SizeChanged;
        }

        backgroundElement.BaseStyle.Image.ResourceIdentifier = string.Empty;
        backgroundElement.BaseStyle.Image.Dispose();
        backgroundElement.Dispose();
        backgroundElement = null;
      }
    }

    /// <summary>
    /// Compares the lowered extension, with its leading dot as Path.GetExtension returns it,
    /// against six formats: ".PNG" passes as ".png", while ".gif" or an empty extension returns
    /// false.
    /// </summary>
    bool FileExtensionSupported(string extension)
    {
      bool result = false;
      if (!string.IsNullOrEmpty(extension))
      {
        extension = extension.ToLower();
        if (extension == ".jpg" || extension == ".jpeg" || extension == ".bmp" ||
            extension == ".ico" || extension == ".tif" || extension == ".png")
        {
          result = true;
        }
      }
      return result;
    }

    /// <summary>
    /// Between Lock and Unlock, adds a transparent element over the chart client area and moves it
    /// to the bottom of the visual elements so plot content draws above it. Without a container the
    /// field stays null.
    /// </summary>
    void InitBackgroundElement()
    {
      var chartContainer = plotterColorManager.XyPlot.ChartContainer;
      if (chartContainer != null)
      {
        chartContainer.Lock();
        backgroundElement = new ContainerElementPostProcessing(chartContainer, chartContainer.ChartClientPosition);
        backgroundElement.BaseStyle.BackColor = System.Drawing.Color.Transparent;
        chartContainer.VisualElements.MoveToBottom(backgroundElement);
        chartContainer.SizeChanged += ChartContainer_SizeChanged;
        chartContainer.Unlock();
      }
    }

    void SetModified()
    {
      // Null-conditional because Dispose clears the color manager while the object may still be
      // used.
      plotterColorManager?.SetModified();
    }

    /// <summary>
    /// Checked in order. If hidden or the file is missing, the element goes but the path stays. If
    /// the file exists with an unsupported extension, e.g. "logo.gif", the element goes and the
    /// path is reset to empty without a change notification. Otherwise the element is created if
    /// needed and pointed at the file.
    /// </summary>
    void UpdatePictureState()
    {
      if (visible == false ||
          File.Exists(picturePath) == false)
      {
        DisposePicture();
        return;
      }

      var fileExtension = Path.GetExtension(picturePath);
      if (FileExtensionSupported(fileExtension) == false)
      {
        DisposePicture();
        picturePath = string.Empty;
        return;
      }

      if (backgroundElement == null)
      {
        InitBackgroundElement();
      }

      // Checked again because InitBackgroundElement leaves the field null when the plot has no
      // chart container.
      if (backgroundElement != null)
      {
        backgroundElement.BaseStyle.Image.ResourceIdentifier = picturePath;
        backgroundElement.BaseStyle.Image.ImageDrawingEnabled = true;
        // Embedding follows the Embedded property each time the state is refreshed, which is why
        // the Embedded setter calls this method.
        backgroundElement.BaseStyle.Image.IsResourceBitmap = Embedded;
      }
    }
    #endregion

    /// <summary>
    /// Called when a property has changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Gets or sets a value indicating whether the image is embedded in the XYPlotter configuration.
    /// </summary>
    [SortOrder(-300)]
    [HelpID(503320648)] //PictureEmbedded
    [DependencyInvokeBinding("Visible", true)]
    [InstrumentFundamentalsDescription("INSTRFUNDAMENTALS_DESCRIPTION_PICTUREEMBEDDED")]
    [InstrumentFundamentalsDisplayName("INSTRFUNDAMENTALS_DISPLAYNAME_PICTUREEMBEDDED")]
    public bool Embedded
    {
      get
      {
        return embedded;
      }

      set
      {
        // Only a real change refreshes and notifies. The refresh runs before PropertyChanged so
        // listeners see the updated element.
        if (embedded != value)
        {
          embedded = value;
          UpdatePictureState();
          OnPropertyChanged("Embedded");
          SetModified();
        }
      }
    }

    /// <summary>
    /// Gets or sets the picture path.
    /// </summary>
    [SortOrder(200)]
    [HelpID(503320618)] //PicturePath
    [DependencyInvokeBinding("Visible", true)]
    [InstrumentFundamentalsDescription("INSTRFUNDAMENTALS_DESCRIPTION_PICTUREPATH")]
    [InstrumentFundamentalsDisplayName("INSTRFUNDAMENTALS_DISPLAYNAME_PICTUREPATH")]
    [Editor(typeof(PictureFileDialogUITypeEditor), typeof(UITypeEditor))]
    public string PicturePath
    {
      get
      {
        return picturePath;
      }

      set
      {
        if (picturePath != value)
        {
          picturePath = value;
          // The refresh may reset picturePath to empty for an unsupported extension, so the getter
          // can return empty right after a non-empty set.
          UpdatePictureState();
          OnPropertyChanged("PicturePath");
          SetModified();
        }
      }
    }

    /// <summary>
    /// Gets or sets the picture style.
    /// </summary>
    [Browsable(false)]
    public PictureStyleConstants Style
    {
      get { return style; }
      set
      {
        // Undefined enum values are dropped silently. The value changes no drawing and is not
        // among the keys GetObjectData writes.
        if (style != value && Enum.IsDefined(typeof(PictureStyleConstants), value))
        {
          style = value;
          SetModified();
        }
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the image is visible.
    /// </summary>
    [SortOrder(300)]
    [HelpID(503320620)] //PictureVisible
    [InstrumentFundamentalsDescription("INSTRFUNDAMENTALS_DESCRIPTION_PICTUREVISIBLE")]
    [InstrumentFundamentalsDisplayName("INSTRFUNDAMENTALS_DISPLAYNAME_PICTUREVISIBLE")]
    public bool Visible
    {
      get
      {
        return visible;
      }
      set
      {
        if (visible != value)
        {
          visible = value;
          // Setting true with an existing supported file creates the element; setting false
          // disposes it while keeping the path.
          UpdatePictureState();
          OnPropertyChanged("Visible");
          SetModified();
        }
      }
    }

    #region ISerializable implementation
    /// <summary>
    /// Serializes the object.
    /// </summary>
    /// <param name="info">The serialization info.</param>
    /// <param name="context">The streaming context.</param>
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      // The version number and every key name must stay in step with the deserialization
      // constructor, which branches on this version.
      info.AddValue("PlotterPictureVersion", 2);
      info.AddValue("PlotterColorManager", plotterColorManager, typeof(PlotterColorManager));
      info.AddValue("Embedded", embedded);
      // May be null when no picture is shown; the constructor then restores a null element.
      info.AddValue("BackgroundElement", backgroundElement, typeof(ContainerElementPostProcessing));
      info.AddValue("Visible", visible);
      info.AddValue("PicturePath", picturePath, typeof(string));
    }
    #endregion

    #region IDisposable implementation
    public void Dispose()
    {
      // Only detaches the color manager; afterwards IsValid is false, so COM accessors throw and
      // SetModified does nothing.
      plotterColorManager = null;
    }
    #endregion

    #region Internal Methods
    /// <summary>
    /// Called when a deserializing configuration is completed.
    /// </summary>
    public void OnEndCreating()
    {
      // Must run after deserialization. In version-1 data the picture settings sit on the old
      // PlotChartContainer image, which is read here.
      if (migratingOldPlotter)
      {
        // When any link is missing, the defaults stay: path null, embedded true, visible false.
        if (plotterColorManager?.XyPlot?.PlotChartContainer?.BaseStyle?.Image != null)
        {
          picturePath = plotterColorManager.XyPlot.PlotChartContainer.BaseStyle.Image.ResourceIdentifier;
          embedded = plotterColorManager.XyPlot.PlotChartContainer.BaseStyle.Image.IsResourceBitmap;
          visible = plotterColorManager.XyPlot.PlotChartContainer.BaseStyle.Image.ImageDrawingEnabled;
          // The old container's image is disposed and removed so only the new background element
          // draws the picture.
          plotterColorManager.XyPlot.PlotChartContainer.BaseStyle.Image.Dispose();
          plotterColorManager.XyPlot.PlotChartContainer.BaseStyle.Image = null;
        }

        // Runs even when no old image was found; with visible false it only clears any element.
        UpdatePictureState();
        migratingOldPlotter = false;
      }
      else if (backgroundElement != null)
      {
        // A loaded element follows resizes again; the container's handlers are not saved with it.
        plotterColorManager.XyPlot.ChartContainer.SizeChanged += ChartContainer_SizeChanged;
      }
    }

    /// <summary>
    /// Called when a property has changed.
    /// </summary>
    /// <param name="propertyName">The changed property name.</param>
    protected internal void OnPropertyChanged(string propertyName)
    {
      // Invoked on the calling thread; with no subscribers the null-conditional skips it.
      PropertyChanged?.Invoke(this,new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Active shows the picture on a transparent back color; inactive fills the element with the
    /// instrument's disabled background color. Without an element there is nothing to change.
    /// </summary>
    internal void SetActiveState(bool activeState)
    {
      if (backgroundElement != null)
      {
        backgroundElement.BaseStyle.BackColor = activeState
                                                ? Color.Transparent
                                                : plotterColorManager.XyPlot.Instrument.ColorProvider.BackgroundDisabledUnsel;
      }
    }
    #endregion

    #region Internal Properties
    [Browsable(false)]
    internal bool IsValid
    {
      get
      {
        // False when Dispose has cleared the color manager; otherwise the manager's own validity
        // decides.
        return plotterColorManager?.IsValid ?? false;
      }
    }
    #endregion
  }
}
