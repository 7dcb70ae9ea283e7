/*
 * Opens each detail page in demo mode through the navigation helpers, waits for the page's load to
 * fill a label with known demo text, then checks that labels, lists and the chart hold the same
 * objects as the page's view model. Every test starts the demo before building a view model by id,
 * so the loads read demo data. The private helpers find controls by AutomationId and raise clicks
 * on the main thread. The last test drives the chart filter page end to end and checks that the
 * chosen span lands only on the page it was opened from.
 */
using System;
using System.Linq;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities.Realm;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.Common;
using Velledex.DeltaVMobile.Views;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    /// <summary>
    /// The detail pages pushed through the navigation service as the app does, with demo data.
    /// </summary>
    public class DetailPagesTests
    {
        [Fact]
        public void AnnunciatedAlarmDetailsPageOpensBoundToItsViewModel()
        {
            DemoTests.StartDemo();
            var page = DemoTests.Open<AnnAlarmDetailsPage>(DemoTests.ViewModel<AnnAlarmDetailsViewModel>(2));
            // The asserts read labels that the asynchronous load fills, so the test first waits
            // for one known value; asserting straight after Open could read empty text.
            AndroidHost.WaitFor(() => Text(page, "LblTagAndAlarmDisplay") == "FIC350112 - HI");

            Assert.Equal("Burner fuel gas flow control", page.Title);
            Assert.Equal("Jordan Reyes", Text(page, "LblClaimedByUsername"));
            // Compared with the view model's own countdown text rather than a fixed string, so
            // only the binding is checked.
            Assert.Equal(page.ViewModel.TimeInCountDownDisplay, Text(page, "LblTimeInValueCountDown"));
            ChartIsBound(page, page.ViewModel.ChartVm, page.ViewModel.CustomChartFilterVm);
        }

        [Fact]
        public void SuppressedAlarmDetailsPageOpensBoundToItsViewModel()
        {
            DemoTests.StartDemo();
            var page = DemoTests.Open<SupAlarmDetailsPage>(DemoTests.ViewModel<SupAlarmDetailsViewModel>(6));
            AndroidHost.WaitFor(() => Text(page, "LblTagAndAlarmDisplay") == "TI-10-111 - HI_HI");

            Assert.Equal("44m ago", Text(page, "LblTimeSuppressedValueCountDown"));
            ChartIsBound(page, page.ViewModel.ChartVm, page.ViewModel.CustomChartFilterVm);
        }

        [Fact]
        public void ParameterDetailsPageOpensBoundToItsViewModel()
        {
            DemoTests.StartDemo();
            var viewModel = DemoTests.ViewModel<ParameterDetailsViewModel>(6);
            var page = DemoTests.Open<ParameterDetailsPage>(viewModel);
            // The wait is on the view model here, on the third process entry, which the label and
            // value asserts below read last.
            AndroidHost.WaitFor(() => viewModel.ProcessDatas[2].Label == "OUT");

            Assert.Equal("Fuel Flow", page.Title);
            Assert.Equal("Process Control:Boiler 1/Combustion/FIC350112", Text(page, "LblTagPath"));
            Assert.Equal(new[] { "PV", "SP", "OUT" }, new[] { "LblProcessLabel1", "LblProcessLabel2", "LblProcessLabel3" }.Select(x => Text(page, x)));
            Assert.Equal(viewModel.ProcessDatas[0].Value, Text(page, "LblProcessValue1"));
            // Assert.Same requires the list to show the view model's own collection, not a copy,
            // so later changes to that collection reach the list.
            Assert.Same(viewModel.ParameterConditions, page.FindByName<ListView>("ConditionsList").ItemsSource);
            Assert.Same(viewModel.ParametersAlarmsAndTimeNew, page.FindByName<ListView>("AlarmsList").ItemsSource);
            // The chart's third line is bound to the third history, as ChartIsBound checks the
            // first line against the first history.
            Assert.Same(viewModel.ChartVm.ChartHistories[2], page.FindByName<DvSciChart>("Chart").LinePoints3);
            ChartIsBound(page, viewModel.ChartVm, viewModel.CustomChartFilterVm);
        }

        [Fact]
        public void ChartFilterApplyHandsTheChosenSpanBackToThePageItCameFrom()
        {
            DemoTests.StartDemo();
            var viewModel = DemoTests.ViewModel<ParameterDetailsViewModel>(2);
            var page = DemoTests.Open<ParameterDetailsPage>(viewModel);
            // Waiting for the load to finish keeps the settings click from racing the first chart
            // fill.
            AndroidHost.WaitFor(() => !viewModel.ShowLoading);

            Click(DemoTests.Descendants<Button>(page).Single(x => x.AutomationId == "ImageSettings"));
            var filter = DemoTests.Shown<ChartFilterPage>();
            var start = DateTime.Today.AddDays(-1).AddHours(6);
            // The answers are queued in the order the picker asks for them, date then time. For
            // example, if today is the 10th, start is the 9th at 06:00.
            FormsPlatform.QueueAnswer(start.ToString("yyyy-MM-dd"));
            FormsPlatform.QueueAnswer(start.ToString("HH:mm"));
            Click(DemoTests.Descendants<DateTimePicker>(filter).Single());
            // A 4-hour duration from a 06:00 start gives an end of 10:00, which the asserts below
            // expect.
            Click(DemoTests.Descendants<ChartFilterDurationButton>(filter).Single(x => x.Duration == 4));
            Click(DemoTests.Descendants<Button>(filter).Single(x => x.AutomationId == "BtnApply"));

            AndroidHost.WaitFor(() => viewModel.CustomChartFilterVm.IsUsingCustomPeriod && !viewModel.ShowLoading);
            // Applying the filter must pop back to this page and not leave the filter page shown.
            Assert.Same(page, FormsPlatform.CurrentPage);
            Assert.Equal((start, start.AddHours(4)), (viewModel.CustomChartFilterVm.CustomStartDateTime.Value, viewModel.CustomChartFilterVm.CustomEndDateTime.Value));
            Assert.Equal(start, viewModel.ChartVm.XAxisMin);
            var trend = viewModel.ChartVm.ChartHistories[0];
            // 241 points running exactly from start to start plus 4 hours, both ends included.
            Assert.Equal((241, start, start.AddHours(4)), (trend.Count, trend.First().Timestamp, trend.Last().Timestamp));

            // The span is kept for this parameter, not for the alarm with the same id.
            var alarm = DemoTests.ViewModel<AnnAlarmDetailsViewModel>(2);
            // The same id 2 opened as an alarm must start with the default period.
            DemoTests.Open<AnnAlarmDetailsPage>(alarm);
            AndroidHost.WaitFor(() => !alarm.ShowLoading);
            Assert.False(alarm.CustomChartFilterVm.IsUsingCustomPeriod);
        }

        /// <summary>
        /// Single throws when no label or several labels carry the id, so a duplicate AutomationId
        /// fails the test.
        /// </summary>
        private static string Text(Page page, string automationId)
        {
            return DemoTests.Descendants<Label>(page).Single(x => x.AutomationId == automationId).Text;
        }

        private static void Click(Button button)
        {
            // SendClicked through IButtonController raises the button's click as a tap would, and
            // it runs on the main thread because handlers touch the UI.
            FormsPlatform.RunOnMainThread(() => ((IButtonController)button).SendClicked());
        }

        private static void ChartIsBound(Page page, ChartViewModel chart, ChartFilterWithCustomFilterVm chartFilter)
        {
            // The first line must be the chart view model's first history itself, and the filter
            // control must have the given filter view model as its BindingContext.
            Assert.Same(chart.ChartHistories[0], DemoTests.Descendants<DvSciChart>(page).Single().LinePoints1);
            Assert.Same(chartFilter, DemoTests.Descendants<ChartFilterWithCustomFilter>(page).Single().BindingContext);
            // More than 50 points shows that the history was actually loaded, not just bound while
            // empty.
            Assert.True(chart.ChartHistories[0].Count > 50);
        }
    }
}
