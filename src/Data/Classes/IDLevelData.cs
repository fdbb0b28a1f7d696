/*
 * Pairs an ID with a level read from XML; unlike IDValueData, it offers no XElement constructor.
 */
using System.Xml.Linq;

namespace Data.Classes {
    public class IDLevelData : DataBase {
        public int ID;
        public int Level;

        public IDLevelData() {
        }

        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case ("ID"): ID = xml.Int32Value(); break;
                case ("Level"): Level = xml.Int32Value(); break;
            }
        }
    }
}
