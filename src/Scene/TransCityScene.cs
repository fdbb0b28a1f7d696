namespace Scene
{
	/// <summary>
	/// The base-transfer scene. Only its current instance is read (PlanetScene hides the transfer
	/// countdowns while one is open); no code opens it, so it stays null.
	/// </summary>
	public class TransCityScene
	{
		public static TransCityScene transCityScene;
	}
}
