/*
 * Measures elapsed milliseconds with Environment.TickCount, starting at construction. A single
 * field holds the start tick while the timer runs and the elapsed time after Stop, and Interval
 * reads it one way or the other according to the running flag.
 */
using System;

namespace DrateVex.Utility
{
    public class PTimer
    {
        private int _interval;
        private bool _running;

        public string Name { get; set; }

        public PTimer(string name)
        {
            Name = name;
            Start();
        }

        public void Start()
        {
            Reset();
            _running = true;
        }

        public void Stop()
        {
            if (_running)
            {
                _interval = Environment.TickCount - _interval;
            }
            _running = false;
        }

        public void Reset()
        {
            _interval = Environment.TickCount;
        }

        public int Interval
        {
            get
            {
                if (_running)
                {
                    return Environment.TickCount - _interval;
                }

                return _interval;
            }
        }


        /// <summary>
        /// Stops the timer as a side effect, so a second call reports the same stored interval.
        /// </summary>
        public override string ToString()
        {
            Stop();

            return string.Format("{0} completed in {1} ms.", Name, _interval);
        }
    }
}
