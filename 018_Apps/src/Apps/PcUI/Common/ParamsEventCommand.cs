/*
 * Works as an interactivity trigger action that passes a fired trigger on to an ICommand. When the
 * trigger fires, Invoke receives the trigger's argument, typically the event args. It hands either
 * that argument or a fixed CommandParameter to Command.Execute. Both Command and CommandParameter
 * are dependency properties, so they can be bound in XAML.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
namespace Apps.PcUI.Common
{
    public class ParamsEventCommand : TriggerAction<DependencyObject>
    {
        /// <summary>
        /// Registered without metadata, so Command is null until it is bound or set.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ParamsEventCommand));

        public static readonly DependencyProperty CommandParameterProperty =
          DependencyProperty.Register("CommandParameter", typeof(Object), typeof(ParamsEventCommand), new PropertyMetadata(null));
        /// <summary>
        /// 命令
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        /// <summary>
        /// 参数
        /// </summary>
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }
        public ParamsEventCommand() { }
        /// <param name="action"></param>
        public ParamsEventCommand(Action<object> action)
        {
            this.action = action;
        }
        private Action<object> action;
        /// <param name="parameter"></param>
        protected override void Invoke(object parameter)
        {
            // A non-null CommandParameter replaces the trigger's argument. If CommandParameter is
            // left unset (null), the event args from the trigger reach the command instead.
            if (CommandParameter != null) parameter = CommandParameter;
            var command = Command;
            // When no command is bound, the trigger does nothing. CanExecute is not consulted
            // before Execute is called.
            if (command != null) command.Execute(parameter);
        }
    }
}
