/*
 * Extends IGameSparksTimer with Update(long ticks), which feeds ticks in from outside.
 */
namespace GameSparks.Platforms{
	public interface IControlledTimer : IGameSparksTimer{
		void Update(long ticks);
	}
}
