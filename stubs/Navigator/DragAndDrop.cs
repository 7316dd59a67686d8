// Stand-in for the host's navigator drag and drop: drag sources and the merger that collects dragged variables. Written from what the XY plotter calls.
using System.Collections.Generic;
using System.Windows.Forms;
using torneTec.Common.VariableAccessLib;

namespace torneTec.Visualization.DragAndDrop
{
    /// <summary>A node the host tree can start a drag from.</summary>
    public interface IDragDataProvider
    {
        string[] GetSupportedDragFormats();

        /// <summary>A merger for <paramref name="format"/>, or null when the format is not supported.</summary>
        IDragDataMerger CreateDragDataMerger(string format);

        void InsertDragData(IDragDataMerger merger);
    }

    /// <summary>Collects the drag data of one format from one or more sources.</summary>
    public interface IDragDataMerger
    {
        string Format { get; }

        void Append(object data);

        /// <summary>Puts the collected data into <paramref name="dataObject"/> under Format.</summary>
        void SetData(IDataObject dataObject);
    }

    /// <summary>Collects variable infos for the format "torneTec Variable Information".</summary>
    public class DragDataMergerVariables : IDragDataMerger
    {
        public const string VariableInformationFormat = "torneTec Variable Information";

        private readonly IVaVariableAccessManager accessManager;
        private readonly List<IVaVariableInfo> variables = new List<IVaVariableInfo>();

        public DragDataMergerVariables(IVaVariableAccessManager accessManager)
        {
            this.accessManager = accessManager;
        }

        public string Format => VariableInformationFormat;

        public IList<IVaVariableInfo> Variables => this.variables;

        /// <summary>Takes an IVaVariableInfo or the members of an IVaVariableInfos; null is skipped.</summary>
        public void Append(object data)
        {
            if (data is IVaVariableInfo info)
            {
                this.variables.Add(info);
            }
            else if (data is IVaVariableInfos infos)
            {
                this.variables.AddRange(infos);
            }
        }

        /// <summary>The collected variables as the access manager's variable-info list.</summary>
        public IVaVariableInfos GetVariableInfos()
        {
            var infos = (IVaVariableInfos)this.accessManager.CreateInstance(typeof(IVaVariableInfos).GUID);
            foreach (IVaVariableInfo info in this.variables)
            {
                infos.Add(info);
            }

            return infos;
        }

        public void SetData(IDataObject dataObject)
        {
            if (this.variables.Count > 0)
            {
                dataObject.SetData(this.Format, this.accessManager != null ? (object)this.GetVariableInfos() : this.variables.ToArray());
            }
        }
    }
}
