/*
 * Trigger action that forwards an event to a bindable ICommand, so markup can route events to
 * commands. Invoke passes the event argument on unless CommandParameter is set.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace GateWay.Xml.Controls
{
    public class ParamsEventCommand : TriggerAction<DependencyObject>
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ParamsEventCommand));

        /// <summary>
        /// Defaults to null, which means the event argument is used.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(ParamsEventCommand),
                new PropertyMetadata(null));

        private Action<object> action;

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ParamsEventCommand()
        {
        }

        public ParamsEventCommand(Action<object> action)
        {
            this.action = action;
        }

        protected override void Invoke(object parameter)
        {
            // A non-null CommandParameter replaces the event argument; for example, with
            // CommandParameter "Save" the command receives "Save" whatever the event sent.
            if (CommandParameter != null)
                parameter = CommandParameter;

            var cmd = Command;
            // With no Command bound, the event is ignored.
            if (cmd != null)
                cmd.Execute(parameter);
        }
    }
}
