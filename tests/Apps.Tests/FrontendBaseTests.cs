/*
 * Tests small helpers of the frontend layer: the text-to-enum converters of Resource (imported
 * statically, so they are called by bare name), DataSourceHelper's name cleanup, the printf-like
 * number formats of DecimalFormatter and Formatter, the ControlsActionHelper event and XmlParser's
 * check of layout files. Each test states by example what the helper gives for normal, odd and
 * unknown input.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Frontend.Base.UpgradeCore;
using Frontend.Base.Utility;
using Xunit;
using static Frontend.Base.Utility.Resource;

namespace Apps.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void PatternTextsGiveTheirMemberAndOtherTextGivesInt()
        {
            // "Float" matches in either case; any other text, including another type name such as
            // double or a number, falls back to Int.
            Assert.Equal(Pattern.Float, StringToPatternTypeConverts("Float"));
            Assert.Equal(Pattern.Float, StringToPatternTypeConverts("float"));
            Assert.Equal(Pattern.Int, StringToPatternTypeConverts("Int"));
            Assert.Equal(Pattern.Int, StringToPatternTypeConverts("double"));
            Assert.Equal(Pattern.Int, StringToPatternTypeConverts("7"));
        }

        [Fact]
        public void ValueTypesGoToTextAndBackAndOtherTextGivesString()
        {
            // Each of the three value types turns into text and back to itself; text naming none
            // of them, such as bool, gives string.
            foreach (EnumValueType type in new[] { EnumValueType.@string, EnumValueType.@int, EnumValueType.@float })
                Assert.Equal(type, StringToEnumValueTypeConverts(EnumValueTypeConvertsToString(type)));
            Assert.Equal("float", EnumValueTypeConvertsToString(EnumValueType.@float));
            Assert.Equal(EnumValueType.@string, StringToEnumValueTypeConverts("bool"));
        }

        [Fact]
        public void CommandTypeFromItsNameOrTheButtonsValueType()
        {
            Assert.Equal(CommandType.ParameterReset, StringToCommandTypeConverts("ParameterReset"));
            // Besides its own name, "command2" is read as ParameterReset and "command" as
            // ParameterConfiguration.
            Assert.Equal(CommandType.ParameterReset, StringToCommandTypeConverts("command2"));
            Assert.Equal(CommandType.ParameterConfiguration, StringToCommandTypeConverts("command"));
        }
    }

    public class DataSourceHelperTests
    {
        [Fact]
        public void OnlyParenthesesAroundTheWholeNameAreDropped()
        {
            // Parentheses are removed only when they wrap the whole name: "Max(a)" keeps its call
            // parentheses, and a lone "(" comes back as it is.
            Assert.Equal("Var1", DataSourceHelper.RemoveExternParentheses("(Var1)"));
            Assert.Equal("Max(a)", DataSourceHelper.RemoveExternParentheses("Max(a)"));
            Assert.Equal("(", DataSourceHelper.RemoveExternParentheses("("));
        }

        [Fact]
        public void EscapedPercentSignIsTurnedBack()
        {
            // "%25" in a stored name is turned back into "%".
            Assert.Equal("Rate%", DataSourceHelper.Convert100SignValue("Rate%25"));
        }
    }

    public class FormatterTests
    {
        public FormatterTests()
        {
            // xUnit creates the class for each test, so every formatter test runs with the
            // invariant culture and its decimal point, whatever the machine's settings.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void NumbersFollowTheLabelFormats()
        {
            // "%1.3f" gives three decimals, "%0d" rounds 2.5 up to 3, and "%5d" pads 42 with
            // spaces to width five.
            Assert.Equal("2.500", DecimalFormatter.toString(2.5, "%1.3f"));
            Assert.Equal("3", DecimalFormatter.toString(2.5, "%0d"));
            Assert.Equal("   42", DecimalFormatter.toString(42, "%5d"));
            // Although the format asks for twelve decimals, the expected text has ten.
            Assert.Equal("0.1234567890", DecimalFormatter.toString(0.123456789012, "%1.12f"));
            // GeInt returns the two numbers of the format, here width 1 and precision 12.
            Assert.Equal(new[] { 1, 12 }, DecimalFormatter.GeInt("%1.12f"));
        }

        [Fact]
        public void FormatterLeavesTextAndStringFormatAsTheyAre()
        {
            // A number is formatted, a string is returned unchanged, and with "%s" the value comes
            // back as the same int rather than as text.
            Assert.Equal("3.00", new Formatter { Format = "%1.2f" }.GetValue(3));
            Assert.Equal("OK", new Formatter { Format = "%1.2f" }.GetValue("OK"));
            Assert.Equal(3, new Formatter { Format = "%s" }.GetValue(3));
        }
    }

    public class ControlsActionHelperTests
    {
        [Fact]
        public void AnActionReachesTheListeningControls()
        {
            ControlActionEventArgs received = null;
            // The helper is a shared instance, so this handler stays subscribed after the test; it
            // records the arguments of the raised event.
            ControlsActionHelper.Instance.ControlsActionEvnetChangedCallBack += (s, e) => received = (ControlActionEventArgs)e;
            // The second and third arguments come back as ParamName and ParamValue of the event
            // arguments.
            ControlsActionHelper.Instance.OnControlsActionChanged("Label", "ResetLabelControlShow", "Flow1.Calc");
            Assert.Equal("ResetLabelControlShow", received.ParamName);
            Assert.Equal("Flow1.Calc", received.ParamValue);
        }
    }

    public class XmlParserTests
    {
        static MemoryStream Layout(string xml)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(xml));
        }

        [Fact]
        public void WpfXamlIsCurrentAndTheStreamStaysWhereItWas()
        {
            // A root from a clr-namespace, with the WPF presentation namespace as default, counts
            // as current layout.
            MemoryStream layout = Layout("<c:Root xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:c=\"clr-namespace:FrontendUI.WPF.Controls;assembly=FrontendUI.WPF\"><Grid/></c:Root>");
            Assert.False(new XmlParser().Obsolete(layout));
            // Obsolete reads the stream but must leave its position at 0, so the same stream can
            // be loaded afterwards.
            Assert.Equal(0, layout.Position);
        }

        [Fact]
        public void AnotherRootIsObsoleteAndHasNoUpgrade()
        {
            XmlParser parser = new XmlParser();
            // A root of another kind and text that is not XML are both obsolete.
            Assert.True(parser.Obsolete(Layout("<Frontend><Control Type=\"Label\"/></Frontend>")));
            Assert.True(parser.Obsolete(Layout("not xml")));
            string error;
            // UpgradeToXAML gives null for this old layout and puts the reason in error.
            Assert.Null(parser.UpgradeToXAML(Layout("<Frontend/>"), out error));
            Assert.False(string.IsNullOrEmpty(error));
        }
    }
}
