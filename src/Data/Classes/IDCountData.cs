/*
 * Pairs an ID with a count and a slot position, either read from XML or set directly through the
 * two-argument constructor.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes {
    public class IDCountData : DataBase, IComparable<IDCountData> {
        public int ID;
        public int Count;
        public int Pos;

        public IDCountData() {

        }

        public IDCountData(int id, int count) {
            ID = id;
            Count = count;
        }

        public IDCountData(XElement xml)
            : base(xml) {
        }

        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case ("ID"):ID =  xml.Int32Value(); break;
                case ("Count"):Count = xml.Int32Value(); break;
                case ("Pos"):Pos = xml.Int32Value(); break;
            }
        }

        /// <summary>
        /// Sorts by descending ID: when comparing IDs 3 and 8, other.ID - ID puts 8 first. Count
        /// and Pos play no part in the order.
        /// </summary>
        public int CompareTo(IDCountData other) {
            return other.ID - ID;
        }
    }
}
