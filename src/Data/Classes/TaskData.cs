/*
 * Holds a task's runtime state, read from XML: name, status, progress Value against MaxValue, and
 * resource ID. ParseNode parses Status by name and records that name in StatusStr. ResData lazily
 * resolves the static TaskResData for ResID from the environment's TaskRes table and caches it
 * once found.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes
{
    public class TaskData : DataBase
    {
        /// <summary>
        /// Status is parsed by name with case-sensitive matching, so member names must match the
        /// XML text exactly.
        /// </summary>
        public enum StatusType
        {
            None,
            New,
            Run,
            Finsh,
            Submit,
        }
        /// <summary>
        /// 任务名称
        /// </summary>
        public string Name = string.Empty;

        /// <summary>
        /// 状态
        /// </summary>
        public StatusType Status;

        /// <summary>
        /// Set only when a Status element is parsed; otherwise it stays null.
        /// </summary>
        public string StatusStr;
        /// <summary>
        /// 资源ID
        /// </summary>
        public int ResID;

        public int Value;
        public int MaxValue;

        public TaskData() : base() { }
        public TaskData(XElement xml) : base(xml) { }

        private TaskResData _ResData;

        public TaskResData ResData
        {
            get
            {
                // Returns null and retries on the next read while TaskRes has no entry. Once an
                // entry is found, a later change to ResID does not refresh it.
                if (_ResData == null)
                {
                    GameData.gameData.envData.TaskRes.TryGetValue(ResID, out _ResData);
                }
                return _ResData;
            }
        }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "Name":
                    Name = xml.StringValue();
                    break;
                case "ResID":
                    ResID = xml.Int32Value();
                    break;
                case "Status":
                    try
                    {
                        // A failed parse is swallowed, leaving Status at its previous value (None
                        // on a fresh object), and StatusStr then names that value.
                        Status = (StatusType)Enum.Parse(typeof(StatusType), xml.StringValue());
                    }
                    catch (Exception)
                    {
                    }
                    // Each defined member yields its own name, so Run gives "Run".
                    switch (Status)
                    {
                        case StatusType.None:
                            StatusStr = Enum.GetName(typeof(StatusType), Status);
                            break;
                        case StatusType.New:
                            StatusStr = Enum.GetName(typeof(StatusType), Status);
                            break;
                        case StatusType.Run:
                            StatusStr = Enum.GetName(typeof(StatusType), Status);
                            break;
                        case StatusType.Finsh:
                            StatusStr = Enum.GetName(typeof(StatusType), Status);
                            break;
                        case StatusType.Submit:
                            StatusStr = Enum.GetName(typeof(StatusType), Status);
                            break;
                    }
                    break;
                case "Value":
                    Value = xml.Int32Value();
                    break;
                case "MaxValue":
                    MaxValue = xml.Int32Value();
                    break;
            }
        }
    }
}
