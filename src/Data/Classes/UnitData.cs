/*
 * Builds unit definitions from XML. DataBase.Parse hands each child element of a unit node to
 * ParseNode, which copies a known element's value into the field of the same name and builds a
 * nested Weapon from a Weapon element. Weapon overrides Parse: after its own children are read, it
 * collects Bonus children into an array and raises AnchorCount and Attacks to at least 1. Bonus
 * reads three values per entry. Elements with no matching case are ignored. Fields whose element
 * is absent keep their earlier value, which matters when an existing object is parsed again.
 */
#region U3D
using System.Xml.Linq;
#endregion

namespace Data.Classes
{
    /// <summary>
    /// Either built by the XML constructor or created empty and filled by a later Parse call, as
    /// DataUtil.PareseDicNode does through its new() constraint.
    /// </summary>
    public class UnitData : DataBase
    {
        #region Fields
        public int ID;
        public string Name;
        public string TypeMask;
        public int HP;
        public float Speed;
        public int R;
        public int Armor;
        public int Popu;
        public int FightValue;
        /// <summary>
        /// Null until a Weapon element is read. Each Weapon element builds a fresh object, so with
        /// several elements the last one wins. A re-parse without a Weapon element leaves the old
        /// weapon in place.
        /// </summary>
        public Weapon weaponData;
        public string SEDie;
        #endregion

        #region Constructors
        public UnitData()
        {
        }

        /// <summary>
        /// The base constructor calls the virtual Parse, so every field is already filled when this
        /// empty body runs.
        /// </summary>
        public UnitData(XElement xml)
            : base(xml)
        {
        }
        #endregion

        #region Methods
        public override void ParseNode(XElement xml)
        {

            // XName.ToString puts any namespace in braces before the local name, so only elements
            // without a namespace match these cases.
            switch (xml.Name.ToString())
            {
                case "ID":
                    ID = xml.Int32Value();
                    break;
                case "Name":
                    Name = xml.StringValue();
                    break;
                case "TypeMask":
                    TypeMask = xml.StringValue();
                    break;
                case "HP":
                    HP = xml.Int32Value();
                    break;
                case "Speed":
                    Speed = xml.SingleValue();
                    break;
                case "R":
                    R = xml.Int32Value();
                    break;
                case "Armor":
                    Armor = xml.Int32Value();
                    break;
                case "Popu":
                    Popu = xml.Int32Value();
                    break;
                case "FightValue":
                    FightValue = xml.Int32Value();
                    break;
                    case "SEDie":
                    SEDie  = xml.StringValue();
                    break;
                        
                // The Weapon constructor parses this element's whole subtree, including its Bonus
                // entries and the minimum-of-1 adjustments.
                case "Weapon":
                        weaponData = new Weapon(xml);
                    break;
                    
                    
            }
        }
        #endregion
        
        #region SubClass
        /// <summary>
        /// Filled in two passes: ParseNode handles the scalar child elements, then the Parse
        /// override gathers Bonus children and adjusts the counts.
        /// </summary>
        public class Weapon : DataBase
        {
            /// <summary>
            /// 武器名称
            /// </summary>
            public string Name;
            /// <summary>
            /// 武器类型
            /// </summary>
            public string Type;
            /// <summary>
            /// 目标掩码
            /// </summary>
            public string TargetMask1;
            /// <summary>
            /// 目标掩码
            /// </summary>
            public string TargetMask2;
            /// <summary>
            /// 动画编号
            /// </summary>
            public int AniIndex;
            /// <summary>
            /// 锚点数量
            /// </summary>
            public int AnchorCount;
            /// <summary>
            /// 攻击次数
            /// </summary>
            public int Attacks;
            /// <summary>
            /// Aoe范围类型
            /// </summary>
            public string RangeType;
            /// <summary>
            /// Aoe半径
            /// </summary>
            public int Radius;
            /// <summary>
            /// Aoe下降率
            /// </summary>
            public float RangeRatio;
            /// <summary>
            /// 伤害
            /// </summary>
            public int Damage;
            /// <summary>
            /// 最大范围
            /// </summary>
            public int RangeMax;
            /// <summary>
            /// 冷却
            /// </summary>
            public int Cooldown;
            /// <summary>
            /// 准备
            /// </summary>
            public int PrepareTime;
            /// <summary>
            /// 攻击时间
            /// </summary>
            public int StartTime;
            /// <summary>
            /// 持续时间
            /// </summary>
            public int LastTime;
            /// <summary>
            /// 释放偏移
            /// </summary>
            public int OffsetTime;
            /// <summary>
            /// 释放间隔
            /// </summary>
            public int IntervalTime;
            /// <summary>
            /// 释放中
            /// </summary>
            public int ReleaseTime;
            /// <summary>
            /// 投射类型
            /// Flying || Tracking
            /// </summary>
            public string TrackType;
            /// <summary>
            /// 连射连数
            /// </summary>
            public int ChainCount;
            /// <summary>
            /// 连射下降率
            /// </summary>
            public float ChainRatio;
            /// <summary>
            /// Step 数量
            /// </summary>
            public int StepCount;
            /// <summary>
            /// Step 间隔
            /// </summary>
            public int StepInterval;
            /// <summary>
            /// 长度
            /// </summary>
            public int Length;
            /// <summary>
            /// 飞行速度
            /// </summary>
            public float Speed;
            /// <summary>
            /// 攻击音效
            /// </summary>
            public string SEAttack;

