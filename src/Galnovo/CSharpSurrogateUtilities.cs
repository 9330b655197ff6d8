/*
 * Binary serialization surrogates for Unity's Color32 and Color, which store each channel under
 * the keys r, g, b and a. Each surrogate class carries an ASurrogate attribute naming itself and
 * the type it handles. CreateSurrogateSelector scans this assembly for those attributes and builds
 * one SurrogateSelector to hand to a formatter.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

namespace Galnovo
{
    [ASurrogate(typeof(Color32Surrogate), typeof(Color32))]
    public sealed class Color32Surrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            Color32 color32 = (Color32)obj;
            info.AddValue("r", color32.r);
            info.AddValue("g", color32.g);
            info.AddValue("b", color32.b);
            info.AddValue("a", color32.a);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // Color32 is a struct, so the channels are written into an unboxed copy; that copy has
            // to be reboxed and returned for the formatter to see the restored values.
            Color32 color32 = (Color32)obj;
            color32.r = (byte)info.GetValue("r", typeof(byte));
            color32.g = (byte)info.GetValue("g", typeof(byte));
            color32.b = (byte)info.GetValue("b", typeof(byte));
            color32.a = (byte)info.GetValue("a", typeof(byte));
            obj = color32;
            return obj;
        }
    }

    [ASurrogate(typeof(ColorSurrogate), typeof(Color))]
    internal sealed class ColorSurrogate : ISerializationSurrogate
    {
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            Color color = (Color)obj;
            info.AddValue("r", color.r);
            info.AddValue("g", color.g);
            info.AddValue("b", color.b);
            info.AddValue("a", color.a);
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            // This uses the same reboxing as Color32, with float channels instead of bytes.
            Color color = (Color)obj;
            color.r = (float)info.GetValue("r", typeof(float));
            color.g = (float)info.GetValue("g", typeof(float));
            color.b = (float)info.GetValue("b", typeof(float));
            color.a = (float)info.GetValue("a", typeof(float));
            obj = color;
            return obj;
        }
    }

    /// <summary>
    /// The surrogate type is created with Activator.CreateInstance, so it needs a public
    /// parameterless constructor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ASurrogate : Attribute
    {
        public Type SurrogateType { get; private set; }
        public Type TargetType { get; private set; }

        public ASurrogate(Type surrogateType, Type targetType)
        {
            SurrogateType = surrogateType;
            TargetType = targetType;
        }
    }

    public static class CSharpSurrogateUtilities
    {
        /// <summary>
        /// Holds an instance of every [ASurrogate] class of this assembly for its target type, in
        /// every streaming context.
        /// </summary>
        public static SurrogateSelector CreateSurrogateSelector()
        {
            SurrogateSelector selector = new SurrogateSelector();
            // GetTypes includes non-public types, so internal surrogates such as ColorSurrogate
            // are found too. Two attributes with the same target type would make AddSurrogate
            // throw, since a selector holds one surrogate per type and context.
            foreach (Type type in typeof(CSharpSurrogateUtilities).Assembly.GetTypes())
            {
                ASurrogate surrogate = (ASurrogate)Attribute.GetCustomAttribute(type, typeof(ASurrogate));
                if (surrogate != null)
                {
                    selector.AddSurrogate(surrogate.TargetType, new StreamingContext(StreamingContextStates.All), (ISerializationSurrogate)Activator.CreateInstance(surrogate.SurrogateType));
                }
            }
            return selector;
        }
    }
}
