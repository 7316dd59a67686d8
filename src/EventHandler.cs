namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Definition of a generic event handler with a typed sender.
    /// </summary>
    /// <param name="sender">Sender object.</param>
    /// <param name="e">Event arguments.</param>
    public delegate void EventHandler<in TSender, in TEventArgs>(TSender sender, TEventArgs e)
        where TSender : class where TEventArgs : System.EventArgs;
}
