/*
 * Holds an item's static description read from XML: an ID, a name, text, a class and two point
 * values, each matched by element name.
 */
using System.Xml.Linq;
using UnityEngine;

namespace Data.Classes {
    public class ItemResData : DataBase {
        public int ResID;
        public string Name;
        public string Desc;
        public int Class;
        public int OldPoint;
        public int PointSell;

        public ItemResData() {

        }

        public ItemResData(XElement xml)
            : base(xml) {
        }

        /// <summary>
        /// Unknown element names are skipped, so any field without a matching element stays 0 or
        /// null.
        /// </summary>
        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case ("ResID"): ResID = xml.Int32Value(); break;
                case ("Name"): Name = xml.StringValue(); break;
                case ("Desc"): Desc = xml.StringValue(); break;
                case ("Class"): Class = xml.Int32Value(); break;
                case ("OldPoint"): OldPoint = xml.Int32Value(); break;
                case ("PointSell"): PointSell = xml.Int32Value(); break;
            }
        }
    }
}
