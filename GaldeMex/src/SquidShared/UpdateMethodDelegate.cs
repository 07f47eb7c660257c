/*
 * Declares a callback that receives an integer id, an operation string and a dictionary of string
 * data.
 */
using System.Collections.Generic;

namespace SquidShared
{
    public delegate void UpdateMethodDelegate(int id,string op,Dictionary<string,string> data);
}
