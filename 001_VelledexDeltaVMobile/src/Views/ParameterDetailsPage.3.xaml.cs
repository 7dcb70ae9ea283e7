using System.Linq;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterDetailsPage : OrientationAwarePage, IViewFor<ParameterDetailsViewModel>
    {
        public ParameterDetailsPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Built in code so each condition row gets a fresh image and label; the template
            // factory runs once per cell.
            ConditionTemplate =
                new DataTemplate(CreateConditionCell);

            this.WhenActivated(d =>
            {
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.ModuleName.Text);
                this.OneWayBind(ViewModel, vm => vm.ParameterGroups, v => v.ParametersList.ItemsSource);
                // Both lists share the same groups, so either one shows the same data.
                this.OneWayBind(ViewModel, vm => vm.ParameterGroups, v => v.MobilePlaceholderParametersList.ItemsSource);
            });
        }

        public DataTemplate ConditionTemplate { get; }

        private object CreateConditionCell()
        {
            var layout = new AbsoluteLayout();
            AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.All);

            var abnormalSign = new Image
            {
                Source = ImageSource.FromFile("abnormal_sign"),
                AutomationId = "abnormal_sign",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start
            };
            AbsoluteLayout.SetLayoutBounds(abnormalSign, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(abnormalSign, AbsoluteLayoutFlags.All);
            layout.Children.Add(abnormalSign);

            var conditionName = new Label
            {
                AutomationId = "LblConditionName",
                Style = FindStyle("ConditionsLines"),
                Margin = new Thickness(20d, 0d, 0d, 0d)
            };
            // Binds against each row's own item, so every condition item must expose
            // ConditionName.
            conditionName.SetBinding(Label.TextProperty, "ConditionName");
            layout.Children.Add(conditionName);

            return new ViewCell { View = layout };
        }

        private Style FindStyle(string key)
        {
            // Page resources are checked before application resources, so a page-level
            // "ConditionsLines" style overrides the app-wide one; if neither has it, the label
            // gets a null style and falls back to default text.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                // A key holding something other than a Style yields null here rather than
                // throwing.
                return value as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
            {
                return value as Style;
            }

            return null;
        }
    }
}
