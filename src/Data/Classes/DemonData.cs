using System.Xml.Linq;

namespace Data.Classes {
	/// <summary>
	/// A monster on a stage of the monster map, read from Stage/Demon/row and keyed by ID.
	/// </summary>
	public class DemonData : DataBase
	{
		public int ID;
		public int StageID;
		public string Name;
		public int Head;
		public int Level;
		/// <summary>
		/// Lowest hero level allowed to attack it.
		/// </summary>
		public int MinLevel;
		/// <summary>
		/// Action points an attack costs.
		/// </summary>
		public int ActionValue;
		public bool Enabled;
		public IDCountData[] DefSoldiers = new IDCountData[0];

		public DemonData ()
		{

		}

		public override void ParseNode(XElement xml)
		{
			switch (xml.Name.ToString ()) {
			case "ID":
				ID = xml.Int32Value ();
				break;
			case "StageID":
				StageID = xml.Int32Value ();
				break;
			case "Name":
				Name = xml.StringValue ();
				break;
			case "Head":
				Head = xml.Int32Value ();
				break;
			case "Level":
				Level = xml.Int32Value ();
				break;
			case "MinLevel":
				MinLevel = xml.Int32Value ();
				break;
			case "ActionValue":
				ActionValue = xml.Int32Value ();
				break;
			case "Enabled":
				Enabled = xml.BooleanValue ();
				break;
			case "DefSoldiers":
				DefSoldiers = DataUtil.PareseArrayNode<IDCountData> (xml, "row");
				break;
			default:
				break;
			}
		}
	}
}
