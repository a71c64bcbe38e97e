/*
 * Contract for any type exposing a readable and writable FitSize flag.
 */
namespace FrontendUI.WPF.Controls
{
    public interface IFitSize
    {
        bool FitSize { get; set; }
    }
}
