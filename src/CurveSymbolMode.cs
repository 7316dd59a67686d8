namespace torneTec.Visualization.Instruments.XYPlotter
{    
    using torneTec.Common.PropertyGrid;
        
    /// <summary>
    /// Indicates, how the cannotation marker should be shown.
    /// </summary>
    public enum CurveSymbolMode
    {
        /// <summary>
        /// Indicates, that a cannotation marker should be shown as icon.
        /// </summary>
        [LocalizableEnumDescription("Enum_CurveSymbolMode_IconsOnly", "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", "XYPlotter")]
        IconsOnly,

        /// <summary>
        /// Indicates, that a cannotation marker should be shown in an legend.
        /// </summary>
        [LocalizableEnumDescription("Enum_CurveSymbolMode_Legend", "torneTec.Visualization.Instruments.XYPlotter.Properties.Resources", "XYPlotter")]
        Legend
    }
}
