using System.Collections.Generic;
using System.Xml.Linq;

namespace Data.Classes {
	/// <summary>
	/// A hero's 5 by 5 formation grid, read from HeroData/Formations/row or War/Source|Dest/Formation.
	/// The grid text is 25 comma-separated ints, row by row, e.g. "0,0,0,0,0,0,1,0,2,0,...": a
	/// cell holds 0 (empty) or the 1-based soldier slot Pos placed there.
	/// </summary>
	public class FormationData : DataBase
	{
		private const int Size = 5;

		/// <summary>
		/// Data[row][col].
		/// </summary>
		public int[][] Data = NewGrid ();
		public string Name;
		public bool Lock;

		public bool IsEmpty {
			get {
				foreach (int[] row in Data) {
					foreach (int cell in row) {
						if (cell != 0)
							return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// The string My_HeroEditFormation sends: the grid text, "|", then Name, e.g.
		/// "0,0,...,0|Wedge". The grid text holds no "|", so the name is everything after the
		/// first one.
		/// </summary>
		public string Result {
			get { return GridText () + "|" + Name; }
		}

		public FormationData ()
		{

		}

		public FormationData (XElement xml) : base(xml)
		{
		}

		private static int[][] NewGrid()
		{
			int[][] grid = new int[Size][];
			for (int i = 0; i < Size; i++) {
				grid [i] = new int[Size];
			}
			return grid;
		}

		private string GridText()
		{
			List<string> cells = new List<string> ();
			foreach (int[] row in Data) {
				foreach (int cell in row) {
					cells.Add (cell.ToString ());
				}
			}
			return string.Join (",", cells.ToArray ());
		}

		public override void ParseNode(XElement xml)
		{
			switch (xml.Name.ToString ()) {
			case "Name":
				Name = xml.StringValue ();
				break;
			case "Lock":
				Lock = xml.BooleanValue ();
				break;
			case "Formation":
				// Missing or bad cells read as 0.
				string[] cells = xml.StringValue ().Split (',');
				Data = NewGrid ();
				for (int i = 0; i < cells.Length && i < Size * Size; i++) {
					int.TryParse (cells [i], out Data [i / Size] [i % Size]);
				}
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Puts the slots 1 to count into distinct random cells, all others 0. The seeded war
		/// generator makes the same seed give the same grid, so a replayed battle matches.
		/// </summary>
		public void Random(int seed, int count)
		{
			Scene.War.Core.Random random = new Scene.War.Core.Random (seed);
			List<int> free = new List<int> ();
			for (int i = 0; i < Size * Size; i++) {
				free.Add (i);
			}
			Data = NewGrid ();
			for (int pos = 1; pos <= count && free.Count > 0; pos++) {
				int index = random.NextMax (free.Count);
				Data [free [index] / Size] [free [index] % Size] = pos;
				free.RemoveAt (index);
			}
		}

		public FormationData Clone()
		{
			FormationData data = new FormationData ();
			data.Name = Name;
			data.Lock = Lock;
			for (int i = 0; i < Size; i++) {
				Data [i].CopyTo (data.Data [i], 0);
			}
			return data;
		}

		public override string ToString()
		{
			return GridText ();
		}
	}
}
