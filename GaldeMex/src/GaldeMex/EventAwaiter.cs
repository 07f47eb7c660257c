/*
 * Turns a callback into something that can be awaited: the caller subscribes Handler to an event,
 * InternalHandler stores the arguments as a tuple and raises a done flag, and AwaitableResult
 * polls that flag every 200 ms until it is set or an optional millisecond timeout runs out. The
 * three-argument class repeats the four-argument one.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SquidShared;
using Xamarin.Forms;
using System.Net.Http;
using Xamarin.Essentials;

namespace GaldeMex
{
    public class TimeOutException : Exception
    {
        public TimeOutException() : base("TimeOut") { }
    }

    public class EventAwaiter<T1,T2,T3,T4>
    {
        public Action<T1,T2,T3,T4> Handler;
        Tuple<T1,T2,T3,T4> Result;
        bool IsDone;
        bool IsTimed;
        /// <summary>
        /// Milliseconds; 0 means wait forever, and any other value turns on the timeout check.
        /// </summary>
        long TimeOut;
        public EventAwaiter(Int64 inTimeOut=0)
        {
            Handler = InternalHandler;
            
            TimeOut = inTimeOut;
            if (inTimeOut != 0)
            {
                IsTimed = true;
            }
        }
        private void InternalHandler(T1 a, T2 b, T3 c,T4 d)
        {
            this.Result = new Tuple<T1, T2, T3, T4>(a, b, c, d);
            this.IsDone = true;
        }
        public async Task<Tuple<T1, T2, T3, T4>> AwaitableResult()
        {
            // The deadline counts from this call, not from construction, and is checked only after
            // each 200 ms delay, so TimeOutException can arrive up to about 200 ms late.
            DateTime EndTime = DateTime.Now.AddMilliseconds(TimeOut);
            while (!IsDone)
            {
                await Task.Delay(200);
                if (IsTimed)
                {
                    if (DateTime.Now > EndTime)
                    {
                        throw new TimeOutException();
                    }
                }
            }
            // IsDone is never cleared, so later calls return the first captured result at once.
            return Result;
        }
    }
    public class EventAwaiter<T1,T2,T3>
    {
        public Action<T1, T2,T3> Handler;
        Tuple<T1, T2,T3> Result;
        bool IsDone;
        bool IsTimed;
        long TimeOut;
        public EventAwaiter(Int64 inTimeOut = 0)
        {
            Handler = InternalHandler;

            TimeOut = inTimeOut;
            if (inTimeOut != 0)
            {
                IsTimed = true;
            }
        }
        private void InternalHandler(T1 a, T2 b, T3 c)
        {
            this.Result = new Tuple<T1, T2, T3>(a, b, c);
            this.IsDone = true;
        }
        public async Task<Tuple<T1, T2,T3>> AwaitableResult()
        {
            DateTime EndTime = DateTime.Now.AddMilliseconds(TimeOut);
            while (!IsDone)
            {
                await Task.Delay(200);
                if (IsTimed)
                {
                    if (DateTime.Now > EndTime)
                    {
                        throw new TimeOutException();
                    }
                }
            }
            return Result;
        }
    }

}
