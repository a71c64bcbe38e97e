using System;
using System.Windows.Threading;
using Box = VeldeDor.Controls.DorderixMessageBox;
using BoxButtons = VeldeDor.Controls.MessageButtons;
using BoxIcons = VeldeDor.Controls.MessageIcons;
using BoxResult = VeldeDor.Controls.DialogResult;

// Stand-in for the vision platform's message box (VM.Controls.DorderixMessageBox), with the
// overloads its callers use. The project has its own box in GateWay.Control (015); each call is
// handed on to it. That box is always topmost, so the topmost flags change nothing.
namespace VM.Controls
{
    public static class DorderixMessageBox
    {
        public static DialogResult Show(string msg)
        {
            return FromBox(Box.Show(msg));
        }

        public static DialogResult Show(string msg, MessageIcons icon, bool is_topmost = true)
        {
            return FromBox(Box.Show(msg, ToBox(icon)));
        }

        public static DialogResult Show(string msg, MessageButtons buttons, MessageIcons icon)
        {
            return FromBox(Box.Show(msg, ToBox(buttons), ToBox(icon)), buttons);
        }

        public static DialogResult Show(string title, string msg, MessageIcons icon, bool is_topmost = true)
        {
            return FromBox(Box.Show(title, msg, ToBox(icon)));
        }

        /// <summary>The lines are joined into one message under the title.</summary>
        public static DialogResult Show(string title, string[] lines, MessageIcons icon)
        {
            return FromBox(Box.Show(title, lines, ToBox(icon)));
        }

        /// <param name="flag">A second flag one caller passes (false); 015's box has nothing it could set.</param>
        public static DialogResult Show(string title, string msg, MessageButtons buttons, MessageIcons icon, bool is_topmost = true, bool flag = false)
        {
            return FromBox(Box.Show(title, msg, ToBox(buttons), ToBox(icon)), buttons);
        }

        /// <summary>
        /// A notice that does not wait: shown at once and closed after ms milliseconds (its OK
        /// button closes it earlier).
        /// </summary>
        public static DialogResult Show(string msg, MessageIcons icon, MessageButtons buttons, uint ms)
        {
            Box box = Box.CreateMessageBox(msg, ToBox(icon));
            if (box == null)
                return DialogResult.None;
            box.Dispatcher.Invoke(() =>
            {
                DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, box.Dispatcher) { Interval = TimeSpan.FromMilliseconds(ms) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    box.Close();
                };
                timer.Start();
                box.Show();
            });
            return DialogResult.None;
        }

        static BoxIcons ToBox(MessageIcons icon)
        {
            switch (icon)
            {
                case MessageIcons.Warning:
                    return BoxIcons.Warning;
                case MessageIcons.Question:
                case MessageIcons.Questoin:
                    return BoxIcons.Question;
                case MessageIcons.Success:
                case MessageIcons.Right:
                case MessageIcons.Ok:
                    return BoxIcons.Ok;
                case MessageIcons.Information:
                case MessageIcons.Info:
                    return BoxIcons.None;
                default:
                    return BoxIcons.Error;
            }
        }

        static BoxButtons ToBox(MessageButtons buttons)
        {
            switch (buttons)
            {
                case MessageButtons.OKCancel:
                case MessageButtons.OKCancle:
                    return BoxButtons.OkOrCancel;
                case MessageButtons.YesNo:
                    return BoxButtons.YesOrNo;
                case MessageButtons.YesNoCancel:
                    return BoxButtons.YesOrNoOrCancel;
                default:
                    return BoxButtons.Normal;
            }
        }

        /// <summary>The Yes of a Yes/No box answers OK, as every caller of that form reads it.</summary>
        static DialogResult FromBox(BoxResult result, MessageButtons buttons = MessageButtons.OK)
        {
            switch (result)
            {
                case BoxResult.Ok:
                    return DialogResult.OK;
                case BoxResult.Yes:
                    return buttons == MessageButtons.YesNo ? DialogResult.OK : DialogResult.Yes;
                case BoxResult.No:
                    return DialogResult.No;
                case BoxResult.Cancel:
                    return DialogResult.Cancel;
                default:
                    return DialogResult.None;
            }
        }
    }
}
