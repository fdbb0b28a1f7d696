/*
 * Describes one queued or running job, such as a build, tech or soldier task, parsed from XML.
 * Type and Status are converted from their element text into enums, while the times are stored as
 * read.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes {
    public class JobData : DataBase {
        public int JobID;
        public JobType Type;
        public int CityID;
        public int BuildID;
        public int ResID;
        public int ObjID;
        public string ObjName;
        public int AllCount;
        public int Count;
        public int TimeLong;
        public int Target;
        public DateTime STime;
        public DateTime NTime;
        public DateTime ETime;
        public JobStatus Status;

        public JobData() {

        }

        public JobData(XElement xml)
            : base(xml) {
        }

        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case "JobID": JobID = xml.Int32Value(); break;
                // Enum.Parse is case-sensitive and accepts a member name such as "Build" or a
                // numeric string. On failure, the exception is swallowed and Type keeps its prior
                // value, which is Build for a new object.
                case ("Type"):
                    try {
                        Type = (JobType)Enum.Parse(typeof(JobType), xml.StringValue());
                    }
                    catch (Exception) {
                    }
                    break;
                case "CityID": CityID = xml.Int32Value(); break;
                case "BuildID": BuildID = xml.Int32Value(); break;
                case "ResID": ResID = xml.Int32Value(); break;
                case "ObjID": ObjID = xml.Int32Value(); break;
                case "ObjName": ObjName = xml.StringValue(); break;
                case "AllCount": AllCount = xml.Int32Value(); break;
                case "Count": Count = xml.Int32Value(); break;
                case "TimeLong": TimeLong = xml.Int32Value(); break;
                case "Target": Target = xml.Int32Value(); break;
                case "STime": STime = xml.DateTimeValue(); break;
                case "NTime": NTime = xml.DateTimeValue(); break;
                case "ETime": ETime = xml.DateTimeValue(); break;
                // Handled the same way as Type: text that matches neither Run nor Wait leaves
                // Status unchanged, and its default is Run.
                case "Status":
                    try {
                        Status = (JobStatus)Enum.Parse(typeof(JobStatus), xml.StringValue());
                    }
                    catch (Exception) {
                    }
                    break;
            }
        }

        /// <summary>
        /// Member order fixes the numeric values, Build 0, Tech 1 and Soldier 2, so the first
        /// member is the default.
        /// </summary>
        public enum JobType {
            Build, Tech, Soldier
        }

        public enum JobStatus {
            Run, Wait
        }
    }
}
