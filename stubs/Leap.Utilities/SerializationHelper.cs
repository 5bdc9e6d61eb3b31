// Stands in for the Leap.Utilities library, which no registry serves: only the members that Properties calls.
namespace Leap.Utilities
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;

    public static class SerializationHelper
    {
        public static void SerializeWithDataContract<T>(T obj, string path)
        {
            SerializeWithDataContract(obj, path, Type.EmptyTypes);
        }

        public static void SerializeWithDataContract<T>(T obj, string path, Type[] knownTypes)
        {
            using (FileStream stream = File.Create(path))
            {
                new DataContractSerializer(typeof(T), knownTypes).WriteObject(stream, obj);
            }
        }

        public static T DeserializeWithDataContractFromFile<T>(string path, Type[] knownTypes)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                return (T)new DataContractSerializer(typeof(T), knownTypes).ReadObject(stream);
            }
        }
    }
}