            /// <summary>
            /// Bonus
            /// </summary>
            public Bonus[] Bonuses = { };


        #region Constructors

        public Weapon()
        {
        }

        /// <summary>
        /// C# runs field initializers, including the empty Bonuses array, before the base
        /// constructor calls Parse, so the initializer never overwrites parsed values.
        /// </summary>
        public Weapon(XElement xml)
            : base(xml)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// The order matters: the scalar fields must be read before AnchorCount and Attacks are
        /// clamped, or the clamp would be overwritten.
        /// </summary>
        public override void Parse(XElement xml)
            {
                base.Parse(xml);
               
                // Bonus elements also reach ParseNode through base.Parse, where no case matches,
                // so they are only read here. A Bonus element with no child elements becomes a
                // null entry in the array.
                Bonuses = DataUtil.PareseArrayNode<Bonus>(xml, "Bonus");


                // A missing, zero or negative value ends up as 1, for example AnchorCount 0
                // becomes 1 and 3 stays 3, so later code can count on at least one anchor and one
                // attack.
                this.AnchorCount = UnityEngine.Mathf.Max(1, this.AnchorCount);
                this.Attacks = UnityEngine.Mathf.Max(1, this.Attacks);
            }

            public override void ParseNode(XElement xml)
            {
                
                switch (xml.Name.ToString())
                {
                    case "Name":
                        this.Name = xml.StringValue();
                        break;
                    case "Type":
                        this.Type  = xml.StringValue();
                        break;
                    case "TargetMask1":
                        this.TargetMask1 = xml.StringValue();
                        break;
                    case "TargetMask2":
                        this.TargetMask2 = xml.StringValue();
                        break;
                    case "AniIndex":
                        this.AniIndex = xml.Int32Value();
                        break;
                    case "AnchorCount":
                        this.AnchorCount = xml.Int32Value();
                        break;
                    case "Attacks":
                        this.Attacks = xml.Int32Value();
                        break;
                    case "RangeType":
                        this.RangeType = xml.StringValue();
                        break;
                    case "Radius":
                        this.Radius = xml.Int32Value();
                        break;
                    case "RangeRatio":
                        this.RangeRatio = xml.SingleValue();
                        break;
                    case "Damage":
                        this.Damage = xml.Int32Value();
                        break;
                    // Range is accepted as another name for RangeMax. If both appear, the one
                    // later in document order wins.
                    case "Range":
                    case "RangeMax":
                        this.RangeMax = xml.Int32Value();
                        break;
                    case "Cooldown":
                        this.Cooldown = xml.Int32Value();
                        break;
                    case "PrepareTime":
                        this.PrepareTime = xml.Int32Value();
                        break;
                    case "StartTime":
                        this.StartTime = xml.Int32Value();
                        break;
                    case "LastTime":
                        this.LastTime = xml.Int32Value();
                        break;
                    case "OffsetTime":
                        this.OffsetTime = xml.Int32Value();
                        break;
                    case "IntervalTime":
                        this.IntervalTime = xml.Int32Value();
                        break;
                    case "ReleaseTime":
                        this.ReleaseTime = xml.Int32Value();
                        break;
                    case "TrackType":
                        this.TrackType = xml.StringValue();
                        break;
                    case "ChainCount":
                        this.ChainCount = xml.Int32Value();
                        break;
                    case "ChainRatio":
                        this.ChainRatio = xml.SingleValue();
                        break;
                    case "StepCount":
                        this.StepCount = xml.Int32Value();
                        break;
                    case "StepInterval":
                        this.StepInterval = xml.Int32Value();
                        break;
                    case "Length":
                        this.Length = xml.Int32Value();
                        break;
                    case "Speed":
                        this.Speed = xml.SingleValue();
                        break;
                       case "SEAttack":
                        this.SEAttack = xml.StringValue();
                        break;

                }
            }
        #endregion

        #region SubClass

        /// <summary>
        /// One entry of the weapon's Bonuses array, filled from the Mask, Value and Rate child
        /// elements. Other children are ignored.
        /// </summary>
        public class Bonus : DataBase
        {
            /// <summary>
            /// 目标掩码
            /// </summary>
            public string Mask;
            /// <summary>
            /// 加值
            /// </summary>
            public float Value;
            /// <summary>
            /// 加成比率
            /// </summary>
            public float Rate;

            #region Constructors
        public Bonus()
        {
        }

        public Bonus(XElement xml)
            : base(xml)
        {
        }
        #endregion
            public override void ParseNode(XElement xml)
            {
                switch (xml.Name.ToString())
                {
                    case "Mask":
                        this.Mask = xml.StringValue();
                        break;
                    case "Value":
                        this.Value = xml.SingleValue();
                        break;
                    case "Rate":
                        this.Rate = xml.SingleValue();
                        break;
                }
            }
        }
        #endregion
        #endregion
    }
    }
}
