/*
 * Adds up the millisecond deltas pushed by a TimerController and runs the callback whenever the total
 * passes the interval, carrying the remainder forward; SetController registers the timer and Stop
 * unregisters it.
 */
using System;

namespace GameSparks.Platforms{
	public class UnityTimer : IControlledTimer , IGameSparksTimer {

		private Action callback;
		private int interval;
		private long elapsedTicks;
		private bool running = false;
		private TimerController controller;

	    public void SetController(TimerController controller)
	    {
	        this.controller = controller;
	        controller.AddTimer(this);
	    }

	    public void Initialize (int interval, Action callback)
		{
			this.callback = callback;
			this.interval = interval;
			this.running = true;
		}

		public void Trigger ()
		{
		}

		public void Stop ()
		{
			this.running = false;
			this.callback = null;
		    controller.RemoveTimer(this);
		}

		public void Update (long ticks)
		{
			if(running)
			{
				elapsedTicks += ticks;

				// Fires at most once per Update: with an interval of 100 and deltas of 60, the
				// second update reaches 120, fires once and keeps 20.
				if (elapsedTicks > interval) {
					elapsedTicks -= interval;
					if(this.callback != null)
						callback ();
				}
			}
		}
	}
}
