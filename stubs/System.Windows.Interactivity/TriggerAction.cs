// Stand-in for TriggerAction<T> of the Blend SDK's System.Windows.Interactivity, which no registry
// serves: the base an event-to-command action derives from. Only what the project uses.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// An action a trigger runs; the derived class does its work in Invoke.
    /// </summary>
    public abstract class TriggerAction<T> : DependencyObject where T : DependencyObject
    {
        /// <summary>
        /// Runs the action with the argument of the event that fired it.
        /// </summary>
        protected abstract void Invoke(object parameter);
    }
}
