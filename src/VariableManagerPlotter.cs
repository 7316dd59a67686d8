using torneTec.Common.VariableAccessLib;
using torneTec.Visualization.PropertyGrid;
using System;
using System.Runtime.Serialization;

namespace torneTec.Visualization.Instruments.XYPlotter
{
    /// <summary>
    /// Implementation of a variables manager for XYPlotter .
    /// </summary>
    [Serializable()]
    public class VariableManagerPlotter : VariableManager
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="VariableManagerPlotter" /> class.
        /// </summary>
        public VariableManagerPlotter()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance
        /// of the <see cref="VariableManagerPlotter"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> object for this serialization.</param>
        /// <param name="context">The <see cref="StreamingContext"/> for this serialization.</param>
        protected VariableManagerPlotter(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// All supported clipboard format names of variables
        /// </summary>
        public static string[] VariableClipboardFormat { get; set; } =
        {
            "torneTec Variable Description Element",
            "torneTec Variable Information",
            "torneTec Measurement Variable Description Element"
        };

        /// <summary>
        /// Variable access types of the variable manager.
        /// </summary>
        public override VaVariableAccessType VarAccessType { get { return VaVariableAccessType.Vatio; } }

        protected override object RelatedAutomationObject => this._relatedAutomationObject;

        #endregion

        /// <summary>
        /// Set through SetRelatedAutomationObject and exposed only through RelatedAutomationObject.
        /// It stays null until it is set.
        /// </summary>
        object _relatedAutomationObject;

        /// <summary>
        /// Creates <see cref="VariableManagerPropertyAccess"/> for VariableProperties
        /// </summary>
        /// <returns></returns>
        public override VariableManagerPropertyAccess CreateVariableManagerPropertyAccess()
        {
            return new VariableManagerPropertyAccessPlotter(this);
        }

        /// <summary>
        /// Writes the <see cref="VariableManagerPlotter"/> to the provided <see cref="SerializationInfo"/>.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> object for this serialization.</param>
        /// <param name="context">The <see cref="StreamingContext"/> for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // The version entry lets later deserialization recognize data written by this type.
            info.AddValue("VariableManagerPlotter", 1, typeof(int));
        }

        internal void SetRelatedAutomationObject(object relatedAutomationObjectTmp)
        {
            this._relatedAutomationObject = relatedAutomationObjectTmp;
        }
    }
}
