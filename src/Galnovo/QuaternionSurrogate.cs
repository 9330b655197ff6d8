/*
 * Lets surrogate-based .NET serialization store a Unity Quaternion as four named floats, x, y, z
 * and w, and rebuild it from them.
 */
using System.Runtime.Serialization;
using UnityEngine;

namespace Galnovo
{
    [ASurrogate(typeof(QuaternionSurrogate), typeof(Quaternion))]
    sealed class QuaternionSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj,
                                  SerializationInfo info, StreamingContext context)
        {
            Quaternion q = (Quaternion)obj;
            info.AddValue("x", q.x);
            info.AddValue("y", q.y);
            info.AddValue("z", q.z);
            info.AddValue("w", q.w);
        }

        public object SetObjectData(object obj,SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // Quaternion is a struct, so unboxing makes a copy. The edited copy must be boxed back
            // into obj and returned, because the serializer uses the returned object.
            Quaternion q = (Quaternion)obj;
            q.x = (float)info.GetValue("x", typeof(float));
            q.y = (float)info.GetValue("y", typeof(float));
            q.z = (float)info.GetValue("z", typeof(float));
            q.w = (float)info.GetValue("w", typeof(float));
            obj = q;
            return obj;
        }
    }
}
