/*
 * Plain settings holder for a chart point marker: fill and stroke colours, stroke thickness, width
 * and height.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class DvSciChartMarker
    {
        public Color FillColor { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double StrokeThickness { get; set; }
        public Color StrokeColor { get; set; }
    }
}
