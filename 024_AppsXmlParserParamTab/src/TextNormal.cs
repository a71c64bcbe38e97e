/*
 * Text display parameter with a font size and a margin. The font size defaults to 12 and notifies
 * on change. MarginA converts the Margin string into a WPF Thickness on every read and raises no
 * notification of its own.
 */
using System;
using System.Linq;

namespace Apps.XmlParser.ParamTab
{
    public class TextNormal : NameValueItem
    {
        public double FontSize = 12;
        public double FontSizeA { get { return this.FontSize; } set { this.FontSize = value; OnPropertyChanged("FontSizeA"); } }


        public string Margin;
        public System.Windows.Thickness MarginA { get { return CovertStringToThickness(this.Margin); } }

        /// <summary>
        /// Null or empty text, or text matching neither form, gives zero. A single number such as
        /// "5" gives 5 on all sides. Four comma-separated numbers such as "1,2,3,4" map to left,
        /// top, right and bottom. A parse failure like "1,2,x,4" is caught and also gives zero.
        /// </summary>
        private System.Windows.Thickness CovertStringToThickness(string inputString)
        {
            try
            {
                if (string.IsNullOrEmpty(inputString)) return new System.Windows.Thickness(0, 0, 0, 0);

                double convertRet;
                if (double.TryParse(inputString, out convertRet))
                {
                    return new System.Windows.Thickness(convertRet);
                }
                else if (inputString.Contains(",") && inputString.Split(new[] { ',' }).Count() == 4)
                {
                    string[] vs = inputString.Split(new[] { ',' });
                    double d1 = double.Parse(vs[0]), d2 = double.Parse(vs[1]), d3 = double.Parse(vs[2]), d4 = double.Parse(vs[3]);
                    return new System.Windows.Thickness(d1, d2, d3, d4);
                }
                else
                {
                    return new System.Windows.Thickness(0, 0, 0, 0);
                }
            }
            catch (Exception)
            {
                return new System.Windows.Thickness(0, 0, 0, 0);
            }
        }
    }
}
