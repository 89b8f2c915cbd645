using System.Runtime.Serialization;

namespace RalmeTec.RestoreMechanism
{
    /// This means only classes that implements both IActions and ISerializable
    /// can be elements of the RestoreState dll
    /// All actions need to be serializable to be saved in the data.bin file.
    public interface IActions : ISerializable
    {
        /// <summary>
        /// Implementers of ISerializable also need a (SerializationInfo, StreamingContext)
        /// constructor so they can be deserialized.
        /// </summary>
        string GetActionName(); //Required to get the class name.
        void ExecuteAction();
    }
}
