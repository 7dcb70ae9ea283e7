/*
 * Holds ready-made collections for DvSciChart's XAxis, YAxis and LineSeries properties:
 * single-axis presets that toggle the X axis or Y labels, a Y-axis line style, and one, two or
 * three line series with fixed stroke colours and thickness 2. The fields are static and not
 * readonly, and each is initialised once, so every chart assigned a preset gets the same
 * collection and the same element objects, and a change made through one chart shows in all of
 * them.
 */
using Velledex.DeltaVMobile.Infrastructure;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    static class DvSciChartPropSettings
    {
        #region XAxis Collections

        /// <summary>
        /// The two X-axis presets differ only in ShowXAxis, and each holds exactly one axis.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<DvSciChartXAxis> XAxisShowXAxisFalse = new System.Collections.ObjectModel.ObservableCollection<DvSciChartXAxis>
        {
            new DvSciChartXAxis
            {
                ShowXAxis = false
            }
        };

        public static System.Collections.ObjectModel.ObservableCollection<DvSciChartXAxis> XAxisShowXAxisTrue = new System.Collections.ObjectModel.ObservableCollection<DvSciChartXAxis>
        {
            new DvSciChartXAxis
            {
                ShowXAxis = true
            }
        };

        #endregion

        #region YAxis Collections

        public static System.Collections.ObjectModel.ObservableCollection<DvSciChartYAxis> YAxisShowLabelsFalse = new System.Collections.ObjectModel.ObservableCollection<DvSciChartYAxis>
        {
            new DvSciChartYAxis
            {
                ShowLabels = false,
            }
        };

        /// <summary>
        /// Sets only the axis line thickness (1) and colour; every other DvSciChartYAxis setting
        /// keeps its default.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<DvSciChartYAxis> YAxisLineConfig = new System.Collections.ObjectModel.ObservableCollection<DvSciChartYAxis>
        {
            new DvSciChartYAxis
            {
                LineThickness = 1f,
                LineColor = Color.FromHex("#CACACA")
            }
        };

        #endregion

        #region Line Series

        public static System.Collections.ObjectModel.ObservableCollection<DvSciChartLineSeries> SingleLineSeries = new System.Collections.ObjectModel.ObservableCollection<DvSciChartLineSeries>
        {
            new DvSciChartLineSeries
            {
                StrokeColor = Color.FromHex("#0f4b89"),
                StrokeThickness = 2.0f
            }
        };

        /// <summary>
        /// Entries are in series order, and the first reuses SingleLineSeries' colour, so the first
        /// line keeps its colour when a second is added.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<DvSciChartLineSeries> DoubleLineSeries = new System.Collections.ObjectModel.ObservableCollection<DvSciChartLineSeries>
        {
            new DvSciChartLineSeries
            {
                StrokeColor = Color.FromHex("#0f4b89"),
                StrokeThickness = 2.0f
            },
            new DvSciChartLineSeries
            {
                StrokeColor = Color.FromHex("#000000"),
                StrokeThickness = 2.0f
            }
        };

        /// <summary>
        /// The first and last colours match DoubleLineSeries, with a third colour inserted in the
        /// middle.
        /// </summary>
        public static System.Collections.ObjectModel.ObservableCollection<DvSciChartLineSeries> TripleLineSeries = new System.Collections.ObjectModel.ObservableCollection<DvSciChartLineSeries>
        {
            new DvSciChartLineSeries
            {
                StrokeColor = Color.FromHex("#0f4b89"),
                StrokeThickness = 2.0f
            },
            new DvSciChartLineSeries
            {
                StrokeColor = Color.FromHex("#23c578"),
                StrokeThickness = 2.0f
            },
            new DvSciChartLineSeries
            {
                StrokeColor = Color.FromHex("#000000"),
                StrokeThickness = 2.0f
            }
        };

        #endregion
    }
}
