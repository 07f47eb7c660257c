/*
 * Exception that carries only a message, with no further data.
 */
using System;

namespace SquidShared
{
    public class DownloadException : Exception
    {
        public DownloadException(string message) : base(message)
        {
        }
    }
}
