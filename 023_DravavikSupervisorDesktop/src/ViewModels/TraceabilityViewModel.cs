/*
 * Builds a fixed in-memory list of seven trace records at construction and exposes a filtered copy
 * of it to the view through Records. Searching rebuilds that copy from the full list by matching
 * the search text, ignoring case, against serial number, task id or tray code, and blank text
 * restores every record. Export only changes the status text, and its availability comes from a
 * permission read once from the user at construction.
 */
using System.Collections.ObjectModel;
using Dravavik.Supervisor.Domain;

namespace Dravavik.Supervisor.Desktop.ViewModels;

public sealed class TraceabilityViewModel : ObservableObject
{
    private readonly List<TraceRecord> _allRecords;
    private string _searchText = string.Empty;
    private string _exportStatus = "最近 7 天 · 1,284 条记录";

    public TraceabilityViewModel(AuthenticatedUser user)
    {
        // Read once here, so a later change to the user's permissions does not affect CanExport or
        // the export command.
        CanExport = user.Permissions.Contains(Permission.ExportTraceability);

        _allRecords =
        [
            Record("NK2408180018", "PO-20260818-0247", "TRAY-240818-018", TestResult.Pass, 18.4, 2),
            Record("NK2408180017", "PO-20260818-0247", "TRAY-240818-018", TestResult.Pass, 18.8, 3),
            Record("NK2408180016", "PO-20260818-0247", "TRAY-240818-018", TestResult.Fail, 19.1, 4),
            Record("NK2408180015", "PO-20260818-0247", "TRAY-240818-018", TestResult.Pass, 18.3, 5),
            Record("NK2408180014", "PO-20260818-0247", "TRAY-240818-018", TestResult.Pass, 18.5, 6),
            Record("NK2408180013", "PO-20260818-0247", "TRAY-240818-018", TestResult.Pass, 18.6, 7),
            Record("NK2408170042", "PO-20260817-0198", "TRAY-240817-004", TestResult.Pending, 22.4, 900)
        ];

        // Starts as a copy of the full list, so the view shows all records before any search is
        // run.
        Records = new ObservableCollection<TraceRecord>(_allRecords);
        SearchCommand = new RelayCommand(ApplyFilter);
        // The command stays disabled unless the user holds ExportTraceability.
        ExportCommand = new RelayCommand(
            () => ExportStatus = "已生成导出任务（样板）",
            () => CanExport);
    }

    public ObservableCollection<TraceRecord> Records { get; }
    public bool CanExport { get; }

    public string SearchText
    {
        get => _searchText;
        set => SetProperty(ref _searchText, value);
    }

    public string ExportStatus
    {
        get => _exportStatus;
        private set => SetProperty(ref _exportStatus, value);
    }

    public RelayCommand SearchCommand { get; }
    public RelayCommand ExportCommand { get; }

    /// <summary>
    /// Works on the existing Records instance instead of replacing it, so the view stays bound to
    /// the same collection and gets a change notification for each item.
    /// </summary>
    private void ApplyFilter()
    {
        Records.Clear();
        // For example, the text "tray-240817" matches only the tray code of NK2408170042, so one
        // record remains.
        foreach (var record in string.IsNullOrWhiteSpace(SearchText)
            ? _allRecords
            : _allRecords.Where(record =>
                record.SerialNumber.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                record.TaskId.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                record.TrayQrCode.Contains(SearchText, StringComparison.OrdinalIgnoreCase)).ToList())
        {
            Records.Add(record);
        }
    }

    /// <summary>
    /// Every record gets the same fixed product code and version, and its timestamp is the current
    /// time minus secondsAgo, so 900 gives fifteen minutes ago.
    /// </summary>
    private static TraceRecord Record(string serial, string task, string tray, TestResult result, double cycle, int secondsAgo) =>
        new(serial, task, "NK-14P-A03", tray, "V2.4", result, cycle, DateTimeOffset.Now.AddSeconds(-secondsAgo));
}
