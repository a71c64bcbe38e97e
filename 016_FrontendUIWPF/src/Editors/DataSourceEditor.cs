/*
 * A drop-down editor that lets the property grid bind a value to a data source. DataSourceEditor
 * builds an ImageTreeView for the edited IBinding and hosts it in the editor service's drop-down.
 * The tree groups data sources by process name and then by host, keeping only entries whose Type
 * matches the binding's ValueType. Double-clicking a tagged node sets SelectedValue, whose change
 * event makes the editor close the drop-down and return that Tag. ImageTreeView paints its own
 * rows, expander glyphs, optional check boxes and icons, while ImageTreeNode adds an image, a
 * check state and disposal.
 */
using GateWay.Util;
using Apps.Localization;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Security.Policy;
using System.Windows.Forms.Design;
using Frontend.Base;
using Frontend.Base.Interface;
using Frontend.Base.Utility;
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Helper;
using VM.Utility;
using Action = System.Action;
using DataGrid = System.Windows.Controls.DataGrid;
using MessageBox = VM.Controls.DorderixMessageBox;
using VM.Controls;
using System.Windows.Threading;

namespace FrontendUI.WPF.Editors
{
    public class DataSourceEditor : UITypeEditor
    {
        /// <summary>
        /// Saved on each EditValue call so SelectedValueChanged can close the current drop-down.
        /// </summary>
        private IWindowsFormsEditorService _edSvc;
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }


        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return base.EditValue(context, null, value);
            _edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (context == null)
                return base.EditValue(null, provider, value);
            var binding = context.Instance as IBinding;
            // Bindings with no value type, or marked "readonly", fall back to the base editor.
            if (binding?.ValueType == null || binding.ValueType == "readonly")
                return base.EditValue(context, null, value);
            if (_edSvc == null)
                return base.EditValue(context, provider, value);
            // The tree is rebuilt on every edit from the data sources current at that moment,
            // filtered by binding.ValueType.
            var child = new ImageTreeView(binding);
            child.SelectedChanged += SelectedValueChanged;

            // Blocks until the drop-down closes, either through the selection event or because the
            // user dismisses it.
            _edSvc.DropDownControl(child);
            child.SelectedChanged -= SelectedValueChanged;
            var temp = child.SelectedValue;
            // If nothing was picked, the old value is kept; otherwise the result is the picked
            // node's Tag, such as "AllProcess" or a host label and data name joined by a space.
            if (temp == null)
                temp = value;

