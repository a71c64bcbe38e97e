namespace Apps.XmlParser.ParamTab
{
    /// <summary>
    /// One row of a list of added sub-modules: the sub-module (info), whether its details are open
    /// and the tab root those details show (ListSource).
    /// </summary>
    public class SubData_EdgeInspGroup : SubData
    {
        public SubModuleInfo info;
        private bool isOpenDetail;
        private object listSource;

        public bool IsOpenDetail
        {
            get => isOpenDetail;
            set
            {
                if (isOpenDetail != value)
                {
                    isOpenDetail = value;
                    OnPropertyChanged("IsOpenDetail");
                }
            }
        }

        public SubAlgorithmTabRoot SourceTab
        {
            get => info?.AlgorithmRoot;
        }

        public object ListSource
        {
            get => listSource;
        }

        /// <summary>Shows the tabs of source in the details, or none for null.</summary>
        public void SetListSource(SubModuleInfo source, int index)
        {
            listSource = source?.AlgorithmRoot;
            OnPropertyChanged("ListSource");
        }
    }
}
