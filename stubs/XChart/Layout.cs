// Stand-in for the host's chart library: the layout of elements from their alignment slots. Written from what the XY plotter calls.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace torneTec.Visualization.Instruments.XChart
{
    /// <summary>
    /// Places the elements of a container inside its area from their Alignment slots (elements with
    /// OwnPositionHandling keep the Position they were given). Slots that refer to other elements
    /// are resolved in a second pass, once those have their place.
    /// </summary>
    internal static class ChartLayout
    {
        private static Graphics measureGraphics;

        /// <summary>A graphics for measuring text outside of painting.</summary>
        public static Graphics MeasureGraphics => measureGraphics ?? (measureGraphics = Graphics.FromImage(new Bitmap(1, 1)));

        /// <summary>
        /// *ToInstrument and element slots refer to the area; From*/To* offsets to the inner area (the data
        /// area of a plot, else the area).
        /// </summary>
        public static void Arrange(VisualElementCollection elements, Rectangle area, ContainerElementPostProcessing plot = null)
        {
            List<BaseElement> list = elements.ToList();
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (BaseElement element in list)
                {
                    if (!element.OwnPositionHandling)
                    {
                        element.Position = Resolve(element, area, plot?.DataArea ?? area);
                    }
                }
            }

            foreach (BaseElement element in list)
            {
                (element as ContainerElement)?.ArrangeChildren();
            }
        }

        private static Rectangle Resolve(BaseElement element, Rectangle area, Rectangle inner)
        {
            Size preferred = element.GetPreferredSize();
            ElementAlignment a = element.Alignment;
            int? left = null, top = null, right = null, bottom = null, width = null, height = null;
            foreach (AlignmentDataElement slot in new[] { a.Left, a.Top, a.Right, a.Bottom, a.Width, a.Height })
            {
                if (slot == null)
                {
                    continue;
                }

                Rectangle other = slot.Element?.Position ?? Rectangle.Empty;
                switch (slot.AlignmentType)
                {
                    case AlignmentType.LeftToInstrument: left = area.Left; break;
                    case AlignmentType.TopToInstrument: top = area.Top; break;
                    case AlignmentType.RightToInstrument: right = area.Right; break;
                    case AlignmentType.BottomToInstrument: bottom = area.Bottom; break;
                    case AlignmentType.BottomToIContainerElement: bottom = other.Top; break;
                    case AlignmentType.RightToIContainerElement: left = other.Right; break;
                    case AlignmentType.FromLeft: left = inner.Left + slot.Value; break;
                    case AlignmentType.FromRight: right = inner.Right + slot.Value; break;
                    case AlignmentType.FromBottom: bottom = inner.Bottom - slot.Value; break;
                    case AlignmentType.FromToTopOf: top = other.Top + 2; break;
                    case AlignmentType.ToRight: right = inner.Right - 4; break;
                    case AlignmentType.ToTop: top = inner.Top + 4; break;
                    case AlignmentType.Width:
                    case AlignmentType.FromParent:
                    case AlignmentType.FixedWidth:
                        width = preferred.Width;
                        break;
                    case AlignmentType.Height:
                    case AlignmentType.Fixed:
                    case AlignmentType.FixedHeight:
                        height = preferred.Height;
                        break;
                }
            }

            Rectangle current = element.Position;
            int x = left ?? (right.HasValue ? right.Value - (width ?? preferred.Width) : current.Left);
            int w = width ?? (right.HasValue && left.HasValue ? right.Value - x : preferred.Width);
            int y = top ?? (bottom.HasValue ? bottom.Value - (height ?? preferred.Height) : current.Top);
            int h = height ?? (bottom.HasValue && top.HasValue ? bottom.Value - y : preferred.Height);
            return new Rectangle(x, y, System.Math.Max(0, w), System.Math.Max(0, h));
        }
    }
}
