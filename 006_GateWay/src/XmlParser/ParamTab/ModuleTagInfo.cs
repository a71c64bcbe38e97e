/*
 * Identifies a gateway module by node ID and parent node ID, both -1 until set, and carries its
 * names and algorithm tab tree. EnumEntryCOM uses a negative parent ID to decide which SDK query
 * form applies.
 */
using System.ComponentModel;
using Dorderix.Xml;

namespace GateWay.XmlParser.ParamTab
{
    public class ModuleTagInfo : BaseNode, INotifyPropertyChanged
    { 
        public int _nNodeID = -1;
        public string HashCode;
        public int _nParentNodeID = -1;
        public string m_strDisplayName="";
        public string strModuleName;
        private bool _IsSaveTabXml = true;

        public event PropertyChangedEventHandler PropertyChanged;  
        public void OnPropertyChanged(string name)
        {
            // Copying the handler first keeps a concurrent unsubscribe from emptying it between
            // the null check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }       
        /// <summary>
        /// The ID and IsSaveTabXml setters only store changed values and raise no PropertyChanged.
        /// </summary>
        public int nNodeID
        {
            get
            {
                return _nNodeID;
            }
            set
            {
                if (_nNodeID != value)
                {
                    _nNodeID = value;
                }
            }
        }

        public int nParentNodeID
        {
            get
            {
                return _nParentNodeID;
            }
            set
            {
                if (_nParentNodeID != value)
                {
                    _nParentNodeID = value;
                }
            }
        }
        public bool IsSaveTabXml
        {
            get
            {
                return _IsSaveTabXml;
            }
            set
            {
                if (_IsSaveTabXml != value)
                {
                    _IsSaveTabXml = value;
                }
            }
        }

        /// <summary>
        /// Node ID 7 gives "Module 7"; an unset ID gives "Module -1".
        /// </summary>
        public string GetDataPath()
        {
            return "Module " + nNodeID ;
        }

        public virtual AlgorithmTabRoot AlgorithmItems { get; set; }


    }
}
