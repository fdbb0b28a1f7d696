/*
 * Defines one soldier unit type, read from XML: its costs, combat stats, enum-coded categories and
 * an array of RelationData rows. ParseNode fills fields from child elements. Type is parsed from a
 * name, while AttackType, ArmorType, Volume and Category are integer casts, and parsing AttackType
 * also sets a display label. TypeString builds a comma-separated trait label from the unit's
 * TypeMask in the environment's UnitRes table and caches it. CompareTo orders soldiers by Level,
 * then by FightValue, both ascending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Data.Classes
{
    public class SoldierResData : DataBase, IComparable<SoldierResData>
    {
        /// <summary>
        /// 资源ID
        /// </summary>
        public int ResID;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name;
        /// <summary>
        /// 描述
        /// </summary>
        public string Desc;
        /// <summary>
        /// 兵种类型
        /// </summary>
        public int Class;
        /// <summary>
        /// 最大训练数
        /// </summary>
        public int MaxCount;

        /// <summary>
        /// 训练时间
        /// </summary>
        public int BuildTime;

        /// <summary>
        /// 等级
        /// </summary>
        public int Level;
        /// <summary>
        /// 承载量
        /// </summary>
        public int Bear;
        /// <summary>
        /// 兵营类型
        /// </summary>
        public SoldierType Type;

        /// <summary>
        /// 人口
        /// </summary>
        public int Popu;

        /// <summary>
        /// 战斗力
        /// </summary>
        public int FightValue;
        /// <summary>
        /// 生命值
        /// </summary>
        public int HP;
        /// <summary>
        /// 伤害
        /// </summary>
        public int Damage;
        /// <summary>
        /// 伤害类型
        /// </summary>
        public int DamageType;
        /// <summary>
        /// 伤害加成
        /// </summary>
        public string DamageBonus;
        /// <summary>
        /// 攻击限制
        /// </summary>
        public SoldierAttackType AttackType;
        /// <summary>
        /// This display label is set only when AttackType is parsed. It stays null if that element
        /// is absent or holds a value outside the four defined members.
        /// </summary>
        public string attackTypeStr;
        /// <summary>
        /// 射程
        /// </summary>
        public string Range;
        /// <summary>
        /// 防御
        /// </summary>
        public int Armor;
        /// <summary>
        /// 防御类型
        /// </summary>
        public SoldierArmorType ArmorType;
        /// <summary>
        /// 体积
        /// </summary>
        public SoldierVolume Volume;
        /// <summary>
        /// 种类
        /// </summary>
        public SoldierCategory Category;
        /// <summary>
        /// 速度
        /// </summary>
        public int Speed;

        /// <summary>
        /// 关系列表
        /// </summary>
        public RelationData[] Relation = new RelationData[] { };


        /// <summary>
        /// Parsed by name from the Type element, so member names must match the XML text exactly.
        /// </summary>
        public enum SoldierType
        {
            Foot,
            Air,
            Tank,
        }

        /// <summary>
        /// 限制
        /// </summary>
        public enum SoldierAttackType
        {
            /// <summary>
            /// Values come from integer casts, so member order matters: 0 is Unkonw, 1 Ground, 2
            /// Air and 3 All.
            /// </summary>
            Unkonw,
            Ground,
            Air,
            All,
        }
        /// <summary>
        /// 护甲类型
        /// </summary>
        public enum SoldierArmorType
        {
            /// <summary>
            /// Integer 0 maps to Light and 1 maps to Heavy.
            /// </summary>
            Light,
            Heavy,
        }
        /// <summary>
        /// 体积
        /// </summary>
        public enum SoldierVolume
        {
            /// <summary>
            /// Integer 0 maps to S, 1 to M and 2 to L.
            /// </summary>
            S,
            M,
            L,
        }

        /// <summary>
        /// 种类
        /// </summary>
        public enum SoldierCategory
        {
            /// <summary>
            /// Unlike SoldierAttackType, Unkonw comes last here: 0 is Bio, 1 Machine and 2 Unkonw.
            /// </summary>
            Bio,
            Machine,
            Unkonw,
        }
        /// <summary>
        /// Null means the label has not been computed yet; an empty string is a computed, cached
        /// result.
        /// </summary>
        private string _typeString;

        public string TypeString
        {
            get
            {
                if (_typeString == null)
                {
                    UnitData UnitRes;
                    // If the unit has no UnitRes entry, an empty label is cached and the lookup is
                    // never retried.
                    if (!GameData.gameData.envData.UnitRes.TryGetValue(ResID, out UnitRes))
                    {
                        _typeString = string.Empty;
                        return _typeString;
                    }
                    List<string> result = new List<string>();
                    // Splitting on commas and loading the pieces into a set drops empty tokens and
                    // duplicates. Surrounding spaces are kept, so " Mid" would not match "Mid".
                    var typeMask = new HashSet<string>(UnitRes.TypeMask.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries));
                    // Labels are added in a fixed order (size, armor, body type, stealth)
                    // regardless of token order in the mask, and some tokens are renamed. For
                    // example, "Large,Biological,Mid" gives "Medium, Large, Biological". Tokens
                    // not checked below are dropped.
                    if (typeMask.Contains("Small"))
                    {
                        result.Add("Small");
                    }
                    if (typeMask.Contains("Mid"))
                    {
                        result.Add("Medium");
                    }
                    if (typeMask.Contains("Large"))
                    {
                        result.Add("Large");
                    }

                    if (typeMask.Contains("Light"))
                    {
                        result.Add("Light");
                    }
                    if (typeMask.Contains("Armoed"))
                    {
                        result.Add("Armoed");
                    }

                    if (typeMask.Contains("Biological"))
                    {
                        result.Add("Biological");
                    }
                    if (typeMask.Contains("Mechanical"))
                    {
                        result.Add("Mechanical");
                    }

                    if (typeMask.Contains("Stealth"))
                    {
                        result.Add("Invisible");
                    }
                    if (typeMask.Contains("AntiStealth"))
                    {
                        result.Add("Anti-Invisible");
                    }


                    // When no token is recognised, this caches an empty string.
                    _typeString = string.Join(", ", result.ToArray());
                }
                return _typeString;

            }
        }

        public SoldierResData() : base() { }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "ResID":
                    ResID = xml.Int32Value();
                    break;
                case "Name":
                    Name = xml.StringValue();
                    break;
                case "Desc":
                    Desc = xml.StringValue().ToNormal();
                    break;
                case "Class":
                    Class = xml.Int32Value();
                    break;
                case "MaxCount":
                    MaxCount = xml.Int32Value();
                    break;
                case "BuildTime":
                    BuildTime = xml.Int32Value();
                    break;
                case "Level":
                    Level = xml.Int32Value();
                    break;
                case "Bear":
                    Bear = xml.Int32Value();
                    break;
                case "Type":
                    try
                    {
                        // A failed name parse is swallowed, and Type keeps its previous value
                        // (Foot on a fresh object).
                        Type = (SoldierType)Enum.Parse(typeof(SoldierType), xml.StringValue());
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "Popu":
                    Popu = xml.Int32Value();
                    break;
                case "FightValue":
                    FightValue = xml.Int32Value();
                    break;
                case "HP":
                    HP = xml.Int32Value();
                    break;
                case "Damage":
                    Damage = xml.Int32Value();
                    break;
                case "DamageType":
                    DamageType = xml.Int32Value();
                    break;
                case "DamageBonus":
                    DamageBonus = xml.StringValue();
                    break;
                case "AttackType":
                    // The cast accepts any integer; only the four defined members receive a label
                    // below.
                    AttackType = (SoldierAttackType)xml.Int32Value();
                    switch (AttackType)
                    {
                        case SoldierAttackType.Unkonw:
                            attackTypeStr = "----";
                            break;
                        case SoldierAttackType.Ground:
                            attackTypeStr = "Ground";
                            break;
                        case SoldierAttackType.Air:
                            attackTypeStr = "Air";
                            break;
                        case SoldierAttackType.All:
                            attackTypeStr = "All";
                            break;
                        default:
                            break;
                    }
                    break;
                case "Range":
                    Range = xml.StringValue();
                    break;
                case "Armor":
                    Armor = xml.Int32Value();
                    break;
                case "ArmorType":
                    ArmorType = (SoldierArmorType)xml.Int32Value();
                    break;
                case "Volume":
                    Volume = (SoldierVolume)xml.Int32Value();
                    break;
                case "Category":
                    Category = (SoldierCategory)xml.Int32Value();
                    break;
                case "Speed":
                    Speed = xml.Int32Value();
                    break;

                case "Relation":
                    // Replaces the default empty array with one RelationData for each row child.
                    Relation = DataUtil.PareseArrayNode<RelationData>(xml, "row");
                    break;

            }
        }

        /// <summary>
        /// Sorts ascending by Level and breaks ties by FightValue. Level 2 sorts before Level 3
        /// whatever the FightValue, and at equal Level, FightValue 100 sorts before 150 because 100
        /// - 150 is negative.
        /// </summary>
        public int CompareTo(SoldierResData other)
        {
            if (this.Level == other.Level)
            {
                return this.FightValue - other.FightValue;
            }
            else
            {
                return this.Level - other.Level;
            }
        }
    }
}
