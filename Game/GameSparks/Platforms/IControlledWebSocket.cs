/*
 * Extends IGameSparksWebSocket with Trigger methods for open, close, error and message, a
 * bool-returning Update, and a read-only SocketId.
 */
namespace GameSparks.Platforms{
	public interface IControlledWebSocket : IGameSparksWebSocket
	{
		void TriggerOnClose();
		void TriggerOnOpen();
		void TriggerOnError( string message );
		void TriggerOnMessage( string message );
		bool Update();
		int SocketId { 
			get;
		}

	}
}
