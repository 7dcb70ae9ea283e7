// Stand-in for the Xamarin.Forms XAML behaviors library (assembly Behaviors), a replacement: a behavior
// that runs commands when a named event of the view it is attached to is raised.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Behaviors
{
    /// <summary>
    /// Subscribes to the event named by EventName on the attached view; each raise executes the
    /// actions' commands. The actions take the view's BindingContext, so their bindings resolve
    /// against the page's view model.
    /// </summary>
    [ContentProperty(nameof(Actions))]
    public class EventHandlerBehavior : Behavior<View>
    {
        private View _view;
        private EventInfo _event;
        private Delegate _handler;

        public string EventName { get; set; }

        public IList<InvokeCommandAction> Actions { get; } = new List<InvokeCommandAction>();

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            _view = bindable;

            _event = bindable.GetType().GetRuntimeEvent(EventName);
            if (_event == null)
            {
                throw new ArgumentException($"{bindable.GetType().Name} has no event named '{EventName}'.");
            }

            var method = typeof(EventHandlerBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
            _handler = method.CreateDelegate(_event.EventHandlerType, this);
            _event.AddEventHandler(bindable, _handler);

            bindable.BindingContextChanged += OnBindingContextChanged;
            SetActionsBindingContext();
        }

        protected override void OnDetachingFrom(View bindable)
        {
            _event?.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            _event = null;
            _handler = null;
            _view = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            SetActionsBindingContext();
        }

        private void SetActionsBindingContext()
        {
            foreach (var action in Actions)
            {
                action.BindingContext = _view.BindingContext;
            }
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (var action in Actions)
            {
                action.Execute();
            }
        }
    }

    /// <summary>
    /// Runs Command when the behavior's event is raised, if the command can execute.
    /// </summary>
    public class InvokeCommandAction : BindableObject
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        internal void Execute()
        {
            var command = Command;
            if (command != null && command.CanExecute(null))
            {
                command.Execute(null);
            }
        }
    }
}
