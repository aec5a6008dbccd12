/*
 * Runs the abstract Update on a dedicated thread once per UpdateRate milliseconds until Running is
 * cleared or Update throws, then calls Shutdown on that thread. Start launches it; Stop clears
 * Running, waits briefly and reports whether ErrorText stays empty.
 */
using System;
using System.Threading;
using System.Diagnostics;

namespace Dalnorex
{
    public abstract class ThreadedSystem
    {
        private Thread SystemThread;

        public string ErrorText { get; protected set; }
        public int UpdateRate { get; set; }
        public bool Running { get; private set; }

        protected abstract void Update();
        protected abstract void Shutdown();

        void EntryPoint()
        {
            try
            {
                var watch = new Stopwatch();
                while (Running)
                {
                    watch.Start();
                    Update();
                    watch.Stop();

                    // Sleeps the rest of the period: UpdateRate 16 and a 5 ms Update give an 11 ms
                    // sleep; a slower Update gets no sleep.
                    if (watch.ElapsedMilliseconds < UpdateRate)
                    {
                        Thread.Sleep(UpdateRate - (int)watch.ElapsedMilliseconds);
                    }
                    watch.Reset();
                }
            }
            catch (Exception e)
            {
                // An exception ends the loop, and Shutdown still runs.
                ErrorText = e.ToString();
            }

            Shutdown();
            Running = false;
        }

        public void Start()
        {
            if (!Running)
            {
                // A previous thread may still be finishing after Stop; wait for it to end first.
                if (SystemThread != null)
                {
                    SystemThread.Join();
                }
                Running = true;
                SystemThread = new Thread(EntryPoint);
                SystemThread.Start();
            }
        }

        public bool Stop()
        {
            Running = false;
            try
            {
                // Waits at most two periods, so the thread may still be running when Stop returns.
                SystemThread.Join(2 * UpdateRate);
            }
            catch (Exception e)
            {
                ErrorText = e.ToString();
            }
            return string.IsNullOrEmpty(ErrorText);
        }
    }
}
