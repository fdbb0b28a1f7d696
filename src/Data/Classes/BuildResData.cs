/*
 * Static definition of a building type parsed from XML, including the tech and soldier IDs it
 * contains and its per-level Relation entries.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Data.Classes {
	public class BuildResData : DataBase {
		public int ResID;
		public string Name;
		public string Desc;
		public int Class;
		public int MaxLevel;
		public int MaxCount;
		public int[] ContainTech = new int[0];
		public int[] ContainSoldier = new int[0];
		/// <summary>
		/// BuildData reads entry Level - 1 of this array for a building's modifiers.
		/// </summary>
		public RelationData[] Relation = new RelationData[0];
		public BuildResData ()
		{
		}

		public BuildResData (XElement xml) : base(xml)
		{
		}
		
		public override void ParseNode(XElement xml)
		{
			switch (xml.Name.ToString ()) {
			case "ResID":
				ResID = xml.Int32Value ();
				break;
			case "Name":
				Name = xml.StringValue ();
				break;
			case "Desc":
				Desc = xml.StringValue ().ToNormal ();
				break;
			case "Class":
				Class = xml.Int32Value ();
				break;
			case "MaxLevel":
				MaxLevel = xml.Int32Value ();
				break;
			case "MaxCount":
				MaxCount = xml.Int32Value ();
				break;
			case "ContainTech":
				List<int> containTech = new List<int>();
				// Each row contributes its ID child, and a row without one is skipped instead of
				// adding 0; the ContainSoldier case below reads its rows the same way.
				foreach (XElement i in xml.Elements ("row")) {
					var x = i.Element("ID");
					if (x != null) {
						containTech.Add(x.Int32Value());
					}
				}
				ContainTech = containTech.ToArray();
				break;
			case "ContainSoldier":
				List<int> containSoldier = new List<int>();
				foreach (XElement i in xml.Elements ("row")) {
					var x = i.Element("ID");
					if (x != null) {
						containSoldier.Add(x.Int32Value());
					}
				}
				ContainSoldier = containSoldier.ToArray();
				break;
			case "Relation":
				Relation = DataUtil.PareseArrayNode<RelationData>(xml, "row");
				break;
			}
		}
	}
}
