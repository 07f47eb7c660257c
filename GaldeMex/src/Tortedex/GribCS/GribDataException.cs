/*
 * An exception that carries only a message and adds no data or behaviour of its own.
 */
using System;

namespace Tortedex.GribCS
{
    public class GribDataException : Exception
    {
        public GribDataException(string message) : base(message) { }
    }
}
