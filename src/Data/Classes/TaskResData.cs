/*
 * Holds the static definition of a task type: name, descriptions, class, and whether it is a Newer
 * or Day task. ParseNode maps each known child element to its field, passes the description texts
 * through ToNormal, and ignores unknown elements.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes
{
    public class TaskResData : DataBase
    {
        public enum TaskTypeEnum
        {
            Newer,
            Day,
        }
        public int ResID;
        public string Name;
        public string Desc;
        public int Class;
        public TaskTypeEnum TaskType;
        public string DestDesc;
        public string PrizeDesc;


        public TaskResData() : base() { }
        public TaskResData(XElement xml) : base(xml) { }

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
                case "TaskType":
                    try
                    {
                        // Matching ignores case, so "day" gives Day. A failed parse is swallowed
                        // and TaskType keeps its previous value (Newer on a fresh object).
                        TaskType = (TaskTypeEnum)Enum.Parse(typeof(TaskTypeEnum), xml.StringValue(), true);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "DestDesc":
                    DestDesc = xml.StringValue().ToNormal();
                    break;
                case "PrizeDesc":
                    PrizeDesc = xml.StringValue().ToNormal();
                    break;
            }
        }
    }
}
