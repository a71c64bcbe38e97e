// Plain stand-in for the vision platform's VMControls.WPF.ParamsConfigWithResultViewControl, the
// window in which the platform shows a module's parameter tabs beside its result image. The platform
// builds its content; this window shows none and keeps the module and the settings it is given.
using System.Windows;
using System.Windows.Data;

namespace VMControls.WPF
{
    public class ParamsConfigWithResultViewControl : VM.Controls.BaseWindow
    {
        public static readonly DependencyProperty IsParamsEditStateProperty =
            DependencyProperty.Register("IsParamsEditState", typeof(bool), typeof(ParamsConfigWithResultViewControl), new PropertyMetadata(false));

        /// <summary>Whether the parameters may be edited.</summary>
        public bool IsParamsEditState
        {
            get { return (bool)GetValue(IsParamsEditStateProperty); }
            set { SetValue(IsParamsEditStateProperty, value); }
        }

        /// <summary>The module whose parameters are shown.</summary>
        public object ModuleSource { get; set; }

        /// <summary>Binds the module the result view shows (a group's selected module); the stand-in shows no result view.</summary>
        public void ChangeResultViewModuleSourceBinding(Binding binding)
        {
        }
    }
}
