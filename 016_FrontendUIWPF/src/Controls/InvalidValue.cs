namespace FrontendUI.WPF.Controls
{
    /// <summary>
    /// The value a data source gives for a result that is not valid. A table keeps it in the cell as
    /// it is, so the cell shows it empty and its colour conditions see no number.
    /// </summary>
    public class InvalidValue
    {
        public override string ToString()
        {
            return string.Empty;
        }
    }
}
