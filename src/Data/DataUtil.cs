/*
 * Provides XML loading helpers and requirement checks. PareseDicNode merges XML rows into an
 * existing dictionary keyed by int, and PareseArrayNode turns rows into an array. Both create
 * items with new T() and fill them through DataBase.Parse. The GetRelInfo overloads compare a
 * RelationData's costs and prerequisites against the city, the user data in GameData.gameData and
 * the resource tables, and produce a RelInfo with a met flag for each entry. The building, tech
 * and soldier overloads add counts or levels on top of that shared core. getSoldierMaxOutputCount
 * returns the smallest quantity that every cost allows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Data.Classes;
using UnityEngine;

namespace Data
{
    public static class DataUtil
    {
        #region XML

        public static void PareseDicNode<T>(this XElement xml, Dictionary<int, T> items,
                                            string rowName,

                                            string keyName)
            where T : DataBase, new()
        {
            // Same merge with no filter, so every row that matches rowName is processed.
            PareseDicNode(xml, items, rowName, null, keyName);
        }

        /// <summary>
        /// Merges rather than replaces: existing entries are parsed again in place, new keys are
        /// added, and a row with a Delete child removes its key. The filter only applies when
        /// rowName is non-empty.
        /// </summary>
        public static void PareseDicNode<T>(this XElement xml, Dictionary<int, T> items,
                                            string rowName,
                                            Func<XElement, bool> filter,
                                            string keyName)
            where T : DataBase, new()
        {
            // A ForceUpdate child turns the batch into a full snapshot. For example, with keys
            // {1,2,3} present and rows for 2 and 4, entry 2 is re-parsed, 4 is added, and 1 and 3
            // are removed at the end.
            bool clear = xml.Element("ForceUpdate") != null;
            HashSet<int> removelist = null;
            if (clear)
            {
                removelist = new HashSet<int>(items.Keys);
            }

            IEnumerable<XElement> xnodes;
            if (string.IsNullOrEmpty(rowName))
            {
                xnodes = xml.Elements();
            }
            else
            {
                if (filter == null)
                {
                    IEnumerable<XElement> x = xml.Elements(rowName);
                    xnodes = x;
                }
                else
                {
                    xnodes = from x in xml.Elements(rowName) where filter(x) select x;
                }
            }

            foreach (XElement xnItem in xnodes)
            {
                // The key comes from the child named keyName, for example an ID element inside
                // each row.
                int key = xnItem.ElementOrDefault(keyName).Int32Value();

                if (clear)
                {
                    // Removing the key here, before the Delete check, keeps a deleted row out of
                    // the final sweep as well.
                    removelist.Remove(key);
                }

                bool delete = xnItem.Element("Delete") != null;

                if (delete)
                {

                    items.Remove(key);
                    continue;
                }

                T thing;
                // Parsing in place keeps the same object reference, so fields missing from this
                // row keep their previous values. If a key repeats within one batch, the later row
                // updates the object created for the earlier one.
                if (items.TryGetValue(key, out thing))
                {
                    thing.Parse(xnItem);
                }
                else
                {
                    thing = new T();
                    thing.Parse(xnItem);

                    items.Add(key, thing);
                }
            }

            if (clear)
            {

                // Anything still in this set did not appear in the batch.
                foreach (int key in removelist)
                {
                    items.Remove(key);
                }
            }
        }

        /// <summary>
        /// Keeps document order and one slot per matching row. An empty or null rowName takes every
        /// child, and no matching rows gives an empty array.
        /// </summary>
        public static T[] PareseArrayNode<T>(this XElement xml,
                                                string rowName)
            where T : DataBase, new()
        {
            var items = new List<T>();

            IEnumerable<XElement> xnodes;
            if (string.IsNullOrEmpty(rowName))
            {
                xnodes = xml.Elements();
            }
            else
            {
                xnodes = xml.Elements(rowName);
            }

            foreach (XElement xnItem in xnodes)
            {
                T thing;
                // A row without child elements adds null instead of an object, so callers must
                // expect null entries. This keeps positions aligned with the rows.
                if (xnItem.HasElements)
                {
                    thing = new T();
                    thing.Parse(xnItem);
                    items.Add(thing);
                }
                else
                {
                    items.Add(null);
                }
            }
            return items.ToArray();
        }
        #endregion


        /// <summary>
        /// With a null cityData, the result carries only relData, and every met flag keeps its
        /// default. Any requirement whose ID is missing from the envData tables is skipped
        /// entirely: it adds no entry and cannot clear a flag.
        /// </summary>
        public static RelInfo GetRelInfo(CityData cityData, RelationData relData, float ar)
        {
            int[] defaultItems = new int[] {10001,10002};// 木头，石头


            UserData uData = GameData.gameData.userData;

            RelInfo relInfo=new RelInfo();
            relInfo.relData = relData;

            //判断拼装RelInfo
            if(cityData==null)
               return relInfo;

            //--货币及功勋
            relInfo.subMoney = relData.SubMoney;
            // Money and honor are checked against the user's totals, not the city's.
            relInfo.subMoneyMet = relData.SubMoney <= uData.Money;
            relInfo.subHonor = relData.SubHonor;
            relInfo.subHonorMet = relData.SubHonor <= uData.Honor;
            //--资源

            //  默认资源
            relInfo.subResMet = true;
            // Both fixed resource IDs always get an entry when they exist in ItemRes. A resource
            // that relData does not charge is listed with count 0 and marked met.
            foreach (int defID in defaultItems)
            {
                IDCountData relIDC=null;
                IDCountData cityIDC = null;
                ItemResData defIRD=null;
                GameData.gameData.envData.ItemRes.TryGetValue(defID,out defIRD);
                if(defIRD==null)
                    continue;
                relData.SubResource.TryGetValue(defID, out relIDC);
                if (relIDC == null)
                {
                    relInfo.subResource.Add(defID, new RelInfo.InfoItem(defID, defIRD.Name, 0, true));
                }
                else
                {
                    cityData.Items.TryGetValue(relIDC.ID, out cityIDC);
                    // The ar rate reduces the cost, rounding up. For example, Count 100 with ar
                    // 0.3 gives 100/1.3 = 76.9, so 77 is needed. The city's own stock must cover
                    // it.
                    int relIDCCount = Mathf.CeilToInt(relIDC.Count / (1 + ar));
                    if (cityIDC == null || relIDCCount > cityIDC.Count)
                    {
                        relInfo.subResMet = false;
                        relInfo.subResource.Add(relIDC.ID, new RelInfo.InfoItem(relIDC.ID, defIRD.Name, relIDCCount, false));
                    }
                    else
                        relInfo.subResource.Add(relIDC.ID, new RelInfo.InfoItem(relIDC.ID, defIRD.Name, relIDCCount, true));
                }
            }

            relInfo.subItemMet = true;
            // Items are checked against the user's inventory at full cost, with no ar reduction.
            foreach (IDCountData relIDC in relData.SubItem)
            {
                IDCountData itemIDC;
                ItemResData itemIRD=null;
                GameData.gameData.envData.ItemRes.TryGetValue(relIDC.ID, out itemIRD);
                if(itemIRD==null)
                    continue;

                uData.Items.TryGetValue(relIDC.ID, out itemIDC);
                if (itemIDC == null || relIDC.Count > itemIDC.Count)
                {
                    relInfo.subItemMet = false;
                    relInfo.subItem.Add(relIDC.ID, new RelInfo.InfoItem(relIDC.ID, itemIRD.Name, relIDC.Count, false));
                }
                else
                    relInfo.subItem.Add(relIDC.ID, new RelInfo.InfoItem(relIDC.ID, itemIRD.Name, relIDC.Count, true));
            }

            relInfo.checkBuildMet = true;
            foreach (IDLevelData chkBuild in relData.CheckBuild)
            {
                BuildResData buildRes=null;
                GameData.gameData.envData.BuildRes.TryGetValue(chkBuild.ID, out buildRes);
                if(buildRes==null)
                    continue;

                int buildLv = 0;
                // Uses the highest level among the city's buildings of that type. With no such
                // building the level is 0, so any requirement above 0 fails.
                foreach (KeyValuePair<int, BuildData> pair in cityData.Builds)
                {
                    if(chkBuild.ID!=pair.Value.BuildRes)
                        continue;
                    if (pair.Value.Level > buildLv)
                        buildLv = pair.Value.Level;
                }
                if (chkBuild.Level > buildLv)
                {
                    relInfo.checkBuildMet = false;
                    relInfo.checkBuild.Add(chkBuild.ID, new RelInfo.InfoItem(chkBuild.ID, buildRes.Name, chkBuild.Level, false));
                }
                else
                    relInfo.checkBuild.Add(chkBuild.ID, new RelInfo.InfoItem(chkBuild.ID, buildRes.Name, chkBuild.Level, true));
                        
            }

            relInfo.checkTeckMet = true;
            foreach (IDLevelData CheckTech in relData.CheckTech)
            {
                IDLevelData idLV;
                TechResData techRes=null;
                GameData.gameData.envData.TechRes.TryGetValue(CheckTech.ID, out techRes);
                if(techRes==null)
                    continue;
                // Techs belong to the user. One that is not researched counts as failed, whatever
                // level is required.
                uData.Techs.TryGetValue(CheckTech.ID, out idLV);
                if (idLV == null || CheckTech.Level > idLV.Level)
                {
                    relInfo.checkTeckMet = false;
                    relInfo.checkTech.Add(CheckTech.ID, new RelInfo.InfoItem(CheckTech.ID, techRes.Name, CheckTech.Level, false));
                }
                else
                    relInfo.checkTech.Add(CheckTech.ID, new RelInfo.InfoItem(CheckTech.ID,techRes.Name, CheckTech.Level, true));
            }
            return relInfo;
        }

        /// <summary>
        /// 获取建造建筑信息
        /// </summary>
        public static RelInfo GetRelInfo(CityData cityData, BuildResData buildRes, RelationData relData)
        {
            // Reads cityData.Able before the shared core runs, so cityData must not be null here
            // even though the core accepts null.
            RelInfo relInfo = GetRelInfo(cityData, relData, cityData.Able.ar_BuildResLoss);
            if (buildRes != null)
            {
                int curCount=0;
                // curCount is how many buildings of this type the city already has, for comparison
                // against buildRes.MaxCount.
                foreach (KeyValuePair<int, BuildData> pair in cityData.Builds)
                {
                    if(pair.Value.BuildRes==buildRes.ResID)
                        curCount++;
                }
                relInfo.curCount = curCount;
                relInfo.maxCount = buildRes.MaxCount;
            }
            return relInfo;
        }

        public static RelInfo GetRelInfo(CityData cityData, TechResData techRes, RelationData relData)
        {
            // Tech research gets no resource reduction, so ar is 0.
            RelInfo relInfo = GetRelInfo(cityData, relData,0);
            if (techRes != null)
            {
                IDLevelData idLv;

                // curLevel is the user's current level of this tech, or 0 if it has not been
                // researched.
                if (GameData.gameData.userData.Techs.TryGetValue(techRes.ResID, out idLv))
                {
                    relInfo.curLevel = idLv.Level;
                }
                else
                {
                    relInfo.curLevel = 0;
                }
                relInfo.MaxLevel =  techRes.MaxLevel;
            }
            return relInfo;
        }
        public static RelInfo GetRelInfo(CityData cityData, BuildData buildData, SoldierResData soldierRes)
        {
            // The discount comes from the training building. Only the first Relation entry of the
            // soldier is used, both here and in getSoldierMaxOutputCount.
            float ar = buildData.GetArSoliderResLoss(soldierRes);
            RelInfo relInfo = GetRelInfo(cityData, soldierRes.Relation[0], ar);
            relInfo.maxCount = getSoldierMaxOutputCount(cityData, soldierRes, ar);
            return relInfo;
        }

        /// <summary>
        /// 获取某兵种可训练数量上限
        /// </summary>
        public static int getSoldierMaxOutputCount(CityData cityData, SoldierResData soldierRes, float ar)
        {
            // Starts at int.MaxValue and takes the minimum over each cost that applies. If the
            // unit needs no population and no cost is positive, int.MaxValue is returned.
            int maxCount = int.MaxValue;
            int tmpMaxCount = int.MaxValue;
            int[] defaultItems = new int[] { 10001, 10002 };// 木头，石头
            RelationData relData = soldierRes.Relation[0];
            // Free population is MaxPopu minus Popu. For example, 50 - 20 = 30, and a unit with
            // Popu 4 allows 30/4 = 7.
            int surplusPopu = cityData.MaxPopu - cityData.Popu;
            if (surplusPopu <= 0)//人口不足
                return 0;

            //人口
            if (soldierRes.Popu > 0)
            {
                tmpMaxCount =  Mathf.FloorToInt((float)(surplusPopu/ soldierRes.Popu));
                maxCount = tmpMaxCount < maxCount ? tmpMaxCount : maxCount;
            }
            // Each early return of 0 stops the scan as soon as one limit leaves nothing to train.
            if (maxCount <= 0)
                return 0;
            //金钱
            if (relData.SubMoney > 0)
            {
                // For example, Money 1000 with SubMoney 300 limits training to 3.
                tmpMaxCount = Mathf.FloorToInt((float)(GameData.gameData.userData.Money / relData.SubMoney));
                maxCount = tmpMaxCount < maxCount ? tmpMaxCount : maxCount;
            }
            if (maxCount <= 0)
                return 0;

            //功勋
            if (relData.SubHonor  > 0)
            {
                tmpMaxCount = Mathf.FloorToInt((float)(GameData.gameData.userData.Honor / relData.SubHonor));
                maxCount = tmpMaxCount < maxCount ? tmpMaxCount : maxCount;
            }
            if (maxCount <= 0)
                return 0;

            //默认资源

            foreach (int defID in defaultItems)
            {
                IDCountData relIDC=null;
                IDCountData cityIDC=null;
                relData.SubResource.TryGetValue(defID,out relIDC);
                // A resource the soldier does not charge, or charges 0 of, sets no limit.
                if(relIDC==null||relIDC.Count<=0)
                    continue;
                cityData.Items.TryGetValue(relIDC.ID, out cityIDC);
                // A charged resource the city does not hold makes training impossible.
                if (cityIDC == null) return 0;

                // Same rounded-up discount as in GetRelInfo. For example, Count 100 with ar 0.25
                // gives a cost of 80, and a stock of 200 allows 2.
                int defCount = Mathf.CeilToInt(relIDC.Count/(1f +ar));
                tmpMaxCount = Mathf.FloorToInt((float)(cityIDC.Count /defCount ));
                maxCount = tmpMaxCount < maxCount ? tmpMaxCount : maxCount;
            }

            if (maxCount <= 0)
                return 0;
            //物品
            foreach (IDCountData relIDC in relData.SubItem)
            {
                IDCountData myIDC;
                // Items come from the user's inventory at full cost. A required item the user does
                // not hold returns 0.
                GameData.gameData.userData.Items.TryGetValue(relIDC.ID, out myIDC);
                if(myIDC==null)
                    return 0;

                tmpMaxCount = Mathf.FloorToInt((float)(myIDC.Count /relIDC.Count ));
                
                maxCount = tmpMaxCount < maxCount ? tmpMaxCount : maxCount;
            }

            

            // The smallest limit wins. With the examples above (7, 3, 2), the result is 2.
            return maxCount;
        }

        #region  方法-获取单位类型
        /// <summary>
        /// Any value other than 1, 2 or 3, including 0 and negatives, maps to "Neutral".
        /// </summary>
        public static string ClassToName(this int clazz)
        {
            switch (clazz)
            {
                case 1:
                    return "Human";
                case 2:
                    return "Alien";
                case 3:
                    return "Spirit";
                default:
                    return "Neutral";
            }
        }
        #endregion
    }
}
