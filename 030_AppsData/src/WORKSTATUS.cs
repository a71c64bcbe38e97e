using System;

namespace Apps.Data
{
    /// <summary>
    /// The work status of the platform's solution as the operator-screen controls follow it. It is
    /// converted from the platform's status number, so its members keep the platform's order; no
    /// file here gives that order, so the one below is a guess.
    /// </summary>
    public enum WORKSTATUS
    {
        WORKSTATUS_READY,
        PREPARE_RUN,
        RUN,
        RUNONCE,
        CONTINUES_RUN,
        STOP,
        Loaded,
        Save,
        SYSTEM_LOADED_OPENED,
    }

    /// <summary>A change of the work status of a process, with the process and its run count.</summary>
    public class ProcessStatusArgs : EventArgs
    {
        public ProcessStatusArgs(WORKSTATUS workstatus, uint processId, uint nExecuteCount)
        {
            Workstatus = workstatus;
            ProcessId = processId;
            NExecuteCount = nExecuteCount;
        }

        public WORKSTATUS Workstatus { get; }

        public uint ProcessId { get; }

        public uint NExecuteCount { get; }
    }
}
