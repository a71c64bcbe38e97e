using System.Collections.Generic;
using Frontend.Base.Interface;

namespace Frontend.Base
{
    /// <summary>
    /// What the hosting vision platform offers the designer: the data sources of its nodes and its
    /// tool functions (login, save, solution actions). The host fills both lists before it opens the
    /// designer; with nothing handed in they are empty: bindings find no source and the designer
    /// runs without the host's actions.
    /// </summary>
    public class ServerManager
    {
        public static ServerManager Instance { get; } = new ServerManager();

        public List<DataSourceHost> DataSources { get; } = new List<DataSourceHost>();

        public List<ToolFunctionSourceModle> ToolFunctionSources { get; } = new List<ToolFunctionSourceModle>();

        public DataSourceHost[] GetDataSources()
        {
            return DataSources.ToArray();
        }

        public ToolFunctionSourceModle[] GetToolFunctionSources()
        {
            return ToolFunctionSources.ToArray();
        }
    }

    /// <summary>A host node (a module of a process) and the data sources it offers.</summary>
    public class DataSourceHost
    {
        /// <summary>Listed and bound up to its first '_'.</summary>
        public string Name { get; set; }
        public string ProcessName { get; set; }
        public int nNodeID { get; set; }
        public List<IDataSource> DataSources { get; } = new List<IDataSource>();

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>A group of host functions ("tool"), each an IDataSource whose Value is the delegate or command.</summary>
    public class ToolFunctionSourceModle
    {
        public string strPubAddress { get; set; }
        public List<IDataSource> FunctionInfos { get; } = new List<IDataSource>();
    }
}
