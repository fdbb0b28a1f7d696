/*
 * Reads a hero's display and combat values from the child elements of an XML node, matching the
 * element names and ignoring any name it does not know.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;

namespace Scene.War.Core {
    public class WarHeroData {
        public string head = "default";
        public string name = string.Empty;
        public float hp, mp;
        public float attack, armor;

        public float speed;


        public WarHeroData(XElement xml) {
            // A null node leaves every field at its default, including head "default" and an empty
            // name.
            if (xml != null) {
                foreach (var e in xml.Elements()) {
                    // When an element name appears more than once, the later value overwrites the
                    // earlier one.
                    switch (e.Name.ToString()) {
                        case "HP":
                            hp = e.SingleValue();
                            break;
                        case "MP":
                            mp = e.SingleValue();
                            break;
                        case "Attack":
                            attack = e.SingleValue();
                            break;
                        case "Armor":
                            armor = e.SingleValue();
                            break;
                        case "Head":
                            int id = e.Int32Value();
                            // Head ids of 0 or less keep "default"; an id of 7 becomes "7".
                            if (id > 0) {
                                head = "" + id;
                            }
                            break;
                        case "HeroName":
                            name = e.StringValue();
                            break;
                    }
                }
            }
        }
    }
}
