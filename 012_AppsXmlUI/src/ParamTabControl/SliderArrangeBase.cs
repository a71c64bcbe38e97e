using System.Windows.Input;

namespace Apps.XmlUI.ParamTabControl
{
    /// <summary>
    /// The range sliders of the parameter tabs stand on the gateway's slider base (006); their
    /// thumbs also wire a press.
    /// </summary>
    public class SliderArrangeBase : GateWay.XmlUI.ParamTabControl.SliderArrangeBase
    {
        /// <summary>
        /// A press on a thumb first writes what was typed in the number boxes, so the drag starts
        /// from it.
        /// </summary>
        protected void Thumb_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            T1?.ForceUpdateSource();
            T2?.ForceUpdateSource();
        }
    }
}
