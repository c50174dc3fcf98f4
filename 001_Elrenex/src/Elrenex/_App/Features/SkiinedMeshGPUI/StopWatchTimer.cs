/*
 * Wraps a Stopwatch to keep a scaled clock: each Tick adds the real milliseconds since the
 * previous Tick, times TimeMultiplier, to a running total. Restart and Reset zero that total and
 * set the multiplier back to 1.
 */
using System;
using System.Diagnostics;

namespace Elrenex._App.Features.SkiinedMeshGPUI
{
    public class StopWatchTimer
    {
        Stopwatch s = new Stopwatch();
		
        public double TimeMultiplier = 1;
        
        /// <summary>
        /// Scaled milliseconds summed over all Ticks, and the raw elapsed time at the last Tick.
        /// </summary>
        double _modified_time;
        double _previous_true_elapsed;

        public void Start (){
            s.Start();
        }

        public void Stop (){
            s.Stop();
        }
		
        public void Restart (){
            _previous_true_elapsed = 0;
            TimeMultiplier = 1;
            _modified_time = 0;
            s.Restart();
        }
		
		public void Reset(){
			_previous_true_elapsed = 0;
            TimeMultiplier = 1;
            _modified_time = 0;
			s.Reset();
		}
		
        public bool IsRunning{
            get{ return s.IsRunning; }
        }
        
        public double Tick()
        {
            // Clamps negative speeds to zero, so the total never runs backwards.
            TimeMultiplier = Math.Max(0, TimeMultiplier);
            
            double elapsed = s.Elapsed.TotalMilliseconds;
            double delta = elapsed - _previous_true_elapsed;
            // For example, with a multiplier of 2, 10 real ms since the last Tick add 20 ms.
            double modifiedDelta = TimeMultiplier * delta;
            _modified_time += modifiedDelta;

            _previous_true_elapsed = elapsed;
            return _modified_time;
        }
    }
}
