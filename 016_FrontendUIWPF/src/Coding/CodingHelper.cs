/*
 * Builds text for generated front-end controls: binding path strings rooted at a module id, lines
 * of C# source appended to a caller's StringBuilder, and XAML attributes written into an
 * XmlDocument. The path helpers return plain strings, and the C# and XAML helpers take such paths
 * as ordinary arguments. The class keeps no fields, so its methods can be called in any order. The
 * StringBuilder and XmlDocument belong to the caller and are changed in place.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Xml;
using Frontend.Base.Interface;

namespace FrontendUI.WPF.Coding
{
    public static class CodingHelper
    {
        public static IDataSource GetDefaultSourceByValueType(string valueType)
        {
            return null;
        }

        #region FrotendControl 生成

        #region 绑定路径

        /// <summary>
        /// Root of every binding path built below. For example, id 3 gives "Module 3", which the
        /// Display, Output and AlgorithmParams helpers extend with dotted segments.
        /// </summary>
        static public string GetModuleBindingPath(int id)
        {
            return "Module " + id;
        }

        /// <summary>
        /// Each name in paramNames gets a leading dot and is appended in order. For example, id 3
        /// with "Result" and "X" gives "Module 3.Display.Result.X"; with no names the path ends at
        /// ".Display".
        /// </summary>
        static public string GetDisplayBindingPath(int id, params string[] paramNames)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in paramNames)
            {
                sb.Append('.').Append(item);
            }
            return GetModuleBindingPath(id) + ".Display" + sb;
        }

        /// <summary>
        /// Same shape as GetDisplayBindingPath, under the Output segment. For example, id 5 with
        /// "Count" gives "Module 5.Output.Count".
        /// </summary>
        static public string GetOutputBindingPath(int id, params string[] paramNames)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in paramNames)
            {
                sb.Append('.').Append(item);
            }
            return GetModuleBindingPath(id) + ".Output" + sb;
        }

        /// <summary>
        /// Same shape, under AlgorithmParams. For example, id 2 with no names gives "Module
        /// 2.AlgorithmParams".
        /// </summary>
        static public string GetParamBindingPath(int id, params string[] paramNames)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in paramNames)
            {
                sb.Append('.').Append(item);
            }
            return GetModuleBindingPath(id) + ".AlgorithmParams" + sb;
        }

        /// <summary>
        /// Builds an assembly-relative resource path. For example, "Icons" and "a.png" give
        /// "/Icons;component/Resources/a.png", so the image has to sit in that assembly's Resources
        /// folder.
        /// </summary>
        static public string GetImageBindingUrl(string assemblyName, string imageName)
        {
            return string.Format("/{0};component/Resources/{1}", assemblyName, imageName);
        }

        /// <summary>
        /// Wraps the text in square brackets, the indexer form of a binding path segment; "0" gives
        /// "[0]".
        /// </summary>
        static public string GetItemName(string str)
        {
            return string.Format("[{0}]", str);
        }

        #endregion 绑定路径

        #region c# 生成

        /// <summary>
        /// Appends one indented source line. With propertyName "Value", bindingPath "Module
        /// 1.Output.X" and isArray false, it writes VMManager.SetPropertyBinding(this, "Value",
        /// "Module 1.Output.X", 0); with isArray true the trailing 0 argument is left out.
        /// </summary>
        static public void SetPropertyBindingCode(StringBuilder sb, string propertyName, string bindingPath, bool isArray=false)
        {
            sb.Append("            VMManager.SetPropertyBinding(this, \"")
                .Append(propertyName).Append("\", \"").Append(bindingPath).Append("\""+ (isArray ? "" : ", 0") + ");")
                .Append(Environment.NewLine);
        }

        /// <summary>
        /// Appends a backing field and a property, both typed Object, to the class text being
        /// built; the field name comes from GetSubNameByType, so "Value" pairs with field "value".
        /// The generated setter compares with != on Object, a reference comparison, and calls
        /// OnPropertyChanged only when the value differs. The generated class therefore has to
        /// supply OnPropertyChanged.
        /// </summary>
        static public void SetPropertyCode(StringBuilder sb, string propertyName)
        {
            var subName = GetSubNameByType(propertyName);
            sb.Append(Environment.NewLine)
                .Append("        public Object ").Append(subName).Append(";").Append(Environment.NewLine)
                .Append("        public Object ").Append(propertyName).Append(Environment.NewLine)
                .Append("        {").Append(Environment.NewLine)
                .Append("            get").Append(Environment.NewLine)
                .Append("            {").Append(Environment.NewLine)
                .Append("                return ").Append(subName).Append(";").Append(Environment.NewLine)
                .Append("            }").Append(Environment.NewLine)
                .Append("            set").Append(Environment.NewLine)
                .Append("            {").Append(Environment.NewLine)
                .Append("                if (").Append(subName).Append(" != value)").Append(Environment.NewLine)
                .Append("                {").Append(Environment.NewLine)
                .Append("                    ").Append(subName).Append(" = value;").Append(Environment.NewLine)
                .Append("                    OnPropertyChanged(\"").Append(propertyName).Append("\");").Append(Environment.NewLine)
                .Append("                }").Append(Environment.NewLine)
                .Append("            }").Append(Environment.NewLine)
                .Append("         }").Append(Environment.NewLine);
        }

        /// <summary>
        /// Lowercases only the first character: "MaxValue" gives "maxValue", and an empty string
        /// comes back unchanged.
        /// </summary>
        public static string GetSubNameByType(string name)
        {
            if (name.Length > 0)
                return char.ToLower(name.First()) + name.Substring(1, name.Length - 1);
            else
               return name;
        }

        #endregion c# 生成

        #region xaml 生成

        /// <summary>
        /// Writes UIProperty as an attribute holding a Binding markup extension; the doubled braces
        /// in the format strings print literal braces. For example, "Module 1.Output.X" with TwoWay
        /// gives {Binding Module 1.Output.X,Mode=TwoWay}. Default, and any value outside the listed
        /// modes, produce no Mode clause, so the target property's own default binding mode
        /// applies.
        /// </summary>
        static public void SetXamlBindingCode(XmlDocument doc, XmlNode child, string UIProperty, string bindingProperty, BindingMode mode = BindingMode.Default)
        {
            switch (mode)
            {
                case BindingMode.Default:
                    AddAttributeWidthValue(doc, child, UIProperty, string.Format("{{Binding {0}}}", bindingProperty), "");
                    break;

                case BindingMode.OneTime:
                    AddAttributeWidthValue(doc, child, UIProperty, string.Format("{{Binding {0},Mode=OneTime}}", bindingProperty), "");
                    break;

                case BindingMode.OneWay:
                    AddAttributeWidthValue(doc, child, UIProperty, string.Format("{{Binding {0},Mode=OneWay}}", bindingProperty), "");
                    break;

                case BindingMode.OneWayToSource:
                    AddAttributeWidthValue(doc, child, UIProperty, string.Format("{{Binding {0},Mode=OneWayToSource}}", bindingProperty), "");
                    break;

                case BindingMode.TwoWay:
                    AddAttributeWidthValue(doc, child, UIProperty, string.Format("{{Binding {0},Mode=TwoWay}}", bindingProperty), "");
                    break;

                default:
                    AddAttributeWidthValue(doc, child, UIProperty, string.Format("{{Binding {0}}}", bindingProperty), "");
                    break;
            }
        }

        /// <summary>
        /// Writes a literal attribute value with no binding, in the empty namespace.
        /// </summary>
        static public void SetXamlCode(XmlDocument doc, XmlNode child, string UIProperty, string value)
        {
            AddAttributeWidthValue(doc, child, UIProperty, value,"");
        }

        /// <summary>
        /// The attribute is created by doc, so node has to belong to that same document. A node
        /// that exposes an attribute collection gets the attribute appended. A node without one
        /// gets it only if it is an XmlElement; any other node is left unchanged.
        /// </summary>
        static public void AddAttributeWidthValue(XmlDocument doc, XmlNode node, string AttributeName, string value, string namespaceURI = "")
        {
            XmlAttribute newAttribute = doc.CreateAttribute(AttributeName, namespaceURI);
            newAttribute.Value = value;
            if (node.Attributes == null)
            {
                if (node is XmlElement)
                {
                    (node as XmlElement).SetAttributeNode(newAttribute);
                }
                else return;
            }
            else
            {
                node.Attributes.Append(newAttribute);
            }
        }

        /// <summary>
        /// Returns C# expression text. For example, "Slider1" gives new BindingInfo(this,
        /// "Slider1").
        /// </summary>
        internal static string GetBindingInfoCode(string sourceName)
        {
            return "new BindingInfo(this, \""+ sourceName + "\")";
        }

        /// <summary>
        /// Returns the text of a click handler method. For example, clickEventStr "SubWin" with v 2
        /// gives SubWin2_Click, which creates a new SubWin2, calls Show and then sets Owner to the
        /// generated class's instance. A window type with that combined name has to exist for the
        /// output to compile.
        /// </summary>
        internal static string GetSubWindowClickCode(string clickEventStr, int v)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Environment.NewLine)
                .Append("        private void ").Append(clickEventStr).Append(v).Append("_Click")
                .Append("(object sender, RoutedEventArgs e)" + Environment.NewLine)
                .Append("        {" + Environment.NewLine)
                .Append("           var win = new ").Append(clickEventStr).Append(v).Append("();" + Environment.NewLine)
                .Append("           win.Show();" + Environment.NewLine)
                .Append("           win.Owner = this;" + Environment.NewLine)
                .Append("        }" + Environment.NewLine);
            return sb.ToString();
        }

        #endregion xaml 生成

        #endregion FrotendControl 生成
    }
}
