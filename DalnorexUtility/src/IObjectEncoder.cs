/*
 * Binary contract that turns objects into bytes and back, and reports its ContentType.
 */
using System;

namespace Dalnorex.Utility
{
    public interface IObjectEncoder
    {
        string ContentType{get;}
        byte[] ToBytes(object obj);
        object ToObject(byte[] bytes);
        object ToObject(byte[] bytes, Type type);
        T ToObject<T>(byte[] bytes);
    }


}