            child.Dispose();
            return temp;
        }

        private void SelectedValueChanged(object sender, EventArgs e)
        {
            if (_edSvc != null)
                _edSvc.CloseDropDown();
        }

    }

    #region UI控件
    /// <summary>
    /// A WinForms tree shown inside the drop-down; it paints every row itself and reports a pick
    /// through SelectedChanged.
    /// </summary>
    public sealed class ImageTreeView : System.Windows.Forms.TreeView
    {
        /// <summary>
        /// The assembly whose embedded PNG resources supply the folder, data, expander and
        /// check-box images, looked up by resource name.
        /// </summary>
        private static readonly System.Reflection.Assembly _assm;
        private object[] _action;
        private string _valueType;//value类型
        private object _selected;
        /// <summary>
        /// Data entries whose FilterName is one of these timestamp fields are never added to the
        /// tree.
        /// </summary>
        private string[] filternames = new string[] { "fArrivalTimeStampLow", "fArrivalTimeStampHigh", "fLeaveTimeStampLow", "fLeaveTimeStampHigh" };

        static ImageTreeView()
        {
            _assm = typeof(ImageTreeView).Assembly;
        }
        public ImageTreeView(IBinding bindingData)
        {
            // OwnerDrawAll leaves all row painting to OnDrawNode.
            DrawMode = System.Windows.Forms.TreeViewDrawMode.OwnerDrawAll;
            HotTracking = true;
            HideSelection = false;
            BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.Font = new System.Drawing.Font("Microsoft YaHei", 9.7f);
            FullRowSelect = true;
            NodeMouseDoubleClick += ImageTreeView_NodeMouseDoubleClick;

            // Index 0 holds the folder icon used for process and host nodes; index 1 holds the
            // data icon used for leaves.
            ImageList = new System.Windows.Forms.ImageList() { ImageSize = new System.Drawing.Size(16, 16), ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit };
            ImageList.Images.Add(System.Drawing.Image.FromStream(_assm.GetManifestResourceStream("FrontendUI.WPF.Resources.folder.png")));
            ImageList.Images.Add(System.Drawing.Image.FromStream(_assm.GetManifestResourceStream("FrontendUI.WPF.Resources.data.png")));

            // A null result leaves the tree empty, unless the binding is a Controller, which gets
            // fixed entries further down.
            var datasources = ServerManager.Instance.GetDataSources();
            if (datasources != null)
            {
                // One group per ProcessName; hosts in a group whose name is null go straight to
                // the root instead of under a folder.
                var list = datasources.GroupBy(p => p.ProcessName);
                foreach (var ls in list)
                {
                    ImageTreeNode parent = null;
                    if (ls.Key != null)
                    {
                        parent = new ImageTreeNode()
                        {
                            Text = ls.Key,
                            Image = ImageList.Images[0]
                        };
                    }

                    foreach (var dataSourceHost in ls)
                    {
                        // Hosts whose nNodeID is 13000 are skipped entirely.
                        if (dataSourceHost.nNodeID != 13000)
                        {
                            // The host label is its ToString text up to the first underscore; for
                            // example, "Host_7" shows as "Host".
                            var hostNode = new ImageTreeNode()
                            {
                                Text = (dataSourceHost+"").Split('_')[0],
                                Image = ImageList.Images[0]
                            };

                            foreach (var typedata in dataSourceHost.DataSources)
                            {
                                // Only data whose Type equals the binding's ValueType is offered.
                                if (typedata.Type.Equals(bindingData.ValueType))
                                {
                                    if (!filternames.Contains(typedata.FilterName))
                                    {
                                        // The leaf's Tag becomes the returned value; for example,
                                        // host "Host" and filtered name "Speed" give the Tag "Host
                                        // Speed".
                                        ImageTreeNode treeNode = new ImageTreeNode()
                                        {
                                            Text = DataSourceHelper.FilterName(typedata),
                                            Tag = hostNode.Text + " " + DataSourceHelper.FilterName(typedata),
                                            Image = ImageList.Images[1],
                                        };

                                        hostNode.Nodes.Add(treeNode);
                                    }
                                }

                            }

                            // Hosts left with no matching leaves are dropped.
                            if (hostNode.Nodes.Count != 0)
                            {
                                if (parent != null)
                                {
                                    parent.Nodes.Add(hostNode);
                                }
                                else
                                {
                                    Nodes.Add(hostNode);
                                }

                            }
                        }
                    }

                    // The process folder is added even if none of its hosts matched, so an empty
                    // folder can appear.
                    if (parent != null)
                    {
                        Nodes.Add(parent);
                    }
                }
            }

            // For a Controller binding, the data-source tree is discarded and replaced by two
            // fixed leaves: an all-processes entry tagged "AllProcess" and a single process entry.
            if (bindingData is Controller)
            {
                //清空当前列表
                if (Nodes != null && Nodes.Count > 0)
                    Nodes.Clear();

                ImageTreeNode allProcessNode = new ImageTreeNode()
                {
                    Text = AppLocalizationService.GetLang("Lang_AllProcess"),
                    Tag = "AllProcess",
                    Image = ImageList.Images[1]
                };
                Nodes.Add(allProcessNode);

                ImageTreeNode dataNode = null;
                // The Tag evaluates to "10001 流程1": the number and the string concatenate left to
                // right.
                dataNode = new ImageTreeNode() { Text = "流程1", Tag = 10001 + " 流程" + 1, Image = ImageList.Images[1] };


                Nodes.Add(dataNode);
            }
            Height = 200;
        }

        #region IEvent
        /// <summary>
        /// Raised from the SelectedValue setter; DataSourceEditor uses it to close the drop-down.
        /// </summary>
        public event EventHandler SelectedChanged;

        private void ImageTreeView_NodeMouseDoubleClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            var node = e.Node as ImageTreeNode;
            // Process and host folders carry no Tag, so double-clicking them selects nothing and
            // only toggles a check box if one is shown.
            if (e.Node.Tag != null)
            {
                if (e.Node.Tag.Equals("globalvariableselectdlg"))
                {
                    foreach (var act in _action)
                    {
                        if (act != null)
                        {
                            if (act is Action)
                            {
                                (act as Action)();
                            }
                            else if (act is Func<string, string>)
                            {
                                var resule = (act as Func<string, string>)(GetGlovalvariableSelectedType(_valueType));
                                if (!string.IsNullOrEmpty(resule))
                                {
                                    if (resule != SelectedValue?.ToString())
                                    {
                                        this.SelectedValue = "13000 " + AppLocalizationService.GetLang("Lang_GlobalVariable") + " " + resule;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                    SelectedValue = e.Node.Tag;
            }

            // The check box toggles on the same double-click, after any selection has been made.
            if (node != null && node.ShowCheckBox)
            {
                node.IsChecked = !node.IsChecked;
            }
        }


        /// <summary>
        /// 获取需要的全局变量类型
        /// </summary>
        /// <param name="_valueType"></param>
        /// <returns></returns>
        private string GetGlovalvariableSelectedType(string _valueType)
        {
            // Maps a value type to a variable type name: "integerparam" and "int" give "int",
            // "floatparam" and "float" give "float", and "string" stays as it is. Any other input,
            // including null, gives an empty string.
            string strType = string.Empty;
            switch (_valueType)
            {
                case "integerparam":
                case "int":
                    {
                        strType = "int";
                    }
                    break;
                case "floatparam":
                case "float":
                    {
                        strType = "float";
                    }
                    break;
                case "string":
                    {
                        strType = "string";
                    }
                    break;
            }
            return strType;
        }
        #endregion

        #region override
        protected override void Dispose(bool disposing)
        {
            ReleaseHelper.RemoveEvents(this);
            base.Dispose(disposing);
        }

        protected override void OnDrawNode(System.Windows.Forms.DrawTreeNodeEventArgs e)
        {
            // With OwnerDrawAll, the base call only raises the DrawNode event; all visible
            // painting follows here.
            base.OnDrawNode(e);

            var node = e.Node as ImageTreeNode;
            // The row rectangle starts at x=1 and is 3 px narrower and 1 px shorter than the
            // bounds, so the outline stays inside the row.
            var r = new System.Drawing.Rectangle(1, e.Bounds.Top, e.Bounds.Width - 3, e.Bounds.Height - 1);
            // A selected row is highlighted only while the tree has focus; otherwise no background
            // is painted for it.
            if (e.Node.IsSelected)
            {
                if (Focused)
                {
                    using (System.Drawing.Brush b = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(209, 232, 255)))
                    {
                        e.Graphics.FillRectangle(b, r);
                    }
                    using (System.Drawing.Pen p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(102, 167, 232)))
                    {
                        e.Graphics.DrawRectangle(p, r);
                    }
                }
            }
            else if ((e.State & System.Windows.Forms.TreeNodeStates.Hot) != 0 && e.Node.Text != "")
            {
                using (System.Drawing.Brush b = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(229, 243, 251)))
                {
                    e.Graphics.FillRectangle(b, r);
                }
                using (System.Drawing.Pen p = new System.Drawing.Pen(System.Drawing.Color.FromArgb(112, 192, 231)))
                {
                    e.Graphics.DrawRectangle(p, r);
                }
            }
            else
            {
                // All other rows are cleared to white across their full bounds.
                e.Graphics.FillRectangle(System.Drawing.Brushes.White, e.Bounds);
            }

            // offsetx shifts the check box, icon and text right by what is drawn before them: 12
            // px for an expander glyph and 17 px more for a check box.
            int offsetx = 0;
            if (e.Node.Nodes.Count > 0)
            {
                // The 10×10 glyph sits 31 px left of and 6 px below the node's text bounds.
                var imgbrect = new System.Drawing.Rectangle(e.Node.Bounds.X - 31, e.Node.Bounds.Y + 6, 10, 10);
                // The glyph is loaded from the resources on each paint of a parent row; a missing
                // resource draws nothing, but the 12 px shift is still applied.
                using (
                    var stream =
                        _assm.GetManifestResourceStream(e.Node.IsExpanded
                            ? "FrontendUI.WPF.Resources.collapse.png"
                            : "FrontendUI.WPF.Resources.expand.png"))
                {
                    if (stream != null)
                    {
                        using (var image = System.Drawing.Image.FromStream(stream))
                        {
                            e.Graphics.DrawImage(image, imgbrect);
                        }
                        stream.Close();
                    }
                }
                offsetx += 12;
            }

            if (node != null)
            {
                if (node.ShowCheckBox)
                {
                    // The 15×15 box sits 22 px left of the text bounds, moved right by any
                    // expander offset.
                    var checkboxrect = new System.Drawing.Rectangle(e.Node.Bounds.X - 22 + offsetx, e.Node.Bounds.Y + 4, 15, 15);
                    using (var stream = _assm.GetManifestResourceStream(node.IsChecked ? "FrontendUI.WPF.Resources.checked.png" : "FrontendUI.WPF.Resources.unchecked.png"))
                    {
                        if (stream != null)
                        {
                            using (var image = System.Drawing.Image.FromStream(stream))
                            {
                                e.Graphics.DrawImage(image, checkboxrect);
                            }
                            stream.Close();
                        }
                    }
                    offsetx += 17;
                }


                if (node.Image != null)
                {
                    // Example: a parent node with a check box has offsetx 29, so its icon starts
                    // at Bounds.X - 27 + 29 = Bounds.X + 2.
                    var imgrect = new System.Drawing.Rectangle(e.Node.Bounds.X - 27 + offsetx, e.Node.Bounds.Y + 3, 16, 16);
                    e.Graphics.DrawImage(node.Image, imgrect);
                }
            }
            else
            {
                // A plain TreeNode gets no icon, and its text moves 14 px left to close that gap.
                offsetx -= 14;
            }

            // Text starts at Bounds.Left + offsetx - 7; for example, a leaf ImageTreeNode without
            // a check box has offsetx 0, so its text starts at Left - 7, just after its icon ends
            // at Left - 11.
            var textrect = new System.Drawing.Rectangle(e.Node.Bounds.Left + offsetx - 7, e.Node.Bounds.Top + 2, e.Node.Bounds.Width + 2, e.Node.Bounds.Height);
            textrect.Width += 4;
            textrect.Height -= 4;
            e.Graphics.DrawString(e.Node.Text, e.Node.TreeView.Font, new System.Drawing.SolidBrush(System.Drawing.Color.Black), textrect);
        }
        #endregion

        #region Property
        public object SelectedValue
        {
            get { return _selected; }
            // The setter is private, so only the double-click handler can pick a value.
            private set
            {
                // Both sides are typed as object, so this is a reference comparison; assigning the
                // same instance again does not raise SelectedChanged.
                if (_selected != null && _selected == value)
                    return;
                _selected = value; 
                SelectedChanged?.Invoke(this, new EventArgs());
            }
        }
        #endregion
    }

    /// <summary>
    /// A tree node that carries its own image and check state, and disposes that image when it is
    /// disposed.
    /// </summary>
    public class ImageTreeNode : System.Windows.Forms.TreeNode, IDisposable
    {
        #region Filed
        private System.Drawing.Image _image;
        private bool _mdispose;
        private bool _mChecked;
        #endregion

        #region Constructor
        /// <summary>
        /// The finalizer and Dispose() run the same release steps; the disposing argument does not
        /// change what is released.
        /// </summary>
        ~ImageTreeNode()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Property
        /// <summary>
        /// Stored and returned as is; the node disposes whatever image it holds at the time it is
        /// disposed.
        /// </summary>
        public System.Drawing.Image Image
        {
            get { return _image; }
            set { _image = value; }
        }
        #endregion

        #region Method
        private void Dispose(bool disposing)
        {
            // _mdispose makes every call after the first a no-op.
            if (_mdispose)
                return;
            if (_image != null)
            {
                _image.Dispose();
            }
            ReleaseHelper.RemoveEvents(this);
            _mdispose = true;
        }
        #endregion

        #region IEvent
        public event EventHandler<CheckedChangeEventArgs> CheckedChanged;
        #endregion

        #region Property

        /// <summary>
        /// While ShowCheckBox is false, any set forces false and raises nothing; otherwise
        /// CheckedChanged fires only on a real change, such as false to true, and not on true to
        /// true.
        /// </summary>
        public bool IsChecked
        {
            get { return _mChecked; }
            set
            {
                if (ShowCheckBox)
                {
                    var oldValue = _mChecked;
                    _mChecked = value;
                    var newValue = _mChecked;
                    if (newValue != oldValue && CheckedChanged != null)
                    {
                        var e = new CheckedChangeEventArgs(oldValue, newValue);
                        CheckedChanged(this, e);
                    }
                }
                else
                {
                    _mChecked = false;
                }
            }
        }
        #endregion
        /// <summary>
        /// Set this before IsChecked, because IsChecked ignores values while this is false; it also
        /// decides whether OnDrawNode draws a box.
        /// </summary>
        public bool ShowCheckBox { get; set; }
    }

    /// <summary>
    /// Event data for a check-state change, holding the state before and after the change.
    /// </summary>
    public class CheckedChangeEventArgs : EventArgs
    {
        #region Constructor
        public CheckedChangeEventArgs(bool oldValue, bool newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
        #endregion
        #region Property
        public bool Cancel { get; set; }
        public bool OldValue { get; private set; }
        public bool NewValue { get; private set; }
        #endregion
    }
    #endregion
}
