/*
 * Measures the whole milliseconds elapsed between Update calls and hands that delta to every registered
 * timer, so timers advance by the real time that has passed rather than by a fixed step per frame.
 */
using System;
using System.Collections.Generic;

namespace GameSparks.Platforms{
	public class TimerController {

	    List<IControlledTimer> timers = new List<IControlledTimer>();

		long timeOfLastUpdate;

		public void Initialize(){
			// Must run before the first Update, because timeOfLastUpdate otherwise starts at zero
			// and the first delta would count every tick since DateTime's origin.
			timeOfLastUpdate = DateTime.UtcNow.Ticks;
		}

		public void Update()
		{
			long timeSinceLastUpdate = (DateTime.UtcNow.Ticks - timeOfLastUpdate) / TimeSpan.TicksPerMillisecond;
			// Advancing by the measured delta leaves no gap between one update's measured span and
			// the next.
			timeOfLastUpdate += timeSinceLastUpdate * TimeSpan.TicksPerMillisecond;
			foreach (IControlledTimer timer in timers.ToArray()) 
			{
				timer.Update(timeSinceLastUpdate);
			}
		}

		public void AddTimer(IControlledTimer timer)
		{
			timers.Add (timer);
		}

		public void RemoveTimer(IControlledTimer timer)
		{
			timers.Remove (timer);
		}

	}
}
