// Stand-in for the host's navigator tree model: the display elements of a node and the command base. Written from what the XY plotter calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Navigator
{
    /// <summary>The state the host tree passes when it paints a node's elements.</summary>
    [Flags]
    public enum NavigatorItemState
    {
        None = 0,
        Selected = 1,
        Alert = 2,
    }

    /// <summary>One piece of a node's line (image or text). The host tree sets Bounds, then calls Draw.</summary>
    public abstract class NavigatorItemElement
    {
        /// <summary>Where the host tree placed the element.</summary>
        public Rectangle Bounds { get; set; }

        public string ToolTipText { get; set; }

        /// <summary>The width in pixels the element asks for.</summary>
        public abstract int NecessaryWidth { get; }

        public abstract void Draw(Graphics g, NavigatorItemState state);
    }

    /// <summary>An image (16 pixels wide), with an optional alert mark while the node is in alert.</summary>
    public class NavigatorItemImageElement : NavigatorItemElement
    {
        public NavigatorItemImageElement()
        {
        }

        public NavigatorItemImageElement(Image image, string toolTip)
        {
            this.Image = image;
            this.ToolTipText = toolTip;
        }

        public Image Image { get; set; }

        public bool EnableAlertOverlay { get; set; }

        public override int NecessaryWidth => 16;

        public override void Draw(Graphics g, NavigatorItemState state)
        {
            Rectangle r = this.Bounds;
            if (this.Image != null)
            {
                g.DrawImage(this.Image, r);
            }

            if (this.EnableAlertOverlay && state.HasFlag(NavigatorItemState.Alert))
            {
                int size = Math.Max(4, Math.Min(r.Width, r.Height) / 2);
                Rectangle mark = new Rectangle(r.Right - size, r.Bottom - size, size - 1, size - 1);
                g.FillEllipse(Brushes.Red, mark);
                g.DrawLine(Pens.White, mark.Left + mark.Width / 2, mark.Top + 1, mark.Left + mark.Width / 2, mark.Bottom - 2);
            }
        }
    }

    /// <summary>A line of text.</summary>
    public class NavigatorItemTextElement : NavigatorItemElement
    {
        public NavigatorItemTextElement()
            : this(string.Empty, string.Empty)
        {
        }

        public NavigatorItemTextElement(string text, string toolTip)
        {
            this.Text = text;
            this.ToolTipText = toolTip;
        }

        public virtual string Text { get; set; }

        public override int NecessaryWidth => TextRenderer.MeasureText(this.Text ?? string.Empty, Control.DefaultFont).Width;

        public override void Draw(Graphics g, NavigatorItemState state)
        {
            Color color = state.HasFlag(NavigatorItemState.Selected) ? SystemColors.HighlightText : SystemColors.ControlText;
            TextRenderer.DrawText(g, this.Text ?? string.Empty, Control.DefaultFont, this.Bounds, color,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }

    /// <summary>A command the host tree offers for a node (context menu).</summary>
    public abstract class NavigatorCommand
    {
        protected NavigatorCommand(string text)
        {
            this.Text = text;
        }

        public string Text { get; }

        public virtual bool IsEnabled => true;

        public abstract void Execute();
    }
}
