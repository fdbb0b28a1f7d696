/*
 * Collects, for display, whether one level-up's costs and prerequisites are satisfied. Callers
 * fill the boolean flags and the per-item dictionaries. met combines the flags through subMet (all
 * four cost flags) and checkMet (the building and tech flags), so every one of the six flags must
 * be true for met to be true.
 */
using System.Collections.Generic;

namespace Data.Classes
{
    /// <summary>
    /// 等级关系
    /// 显示用
    /// </summary>
    public class RelInfo
    {
        public int maxCount;
        public int curCount;
        public int curLevel;
        public int MaxLevel;
        /// <summary>
        /// All flags default to false, so met stays false on a fresh object until every flag is
        /// set.
        /// </summary>
        public bool met
        {
            get
            {
                return subMet && checkMet;
            }
        }
        public bool subMet
        {
            get
            {
                return subMoneyMet && subHonorMet && subResMet && subItemMet;
            }
        }
        public bool checkMet
        {
            get
            {
                return checkBuildMet && checkTeckMet;
            }
        }
        public bool subMoneyMet;
        public bool subHonorMet;
        public bool subResMet;
        public bool subItemMet;
        public int subMoney;
        /// <summary>
        /// key 资源ID
        /// </summary>
        public Dictionary<int, InfoItem> subResource = new Dictionary<int, InfoItem>();
        /// <summary>
        /// key 道具ID
        /// </summary>
        public Dictionary<int, InfoItem> subItem = new Dictionary<int, InfoItem>();

        /// <summary>
        /// key 建筑ID
        /// </summary>
        public Dictionary<int, InfoItem> checkBuild = new Dictionary<int, InfoItem>();

        /// <summary>
        /// key 科技ID
        /// </summary>
        public Dictionary<int, InfoItem> checkTech = new Dictionary<int, InfoItem>();

        public bool checkBuildMet;
        public bool checkTeckMet;

        public RelationData relData;

        public int subHonor;

        /// <summary>
        /// One required resource, item, building or tech for display: its ID, name, required count
        /// and whether that requirement is met.
        /// </summary>
        public class InfoItem
        {
            public int resID;
            public string name;
            public int count;
            public bool met;

            public InfoItem(int resID, string name, int count, bool met)
            {
                this.resID = resID;
                this.name = name;
                this.count = count;
                this.met = met;
            }
        }

    }

}
