/*
 * Declares a named button tied to its controller, with a settable integer value.
 */
using System;

namespace GameKnight
{
    public interface IButton
    {
        IController Controller { get; }
        String Name { get; }
        Int32 Value { get; set; }            
    }
}
