/*
 * Holds a fixed number of trend series for one chart, plus its axis bounds, raising ReactiveUI
 * change notifications for each. Series are filled from JSON history or from ready-made points.
 * JSON points are normalized, bad points become NaN gaps, and times are converted to local time
 * and sorted. Every collection change recomputes IsChartVisible. SetChartScale validates the y
 * bounds and derives the major step through ChartFormattingHelper, and Dispose detaches the
 * collection handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using MvvmHelpers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.ViewModels;
using Plugin.Connectivity.Abstractions;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels.Common
{
	public class ChartViewModel: DisposableReactiveObject
	{
		/// <summary>
		/// Tolerance used both to reject near-zero y spans and to treat a new scale as equal to the
		/// current one.
		/// </summary>
		const double DeltaVEpsilon = 0.0000001;

		DateTime? _xAxisMin;
		DateTime? _xAxisMax;
		double? _yAxisMin;
		double? _yAxisMax;
		double _yAxisMajorStep;
		bool _isChartVisible = true;

		public ChartViewModel(int numberOfLines)
		{
			// Zero lines gives an empty array; IsChartVisible then stays at its initial true
			// because no handler ever fires.
			if (numberOfLines < 0)
			{
				throw new ArgumentOutOfRangeException("numberOfLines should not be negative");
			}

			ChartHistories = new ObservableRangeCollection<TrendViewModel>[numberOfLines];

			for (var i = 0; i < numberOfLines; ++i)
			{
				var chartHistory = new ObservableRangeCollection<TrendViewModel>();
				ChartHistories[i] = chartHistory;
				chartHistory.CollectionChanged += ChartTrendCollectionChanged;
			}
		}

		void ChartTrendCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The chart is visible while any series has a point, and hidden only once every series
			// is empty.
			foreach(var chartHistory in ChartHistories)
			{
				if(chartHistory.Any())
				{
					IsChartVisible = true;
					return;
				}
			}

			IsChartVisible = false;
		}

		public ObservableRangeCollection<TrendViewModel>[] ChartHistories { get; private set; }

		public bool IsChartVisible
		{
			get { return _isChartVisible; }
			set { this.RaiseAndSetIfChanged(ref _isChartVisible, value); }
		}

		public DateTime? XAxisMin
		{
			get { return _xAxisMin; }
			private set { this.RaiseAndSetIfChanged(ref _xAxisMin, value); }
		}

		public DateTime? XAxisMax 
		{ 
			get { return _xAxisMax; }
			private set { this.RaiseAndSetIfChanged(ref _xAxisMax, value); }
		}

		public double? YAxisMin 
		{ 
			get { return _yAxisMin; }
			private set { this.RaiseAndSetIfChanged(ref _yAxisMin, value); }
		}

		public double? YAxisMax
		{
			get { return _yAxisMax; }
			private set { this.RaiseAndSetIfChanged(ref _yAxisMax, value); }
		}

		public double YAxisMajorStep 
		{ 
			get { return _yAxisMajorStep; }
			private set { this.RaiseAndSetIfChanged(ref _yAxisMajorStep, value); }
		}

		public void SetChartData(int chartIndex, JArray jsonHistoryData)
		{
			// Negative indexes pass this check and fail at the array access instead.
			if (chartIndex >= ChartHistories.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(chartIndex));
			}

			// Null or empty data returns before clearing, so the series keeps its previous points.
			if (jsonHistoryData == null || jsonHistoryData.Count == 0)
			{
				return;
			}

			// Clearing can briefly mark the chart hidden; the Reset raised when points are added
			// recomputes visibility.
			ClearChartTrend(chartIndex);
			TransformDataHistory(jsonHistoryData, ChartHistories[chartIndex]);
		}

		public void SetChartData(int chartIndex, IEnumerable<TrendViewModel> historyData)
		{
			if (chartIndex >= ChartHistories.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(chartIndex));
			}

			if (historyData == null || !historyData.Any())
			{
				return;
			}

			ClearChartTrend(chartIndex);
			ChartHistories[chartIndex].AddRange(historyData, NotifyCollectionChangedAction.Reset);
		}

		public void ClearAllChartTrends()
		{
			foreach(var chartHistory in ChartHistories)
			{
				chartHistory.Clear();
			}
		}

		public void ClearChartTrend(int chartIndex)
		{
			if (chartIndex >= ChartHistories.Length)
			{
				throw new ArgumentOutOfRangeException(nameof(chartIndex));
			}

			ChartHistories[chartIndex].Clear();
		}

		public void SetChartXAxisMin(DateTime? xAxisMin)
		{
			if (xAxisMin.HasValue)
			{
				XAxisMin = xAxisMin.Value;
			}
			else
			{
				XAxisMin = null;
			}
		}

		public void SetChartXAxisMax(DateTime? xAxisMax)
		{
			if (xAxisMax.HasValue)
			{
				XAxisMax = xAxisMax.Value;
			}
			else
			{
				XAxisMax = null;
			}
		}

		public void SetChartXAxis(DateTime? xAxisMin, DateTime? xAxisMax)
		{
			SetChartXAxisMin(xAxisMin);
			SetChartXAxisMax(xAxisMax);
		}

		public void SetChartScale(double? min, double? max)
		{
			// A missing bound clears both bounds and sets the step to 0.
			if (!min.HasValue || !max.HasValue)
			{
				YAxisMax = null;
				YAxisMin = null;
                YAxisMajorStep = 0;
				return;
			}

			if(min > max)
			{
				throw new ArgumentException(string.Format("The min:{0} should be less than max: {1}", min, max));
			}

			// A span within the tolerance, such as 5 to 5.00000005, is rejected.
			if (Math.Abs(max.Value - min.Value) <= DeltaVEpsilon)
			{
				throw new ArgumentException(string.Format("The difference between {0} and {1} results in a value less then the {2} threshold", min, max, DeltaVEpsilon));
			}

			// A scale equal to the current one within tolerance raises no notifications, so 0 to
			// 100 followed by 0.00000005 to 100 changes nothing.
			if (IsRawScaleEqualToCurrentScale(max.Value, min.Value))
			{
				return;
			}

			YAxisMax = max;
			YAxisMin = min;
			// The step is a fifth of the span, so 0 to 50 gives ticks every 10.
			YAxisMajorStep = ChartFormattingHelper.ComputeYAxisMajorStep(YAxisMax.Value, YAxisMin.Value);
		}

		private bool IsRawScaleEqualToCurrentScale(double rawScaleMax, double scaleMinimum)
        {
            if(!YAxisMax.HasValue || !YAxisMin.HasValue)
            {
				return false;
            }

			// Counts as equal only when a current scale exists and both bounds are within the
			// tolerance.
			if (Math.Abs(YAxisMax.Value - rawScaleMax) <= DeltaVEpsilon)
			{
				return Math.Abs(YAxisMin.Value - scaleMinimum) <= DeltaVEpsilon;
			}

			return false;
		}

		private void TransformDataHistory(JArray source, ObservableRangeCollection<TrendViewModel> destination)
		{
			try
			{
				if (source == null)
				{
					return;
				}

				//Handle the numbers with comma in the source
				foreach (var jToken in source)
				{
					// Comma decimals are rewritten with a dot before deserialization; a token
					// without a value field throws here, and the whole batch is reported instead
					// of loaded.
					var str = jToken["value"].ToString();
					if (!str.Contains(","))
						continue;
					else
					{
						jToken["value"] = str.Replace(',', '.');
					}
				}

				var sourceList = source.ToObject<IEnumerable<ValueTimeStamp>>().ToList();
				if (sourceList.Any())
				{
					var localHistoryList = new List<TrendViewModel>();
					foreach (var sourceItem in sourceList)
					{
						var isFailure = false;
						// A missing timestamp or value, failure or undefined quality, or a
						// DateTime.MinValue time turns the point into a NaN gap rather than
						// dropping it.
						if (!sourceItem.Timestamp.HasValue || !sourceItem.Value.HasValue)
						{
							isFailure = true;
						}

						var utc = sourceItem.Timestamp.AsUtcDateTime();
						if (sourceItem.Quality.ToLower().Equals("undefined") || sourceItem.Quality.ToLower().Equals("failure")
							|| utc == DateTime.MinValue)
						{
							isFailure = true;
						}

						var value = isFailure ? double.NaN : sourceItem.Value.Value;
						var local = utc.ToLocalTime();
						localHistoryList.Add(
							new TrendViewModel
							{
								Timestamp = local,
								Value = value
							});
					}

					// Points are sorted by local time and added with a single Reset notification;
					// an empty array adds nothing.
					localHistoryList = localHistoryList.OrderBy(x => x.Timestamp).ToList();
					destination.AddRange(localHistoryList, NotifyCollectionChangedAction.Reset);
				}
			}
			catch (Exception ex)
			{
				ex.Report<ParameterDetailsViewModel>(nameof(TransformDataHistory), "catching exception in " + nameof(ParameterDetailsViewModel) + "/" + nameof(TransformDataHistory));
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Detaching the handlers stops the collections from holding references to this view
			// model.
			foreach (var chartHistory in ChartHistories)
			{
				chartHistory.CollectionChanged -= ChartTrendCollectionChanged;
			}

			base.Dispose(disposing);
		}
	}
}
