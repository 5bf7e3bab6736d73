using System;
using System.Collections.Generic;
using System.Timers;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace DemoOpcServer
{
    /// <summary>
    /// Carries one scripted step: the leaf path and its raw text value as read from the file.
    /// </summary>
    public class ValueChangedEventArgs : EventArgs
    {
        public string LeafPath { get; set; }
        public string Value { get; set; }

        public ValueChangedEventArgs(string leafPath, string value)
        {
            LeafPath = leafPath;
            Value = value;
        }
    }


    /// <summary>
    /// Replays a list of leaf values in order, one per timer tick, raising ValueChanged for each.
    /// Delay is the tick interval in milliseconds; with Loop set the list repeats, otherwise the
    /// timer stops after the last entry.
    /// </summary>
    public class ValueChanger
    {
        public delegate void ValueChangedHandler(object sender, ValueChangedEventArgs eventArgs);
        public event ValueChangedHandler ValueChanged;

        public List<LeafWithValue> LeafsWithValue { get; set; }
        public bool Loop { get; set; }
        public long Delay { get; set; }

        private int listPosition;
        private Timer timer = new Timer();


        public ValueChanger()
        {
            LeafsWithValue = new List<LeafWithValue>();
        }

        public void Start()
        {
            // A Delay of zero or less, including a missing or unparseable Delay attribute, or an
            // empty list leaves the timer unstarted, so this sequence never plays.
            if (Delay > 0 && LeafsWithValue.Count > 0)
            {
                // A finished sequence starts over from its first entry.
                listPosition %= LeafsWithValue.Count;
                this.timer.Interval = Delay;
                this.timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);
                this.timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                this.timer.Start();
            }
        }

        public void Stop()
        {
            timer.Stop();
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers run off the
        /// caller's thread; ticks that overlap run one after another.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            LeafWithValue leafWithValue = LeafsWithValue[listPosition];
            Trace.WriteLine(string.Format("Setting Leaf Value: Leaf '{0}', Value '{1}'", leafWithValue.leafName, leafWithValue.leafValue));

            if (ValueChanged != null)
            {
                ValueChanged(this, new ValueChangedEventArgs(leafWithValue.leafName, leafWithValue.leafValue));
            }            

            // Advance only after raising the event, so the first tick plays entry 0.
            listPosition++;

            // Example: with three entries, ticks play 0, 1, 2; after the third, listPosition is 3
            // and either wraps to 0 or the timer stops.
            if (listPosition >= LeafsWithValue.Count)
            {
                if (Loop)
                {
                    listPosition = 0;
                }
                else
                {
                    Stop();
                }
            }
        }
    }
}
