/*
 * Shows a localized modal message box with a chosen set of buttons and an icon, and returns which
 * button closed it. Each public static Show overload resolves the message (and title) through
 * MsgFindResoure. It returns DialogResult.SDKModel without showing anything when IsSdkMode reports
 * true. Otherwise it builds the window through a private constructor, on the application's
 * dispatcher when an Application exists. The constructors store the button and icon choice before
 * Initialize reads them to lay out the window, and the private ShowDialog blocks until a button
 * sets the DialogResult property, whose setter closes the window. A static counter raised in
 * ShowDialog and lowered in OnClosed backs the Alive property.
 */
using Apps.Localization;
using GateWay.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace VeldeDor.Controls
{
    /// <summary>
    /// MessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class DorderixMessageBox : BaseWindow, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Button set chosen by the constructor. It is readonly, so it must be assigned before
        /// Initialize switches on it; constructors without a MessageButtons argument leave it at
        /// the enum's default value.
        /// </summary>
        private readonly MessageButtons _buttons;
        /// <summary>
        /// Icon choice read by Initialize; left at the enum's default value when the constructor
        /// takes no MessageIcons argument.
        /// </summary>
        private readonly MessageIcons _icons;
        private string _message;
        /// <summary>
        /// Backing field for the DialogResult property. It keeps its default value if the window
        /// closes by a path that never sets DialogResult, such as Close_OnClick.
        /// </summary>
        private DialogResult _dialogResult;
        /// <summary>
        /// Set only by the private ShowDialog, so a box shown any other way is never counted and
        /// never uncounted.
        /// </summary>
        private bool _isCounted;

        #region static
        /// <summary>
        /// Number of boxes opened through the private ShowDialog and not yet closed. It is shared
        /// by every instance and read by Alive.
        /// </summary>
        private static int _alivecount;
        /// <summary>
        /// Runs a WMI query on Win32_Process for the given process id and returns one CommandLine
        /// value per returned object, so an id that matches no process gives an empty list.
        /// </summary>
        private static IEnumerable<string> GetCommandLines(int id)
        {
            var args = new List<string>();
            string query = string.Format("select CommandLine from Win32_Process where ProcessID={0}", id);
            // The searcher and the result collection are both disposed when the block ends; only
            // the strings collected in args are kept.
            using (var searcher = new ManagementObjectSearcher(query))
            using (ManagementObjectCollection processList = searcher.Get())
            {
                foreach (var o in processList)
                {
                    var obj = (ManagementObject)o;
                    // Indexing the management object by property name reads the column selected in
                    // the query.
                    args.Add((string)obj["CommandLine"]);
                }
            }
            return args;
        }

        private static bool IsSdkMode()
        {
            // 判断是否是sdk模式
            Process proc = System.Diagnostics.Process.GetCurrentProcess();
            IEnumerable<string> listCmd = GetCommandLines(proc.Id);
            // An empty result means not SDK mode.
            if (listCmd.Count() > 0)
            {
                foreach (var cmdLine in listCmd)
                {
                    if (cmdLine.Contains("tcp://"))
                    {
                        IntPtr hwnd = WindowHelper.GetMainWindowHandle(proc.Id);
                        // No main window handle is treated as SDK mode.
                        if (hwnd == IntPtr.Zero)
                        {
                            return true;
                        }
                        else
                        {
                            Window window = WindowHelper.GetWindowFromHwnd(hwnd);
                            // A handle that does not map to a WPF Window is also treated as SDK
                            // mode.
                            if (window == null)
                            {
                                return true;
                            }
                            else
                            {
                                // Only a visible main window counts as an interactive session;
                                // Hidden or Collapsed counts as SDK mode.
                                if (window.Visibility == Visibility.Visible)
                                {
                                    return false;
                                }
                                else
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }

                return false;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region show funtion
        /// <summary>
        /// Treats strMsg as a localization key and returns the resource's ToString(), or strMsg
        /// itself when the lookup returns null. Every Show and CreateMessageBox overload passes its
        /// message and title through here, so callers may pass either a key or literal text.
        /// </summary>
        public static string MsgFindResoure(string strMsg)
        {
            string resoure = "";
            var resource = AppLocalizationService.GetLang(strMsg);
            if (resource != null)
            {
                resoure = resource.ToString();
            }
            else
            {
                resoure = strMsg;
            }

            return resoure;
        }

        #region no owner,not title
        /// <summary>
        /// Message only. _buttons and _icons stay at their enum defaults, so Initialize lays the
        /// window out from those default values.
        /// </summary>
        public static DialogResult Show(string strMsg)
        {
            // The lookup runs before the SDK check, so it happens even when nothing is shown.
            string MsgContent = MsgFindResoure(strMsg);

            // In SDK mode nothing is shown, and callers get DialogResult.SDKModel instead of a
            // button result.
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }

            // Without a WPF Application there is no dispatcher to marshal to. The box is then
            // built and shown on the calling thread, which must be an STA thread for WPF windows.
            if (Application.Current == null)
            {
                return new DorderixMessageBox(MsgContent).ShowDialog();
            }
            else
            {
                // Dispatcher.Invoke runs the lambda synchronously on the UI thread, or directly
                // when already on it, and hands the dialog result back. The main window becomes
                // the owner only when it exists and is active; otherwise the box has no owner.
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(MsgContent)
                {
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null
                }.ShowDialog());
            }
        }



        /// <summary>
        /// Joins the array with Aggregate, resolving elements through MsgFindResoure. The running
        /// result is passed back through MsgFindResoure at each step and once more inside Show.
        /// Example: {"A","B","C"} becomes R(R(A)+R(B))+R(C), where R stands for MsgFindResoure and
        /// unknown keys come back unchanged. A single element is returned as-is by Aggregate and
        /// resolved by Show. An empty array makes Aggregate throw InvalidOperationException.
        /// </summary>
        public static DialogResult Show(string[] strArrMsg)
        {
            return Show(strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next)));
        }

        /// <summary>
        /// Same flow as Show(string), but the given button set decides which buttons Initialize
        /// makes visible.
        /// </summary>
        public static DialogResult Show(string strMsg, MessageButtons messageButtons)
        {
            string strtemp = MsgFindResoure(strMsg);

            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, messageButtons).ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, messageButtons)
                {
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null
                }.ShowDialog());
            }
        }

        /// <summary>
        /// Array form of the overload above; elements are joined as described for Show(string[]).
        /// </summary>
        public static DialogResult Show(string[] strArrMsg, MessageButtons messageButtons)
        {
            return Show(strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next)), messageButtons);
        }

        /// <summary>
        /// Button set and icon together; the three-argument constructor assigns both before
        /// Initialize reads them.
        /// </summary>
        public static DialogResult Show(string strMsg, MessageButtons messageButtons, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);

            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, messageButtons, icons).ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, messageButtons, icons)
                {
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null
                }.ShowDialog());
            }
        }

        /// <summary>
        /// Array form with buttons and icon, joined the same way as Show(string[]).
        /// </summary>
        public static DialogResult Show(string[] strArrMsg, MessageButtons messageButtons, MessageIcons icons)
        {
            return Show(strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next)), messageButtons, icons);
        }

        /// <summary>
        /// Message with an icon; the button set stays at the MessageButtons default.
        /// </summary>
        public static DialogResult Show(string strMsg, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);

            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, icons).ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, icons)
                {
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null

                }.ShowDialog());
            }
        }

        /// <summary>
        /// Array form with an icon only.
        /// </summary>
        public static DialogResult Show(string[] strArrMsg, MessageIcons icons)
        {
            return Show(strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next)), icons);
        }

        /// <summary>
        /// Builds the box the same way as Show(string, MessageIcons) but returns it unshown, or
        /// null in SDK mode, so callers must check for null. The private ShowDialog is not
        /// accessible outside this class, so a caller's ShowDialog() reaches Window.ShowDialog.
        /// That call neither counts the box toward Alive nor sets Topmost.
        /// </summary>
        public static DorderixMessageBox CreateMessageBox(string strMsg, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);
            if (IsSdkMode())
            {
                return null;
            }

            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, icons);
            }
            else
            {
               
                // The window is created on the dispatcher thread and belongs to it, so the caller
                // must show and use it from that thread.
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, icons)
                {
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null
                });
            }
           
        }

        /// <summary>
        /// Array form of CreateMessageBox; an empty array throws before any window is built.
        /// </summary>
        public static DorderixMessageBox CreateMessageBox(string[] strArrMsg, MessageIcons icons)
        {
            return CreateMessageBox(strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next)), icons);
        }
        #endregion

        #region has owner, has title
        /// <summary>
        /// Explicit owner and title. The owner is used only when it is non-null and active;
        /// otherwise the box has no owner. The resolved title is shown by OnLoaded only when it is
        /// not empty.
        /// </summary>
        public static DialogResult Show(Window owner, string title, string strMsg)
        {
            string strtemp = MsgFindResoure(strMsg);
            string strtitemp = MsgFindResoure(title);
           
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                // Owner is applied here even without an Application, because the caller supplied
                // the window.
                return new DorderixMessageBox(strtemp)
                {
                    Title = strtitemp,
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp)
                {
                    Title = strtitemp,
                    Owner = owner == null ? null : owner.IsActive ? owner : null

                }.ShowDialog());
            }

        }

        /// <summary>
        /// The title is resolved here and again inside Show(Window, string, string); a string with
        /// no resource comes back unchanged from both lookups.
        /// </summary>
        public static DialogResult Show(Window owner, string title, string[] strArrMsg)
        {
            string strTitle = MsgFindResoure(title);
            string strMsg =  strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(owner, strTitle, strMsg);
        }

        /// <summary>
        /// Owner, title and button set; the owner rule is the same as in Show(Window, string,
        /// string).
        /// </summary>
        public static DialogResult Show(Window owner, string title, string strMsg, MessageButtons messageButtons)
        {
            string strtemp = MsgFindResoure(strMsg);
            string strtitemp = MsgFindResoure(title);

            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, messageButtons)
                {
                    Title = strtitemp,
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, messageButtons)
                {
                    Title = strtitemp,
                    Owner = owner == null ? null : owner.IsActive ? owner : null

                }.ShowDialog());
            }

        }

        /// <summary>
        /// Array form; the title and joined message then go through a second lookup in the called
        /// overload.
        /// </summary>
        public static DialogResult Show(Window owner, string title, string[] strArrMsg, MessageButtons messageButtons)
        {
            string strTitle = MsgFindResoure(title);
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(owner, strTitle, strMsg, messageButtons);
        }

        /// <summary>
        /// Owner, title, buttons and icon in a single call.
        /// </summary>
        public static DialogResult Show(Window owner, string title, string strMsg, MessageButtons messageButtons, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);
            string strtitemp = MsgFindResoure(title);

            
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, messageButtons, icons)
                {
                    Title = strtitemp,
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, messageButtons, icons)
                {
                    Title = strtitemp,
                    Owner = owner == null ? null : owner.IsActive ? owner : null

                }.ShowDialog());
            }

        }

        /// <summary>
        /// Array form of the full overload above.
        /// </summary>
        public static DialogResult Show(Window owner, string title, string[] strArrMsg, MessageButtons messageButtons, MessageIcons icons)
        {
            string strTitle = MsgFindResoure(title);
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(owner, strTitle, strMsg, messageButtons, icons);
        }

        /// <summary>
        /// Owner, title and icon, with the button set left at its enum default.
        /// </summary>
        public static DialogResult Show(Window owner, string title, string strMsg, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);
            string strtitemp = MsgFindResoure(title);


            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, icons)
                {
                    Title = strtitemp,
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, icons)
                {
                    Title = strtitemp,
                    Owner = owner == null ? null : owner.IsActive ? owner : null

                }.ShowDialog());
            }

        }

        /// <summary>
        /// Array form with owner, title and icon.
        /// </summary>
        public static DialogResult Show(Window owner, string title, string[] strArrMsg, MessageIcons icons)
        {
            string strTitle = MsgFindResoure(title);
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(owner, strTitle, strMsg, icons);
        }
        #endregion

        #region no owner, has title
        /// <summary>
        /// Title without an explicit owner. When an Application exists, its main window becomes the
        /// owner if it is active, as in the untitled overloads.
        /// </summary>
        public static DialogResult Show(string title, string strMsg)
        {
            string strtemp = MsgFindResoure(strMsg);
            string strtitemp = MsgFindResoure(title);
            
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                // Without an Application there is no main window to own the box, so only the title
                // is set.
                return new DorderixMessageBox(strtemp)
                {
                    Title = strtitemp
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp)
                {
                    Title = strtitemp,
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null
                }.ShowDialog());
            }

        }

        /// <summary>
        /// Array form; the title is resolved here and again inside Show(string, string).
        /// </summary>
        public static DialogResult Show(string title, string[] strArrMsg)
        {
            string strTitle = MsgFindResoure(title);
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(strTitle, strMsg);
        }

        /// <summary>
        /// Title and button set, with no explicit owner.
        /// </summary>
        public static DialogResult Show(string title, string strMsg, MessageButtons messageButtons)
        {
            string strtemp = MsgFindResoure(strMsg);
            string strtitemp = MsgFindResoure(title);
            
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, messageButtons)
                {
                    Title = strtitemp
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, messageButtons)
                {
                    Title = strtitemp,
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null
                }.ShowDialog());
            }
        }

        /// <summary>
        /// Array form of the overload above.
        /// </summary>
        public static DialogResult Show(string title, string[] strArrMsg, MessageButtons messageButtons)
        {
            string strTitle = MsgFindResoure(title);
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(strTitle, strMsg, messageButtons);
        }

        /// <summary>
        /// Title, buttons and icon, with no explicit owner.
        /// </summary>
        public static DialogResult Show(string title, string strMsg, MessageButtons messageButtons, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);
            string strtitemp = MsgFindResoure(title);
            
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, messageButtons, icons)
                {
                    Title = strtitemp
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, messageButtons, icons)
                {
                    Title = strtitemp,
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null
                }.ShowDialog());
            }
        }

        /// <summary>
        /// Array form; here the array parameter is named strMsg, and it is joined into strMessage.
        /// </summary>
        public static DialogResult Show(string title, string[] strMsg, MessageButtons messageButtons, MessageIcons icons)
        {
            string strTitle = MsgFindResoure(title);
            string strMessage = strMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(strTitle, strMessage, messageButtons, icons);
        }

        /// <summary>
        /// Title and icon with the default button set.
        /// </summary>
        public static DialogResult Show(string title, string strMsg, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);
            string strtitemp = MsgFindResoure(title);
           
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, icons)
                {
                    Title = strtitemp
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, icons)
                {
                    Title = strtitemp,
                    Owner = Application.Current?.MainWindow == null ? null : Application.Current.MainWindow.IsActive ? Application.Current.MainWindow : null
                }.ShowDialog());
            }
        }

        /// <summary>
        /// Resolves the title inline as an argument rather than into a local, with the same result
        /// as its siblings.
        /// </summary>
        public static DialogResult Show(string title, string[] strArrMsg, MessageIcons icons)
        {
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(MsgFindResoure(title), strMsg, icons);
        }
        #endregion

        #region has owner, no title

        /// <summary>
        /// Owner without a title. Title stays empty, so OnLoaded collapses TitleViewer.
        /// </summary>
        public static DialogResult Show(Window owner, string strMsg)
        {
            string strtemp = MsgFindResoure(strMsg);
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp)
                {
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp)
                {
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog());
            }
           
        }

        /// <summary>
        /// Array form of Show(Window, string).
        /// </summary>
        public static DialogResult Show(Window owner, string[] strArrMsg)
        {
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(owner, strMsg);
        }

        /// <summary>
        /// Owner and button set, with no title.
        /// </summary>
        public static DialogResult Show(Window owner, string strMsg, MessageButtons messageButtons)
        {
            string strtemp = MsgFindResoure(strMsg);
            
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, messageButtons)
                {
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, messageButtons)
                {
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog());
            }
        }

        /// <summary>
        /// Array form of the overload above.
        /// </summary>
        public static DialogResult Show(Window owner, string[] strArrMsg, MessageButtons messageButtons)
        {
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(owner, strMsg, messageButtons);
        }

        /// <summary>
        /// Owner, buttons and icon, with no title.
        /// </summary>
        public static DialogResult Show(Window owner, string strMsg, MessageButtons messageButtons, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);
            if (IsSdkMode())
            {
                return DialogResult.SDKModel;
            }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, messageButtons, icons)
                {
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, messageButtons, icons)
                {
                    Owner = owner == null ? null : owner.IsActive ? owner : null

                }.ShowDialog());
            }
        }

        /// <summary>
        /// Array form of the overload above.
        /// </summary>
        public static DialogResult Show(Window owner, string[] strArrMsg, MessageButtons messageButtons, MessageIcons icons)
        {
            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(owner, strMsg, messageButtons, icons);
        }


        /// <summary>
        /// Owner and icon, with no title and the default button set.
        /// </summary>
        public static DialogResult Show(Window owner, string strMsg, MessageIcons icons)
        {
            string strtemp = MsgFindResoure(strMsg);
              if (IsSdkMode())
                {
                    return DialogResult.SDKModel;
                }
            if (Application.Current == null)
            {
                return new DorderixMessageBox(strtemp, icons)
                {
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog();
            }
            else
            {
                return Application.Current.Dispatcher.Invoke(() => new DorderixMessageBox(strtemp, icons)
                {
                    Owner = owner == null ? null : owner.IsActive ? owner : null
                }.ShowDialog());
            }
        }

        /// <summary>
        /// Array form of the overload above.
        /// </summary>
        public static DialogResult Show(Window owner, string[] strArrMsg, MessageIcons icons)
        {

            string strMsg = strArrMsg.Aggregate((first, next) => MsgFindResoure(first) + MsgFindResoure(next));

            return Show(owner, strMsg, icons);
        }

        #endregion

        #region Construct
        /// <summary>
        /// Leaves the message empty and the buttons and icon at their enum defaults; it can only be
        /// called from inside this class.
        /// </summary>
        private DorderixMessageBox()
        {
            Initialize();
        }

        /// <summary>
        /// Builds the XAML tree, wires the four result buttons, then sets button and icon
        /// visibility from _buttons and _icons. Every constructor must assign those fields and
        /// Message before calling it.
        /// </summary>
        private void Initialize()
        {
            InitializeComponent();

            // MinButtonVisibility is inherited from BaseWindow; a message box gets no minimize
            // button.
            MinButtonVisibility = Visibility.Collapsed;

            // Each click stores its result through the DialogResult property, whose setter also
            // closes the window. One click therefore records the choice and ends ShowDialog.
            OkBtn.Click += (s, e) => DialogResult = DialogResult.Ok;
            YesBtn.Click += (s, e) => DialogResult = DialogResult.Yes;
            NoBtn.Click += (s, e) => DialogResult = DialogResult.No;
            CancelBtn.Click += (s, e) => DialogResult = DialogResult.Cancel;

            // Normal shows only Ok; YesOrNoOrCancel shows Yes, No and Cancel; YesOrNo shows Yes
            // and No; OkOrCancel shows Ok and Cancel. Any other value keeps the visibilities
            // defined in XAML.
            switch (_buttons)
            {
                case MessageButtons.Normal:
                    OkBtn.Visibility = Visibility.Visible;
                    CancelBtn.Visibility = NoBtn.Visibility = YesBtn.Visibility = Visibility.Collapsed;
                    break;
                case MessageButtons.YesOrNoOrCancel:
                    OkBtn.Visibility = Visibility.Collapsed;
                    YesBtn.Visibility = NoBtn.Visibility = CancelBtn.Visibility = Visibility.Visible;
                    break;
                case MessageButtons.YesOrNo:
                    CancelBtn.Visibility = OkBtn.Visibility = Visibility.Collapsed;
                    YesBtn.Visibility = NoBtn.Visibility = Visibility.Visible;
                    break;
                case MessageButtons.OkOrCancel:
                    YesBtn.Visibility = NoBtn.Visibility = Visibility.Collapsed;
                    CancelBtn.Visibility = OkBtn.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
            // Images are relative pack URIs into the GateWay.Control assembly's Resources folder,
            // and None still shows a default image. A value with no case leaves Icon as defined in
            // XAML.
            switch (_icons)
            {
                case MessageIcons.None:
                    Icon.Visibility = Visibility.Visible;
                    Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/GateWay.Control;component/Resources/default.png", UriKind.Relative));
                    break;
                case MessageIcons.Question:
                    Icon.Visibility = Visibility.Visible;
                    Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/GateWay.Control;component/Resources/ask.png", UriKind.Relative));
                    break;
                case MessageIcons.Warning:
                    Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/GateWay.Control;component/Resources/waring.png", UriKind.Relative));
                    Icon.Visibility = Visibility.Visible;
                    break;
                case MessageIcons.Error:
                    Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/GateWay.Control;component/Resources/error.png", UriKind.Relative));
                    Icon.Visibility = Visibility.Visible;
                    break;
                case MessageIcons.Ok:
                    Icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"/GateWay.Control;component/Resources/ok.png", UriKind.Relative));
                    Icon.Visibility = Visibility.Visible;
                    break;
            }
            // A null or empty message hides the message text and moves the title element 20 units
            // down.
            Msg.Visibility = (string.IsNullOrEmpty(Message)) ? Visibility.Collapsed : Visibility.Visible;
            if (string.IsNullOrEmpty(Message))
            {
                TitleC.Margin = new Thickness(0, 20, 0, 0);
            }
            // Counts the buttons the switch made visible by their Visibility property, so layout
            // does not need to have run. Every child of Buttons must be a Button, or Cast throws.
            // Where does not return an array, so ToArray materializes the query once.
            var btns = Buttons.Children.Cast<Button>().Where(p => p.Visibility == Visibility.Visible);
            var buttons = btns as Button[] ?? btns.ToArray();
            // Among the switch cases only YesOrNoOrCancel shows more than two buttons, so only
            // that layout reaches the loop and narrows each button to 66.
            if (buttons.Length <= 2) return;
            foreach (var bt in buttons)
            {
                bt.Width = 66;
            }
        }

        /// <summary>
        /// Centers on the owner when one is set. Message is assigned before Initialize because
        /// Initialize hides the text when it is empty.
        /// </summary>
        private DorderixMessageBox(string strMsg)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Message = strMsg;
            Initialize();
        }

        /// <summary>
        /// Stores the button set before Initialize reads it; the icon stays at its default.
        /// </summary>
        private DorderixMessageBox(string strMsg, MessageButtons messageButtons)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Message = strMsg;
            _buttons = messageButtons;
            Initialize();
        }

        /// <summary>
        /// Stores both choices before Initialize.
        /// </summary>
        private DorderixMessageBox(string strMsg, MessageButtons messageButtons, MessageIcons icon)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Message = strMsg;
            _buttons = messageButtons;
            _icons = icon;
            Initialize();
        }
        /// <summary>
        /// Stores the icon before Initialize; the button set stays at its default.
        /// </summary>
        private DorderixMessageBox(string strMsg, MessageIcons icon)
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Message = strMsg;
            _icons = icon;
            Initialize();
        }
        #endregion

        #region private event
        /// <summary>
        /// Runs once the window is loaded, after the object initializer has set Title and the
        /// scroll viewer has measured the message. A visible vertical scrollbar means the text
        /// overflows, and the scroll area then gets a 2-unit top margin.
        /// </summary>
        protected override void OnLoaded()
        {
            TitleViewer.Visibility = string.IsNullOrEmpty(Title)
                                         ? Visibility.Collapsed
                                         : Visibility.Visible;

            if (MsgScroll.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                MsgScroll.Margin = new Thickness(0, 2, 0, 0);
            }

            base.OnLoaded();
        }

        /// <summary>
        /// Detaches handlers from the four result buttons before the base close handling, and from
        /// the window itself last.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            ReleaseHelper.RemoveEvents(OkBtn);
            ReleaseHelper.RemoveEvents(YesBtn);
            ReleaseHelper.RemoveEvents(NoBtn);
            ReleaseHelper.RemoveEvents(CancelBtn);
            base.OnClosed(e);
            // Only a window that the private ShowDialog counted lowers the count when it closes.
            if (_isCounted)
                _alivecount--;

            ReleaseHelper.RemoveEvents(this);
        }

        /// <summary>
        /// Hides Window.ShowDialog only for code inside this class. In SDK mode it returns
        /// DialogResult.None rather than SDKModel; that happens only if the mode changed after the
        /// Show overload's own check. Otherwise it counts the box, makes it topmost, blocks until
        /// the box closes, and returns the stored result.
        /// </summary>
        private DialogResult ShowDialog()
        {
            if (IsSdkMode())
            {
                return DialogResult.None;
            }
            else
            {
                 _alivecount++;
                 _isCounted = true;
                Topmost = true;
                // Blocks until Close. The bool? returned by Window.ShowDialog is discarded, and
                // the custom DialogResult is returned instead.
                base.ShowDialog();
                return DialogResult;
            }
        }
        #endregion
        #endregion
        #region attribution
        /// <summary>
        /// Message text. Every set raises PropertyChanged for "Message", even when the value is
        /// unchanged. The constructors set it before InitializeComponent, when no handler is
        /// attached yet.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("Message"));
            }
        }

        /// <summary>
        /// Hides Window.DialogResult with the custom enum and is private by default. Setting it is
        /// the only way a result is recorded, and every set also closes the window.
        /// </summary>
        DialogResult DialogResult
        {
            get
            {
                return _dialogResult;
            }
            set
            {
                _dialogResult = value;
                Close();
            }
        }

        /// <summary>
        /// True while at least one box shown through the private ShowDialog is still open. Example:
        /// two nested boxes give a count of 2, closing the inner one leaves 1, and Alive stays true
        /// until the outer one closes.
        /// </summary>
        public static bool Alive
        {
            get
            {
                return _alivecount > 0;
            }
        }
        #endregion

        #region event
      

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog returns the field's default value.
        /// </summary>
        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        
    }
}
