/*
 * Pairs an ID with an integer value, set either by the two-argument constructor or from the ID and
 * Value elements; other element names are ignored.
 */
using System.Xml.Linq;

namespace Data.Classes {
    public class IDValueData : DataBase {
        public int ID;
        public int Value;

        public IDValueData() {

        }

        public IDValueData(int id, int value) {
            ID = id;
            Value = value;
        }

        public IDValueData(XElement xml)
            : base(xml) {
        }

        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case ("ID"): ID = xml.Int32Value(); break;
                case ("Value"): Value = xml.Int32Value(); break;
            }
        }
    }
}
