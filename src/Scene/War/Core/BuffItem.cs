/*
 * Delegates for sound events (audio name, volume) and BFEventArgs events.
 */
namespace Scene.War.Core
{
	public delegate void BFSEEventHandler(string audio, float volume);

	public delegate void BFEventHandler(BFEventArgs args);
}
