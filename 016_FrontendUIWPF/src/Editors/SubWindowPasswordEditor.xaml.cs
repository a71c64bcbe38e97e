/*
 * Property-grid button editor that toggles password protection on the selected SubWindow. With no
 * password set, a set-password dialog stores the new password only if the user confirms it. With a
 * password set, a check dialog compares against the stored one, and a correct entry clears it,
 * removing protection. Any exception from the dialogs or the assignment is logged, and the click
 * then ends without rethrowing.
 */
using FrontendUI.WPF.Controls;
using FrontendUI.WPF.Controls.Design;
using ICSharpCode.WpfDesign.Designer;
using ICSharpCode.WpfDesign.PropertyGrid;
using System;
using System.Windows;
using System.Windows.Controls;
using PasswordWindowUI;
using VM.Controls;
using Apps.Log;

namespace FrontendUI.WPF.Editors
{
    /// <summary>
    /// SubWindowPasswordEditor.xaml 的交互逻辑
    /// </summary>
    public partial class SubWindowPasswordEditor : UserControl
    {
        public SubWindowPasswordEditor()
        {
            this.InitializeComponent();
        }
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var propertyNode = this.DataContext as PropertyNode;
            if (propertyNode != null && propertyNode.FirstProperty != null && propertyNode.FirstProperty.DesignItem != null)
            {
                if (propertyNode.FirstProperty.DesignItem.Component is SubWindow si)
                {
                    try
                    {
                        // Whitespace-only counts as no password, so a password of spaces is
                        // treated as unset.
                        if (string.IsNullOrWhiteSpace(si.SubWindowPassword))
                        {
                            PasswordSetWindow winPassword = new PasswordSetWindow();
                            winPassword.ShowDialog();
                            // Cancelling or failing the dialog leaves SubWindowPassword unchanged.
                            if (winPassword.IsPasswordOK)
                            {
                                si.SubWindowPassword = winPassword.Password;
                            }
                        }
                        else
                        {
                            // The check dialog receives the stored password to compare the user's
                            // entry against.
                            PasswordCheckWindow winPassword = new PasswordCheckWindow() { OriginalPassword = si.SubWindowPassword };
                            winPassword.ShowDialog();
                            if (winPassword.IsPasswordOK)
                            {
                                // Clearing rather than keeping it means the next click starts the
                                // set-password path again.
                                si.SubWindowPassword = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging here keeps a dialog failure from propagating out of the click
                        // handler.
                        LogHelper.frontedLog.Error(ex);
                    }
                }
            }
        }
    }

}
