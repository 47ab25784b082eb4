/*
 * Declares reading and writing of string, integer and enum settings, each addressed by a key and a
 * name. Each read method has a matching write method for the same value type.
 */
using System;

namespace GameKnight
{
    public interface IConfigFile
    {
        String Read(String Key, String Name);        
        T ReadEnum<T>(String Key, string Name);
        Int32 ReadInt(String Key, String Name);
        Int32 ReadInt(String Key, String Name, Int32 DefaultValue);
        void Write(String Key, String Name, String Value);
        void WriteInt(String Key, String Name, Int32 Value);
        void WriteEnum<T>(String Key, String Name, T Value);
    }
}
